using System;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// A hidden form run on its own thread that owns the windows of the modules:
	/// they are shown on its thread and it ends with the last of them when <see cref="CloseWithLastForm"/> is set.
	/// </summary>
	public class FormsHost : Form
	{
		private bool closeWithLastForm;
		private Timer timer;
		private int seenForms;

		public FormsHost()
		{
			ShowInTaskbar = false;
			WindowState = FormWindowState.Minimized;
			// Opacity 0 and the minimised state hide the form. CreateHandle gives it a window
			// handle without showing it, so BeginInvoke works.
			Opacity = 0;
			CreateHandle();
			// This is a Forms timer, so CheckForms runs on the host's own thread every 100 ms.
			timer = new Timer();
			timer.Interval = 100;
			timer.Tick += delegate { CheckForms(); };
			timer.Start();
		}

		/// <summary>When set, the host closes once the last module window is closed.</summary>
		public bool CloseWithLastForm
		{
			set { closeWithLastForm = value; }
		}

		/// <summary>Number of module windows open now.</summary>
		public int ActiveFormsCount
		{
			get
			{
				int count = 0;
				// This counts every visible form of the program except the host itself.
				foreach (Form form in Application.OpenForms)
					if (form != this && form.Visible)
						count++;
				return count;
			}
		}

		protected override void SetVisibleCore(bool value)
		{
			// The host is never shown, whatever value a caller passes to Show or Visible.
			base.SetVisibleCore(false);
		}

		private void CheckForms()
		{
			int count = ActiveFormsCount;
			// seenForms records that a window has been open. Without it, the host would close
			// before the first module window appears.
			if (count > 0)
				seenForms = count;
			else if (seenForms > 0 && closeWithLastForm && !IsDisposed)
			{
				// The timer is disposed first so that Close is posted only once.
				timer.Dispose();
				BeginInvoke(new MethodInvoker(Close));
			}
		}
	}
}
