// Stand-in for Jaldefen.Graphics.D3DUT: the Runtime, a real WinForms window whose loop raises the device, idle, paint, key and mouse events.
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Jaldefen.Graphics.D3DUT
{
	public delegate void IdleEventHandler(Runtime sender);

	public delegate void PaintEventHandler(Runtime sender);

	public delegate void DeviceCreatedEventHandler(Runtime sender, Device device);

	public delegate void MouseDownEventHandler(Runtime sender, MouseEventArgs e);

	public delegate void MouseMoveEventHandler(Runtime sender, MouseEventArgs e);

	public delegate void MouseUpEventHandler(Runtime sender, MouseEventArgs e);

	public delegate void KeyEventHandler(Runtime sender, KeyEventArgs e);

	/// <summary>A key going down or up.</summary>
	public class KeyEventArgs : EventArgs
	{
		internal KeyEventArgs(Key keyCode)
		{
			KeyCode = keyCode;
		}

		public Key KeyCode { get; private set; }
	}

	/// <summary>A mouse button or move, in client coordinates.</summary>
	public class MouseEventArgs : EventArgs
	{
		internal MouseEventArgs(System.Windows.Forms.MouseEventArgs e)
		{
			Button = (MouseButton)e.Button;
			X = e.X;
			Y = e.Y;
		}

		public MouseButton Button { get; private set; }

		public int X { get; private set; }

		public int Y { get; private set; }
	}

	/// <summary>Keys, with the values of System.Windows.Forms.Keys.</summary>
	public enum Key { Escape = 27, Left = 37, Up = 38, Right = 39, Down = 40, A = 65, F = 70, Y = 89, Z = 90, F1 = 112 }

	/// <summary>Mouse buttons, with the values of System.Windows.Forms.MouseButtons.</summary>
	public enum MouseButton { Left = 0x100000 }

	/// <summary>When a captured mouse reports its events.</summary>
	public enum CaptureMode { PostOnly, PostOrPreEvent }

	/// <summary>
	/// A window of the given client size and caption with a render loop: <see cref="Run"/> shows it and, until the window
	/// is closed or <see cref="Stop"/> is called (from any thread), pumps its messages (raising the key and mouse events),
	/// raises <see cref="Idle"/> and then, after <see cref="Repaint"/> or an expose, <see cref="Paint"/>.
	/// </summary>
	public class Runtime : IDisposable
	{
		private readonly Form form;
		private Device device;
		private volatile bool stop;
		private bool repaint;
		private Rectangle windowedBounds;

		public Runtime(int width, int height, string title)
		{
			form = new Form { Text = title, ClientSize = new Size(width, height), KeyPreview = true };
			form.PreviewKeyDown += (s, e) => e.IsInputKey = true;
			form.KeyDown += (s, e) => KeyDown?.Invoke(this, new KeyEventArgs((Key)e.KeyCode));
			form.KeyUp += (s, e) => KeyUp?.Invoke(this, new KeyEventArgs((Key)e.KeyCode));
			form.MouseDown += (s, e) => MouseDown?.Invoke(this, new MouseEventArgs(e));
			form.MouseMove += (s, e) => MouseMove?.Invoke(this, new MouseEventArgs(e));
			form.MouseUp += (s, e) => MouseUp?.Invoke(this, new MouseEventArgs(e));
			form.Paint += (s, e) => repaint = true;
		}

		/// <summary>Raised once per loop pass (frame move).</summary>
		public event IdleEventHandler Idle;

		/// <summary>Raised after Idle when a repaint was asked for, once a device exists.</summary>
		public event PaintEventHandler Paint;

		/// <summary>Raised by <see cref="CreateDevice"/>.</summary>
		public event DeviceCreatedEventHandler DeviceCreated;

		public event MouseDownEventHandler MouseDown;

		public event MouseMoveEventHandler MouseMove;

		public event MouseUpEventHandler MouseUp;

		public event KeyEventHandler KeyDown;

		public event KeyEventHandler KeyUp;

		/// <summary>The client (render area) size of the window.</summary>
		public Size Size
		{
			get
			{
				return form.ClientSize;
			}
		}

		/// <summary>Creates the device and raises <see cref="DeviceCreated"/>.</summary>
		public void CreateDevice()
		{
			device = new Device();
			DeviceCreated?.Invoke(this, device);
		}

		/// <summary>Keeps mouse events coming to the window while the pointer is outside it.</summary>
		public void CaptureMouse(CaptureMode mode)
		{
			if (form.Visible)
			{
				form.Capture = true;
			}
		}

		public void ReleaseMouse()
		{
			if (form.Visible)
			{
				form.Capture = false;
			}
		}

		/// <summary>Shows the window and runs the loop until the window is closed or Stop is called.</summary>
		public void Run()
		{
			form.Show();
			try
			{
				while (!stop && !form.IsDisposed && form.Visible)
				{
					Application.DoEvents();
					if (stop || form.IsDisposed || !form.Visible)
					{
						break;
					}
					Idle?.Invoke(this);
					if (repaint && device != null)
					{
						repaint = false;
						Paint?.Invoke(this);
					}
					Thread.Sleep(10);
				}
			}
			finally
			{
				if (!form.IsDisposed)
				{
					form.Hide();
				}
			}
		}

		/// <summary>Ends <see cref="Run"/> at its next pass; may be called from any thread.</summary>
		public void Stop()
		{
			stop = true;
		}

		/// <summary>Asks for a Paint in the current loop pass.</summary>
		public void Repaint()
		{
			repaint = true;
		}

		/// <summary>Borderless window over the whole screen.</summary>
		public void SwitchToFullscreen()
		{
			if (form.FormBorderStyle != FormBorderStyle.None)
			{
				windowedBounds = form.Bounds;
				form.FormBorderStyle = FormBorderStyle.None;
				form.Bounds = Screen.FromControl(form).Bounds;
			}
		}

		/// <summary>Back to the framed window of before.</summary>
		public void SwitchToWindowed()
		{
			if (form.FormBorderStyle == FormBorderStyle.None)
			{
				form.FormBorderStyle = FormBorderStyle.Sizable;
				form.Bounds = windowedBounds;
			}
		}

		/// <summary>Closes the window.</summary>
		public void Dispose()
		{
			form.Dispose();
		}
	}
}
