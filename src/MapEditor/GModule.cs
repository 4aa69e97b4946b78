using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// The box of a <see cref="Module" /> in a <see cref="GMap" />, with its ports (<see cref="GInPort" />, <see cref="GOutPort" />) as child controls.
	/// </summary>
	public class GModule : Control
	{
		internal delegate void OrientationChangedHandler(int moduleOrientation);

		/// <summary>Raised when the ports are laid out for a new orientation of the box.</summary>
		internal event OrientationChangedHandler OnOrientationChangedEvent;

		/// <summary>The progress of the module's execution; raised on the thread that runs the map.</summary>
		internal event Module.ProgressInfoChangedEventHandler ProgressInfoChanged;

		/// <summary>Space between the starts of two ports on one side.</summary>
		private const int PORT_STEP = GPort.SIZE + 4;

		private static Font nameFont = new Font("Arial", 8);
		private static Pen selectedPen = new Pen(Color.Red, 2);
		private static StringFormat nameFormat = new StringFormat();

		private GMap gMap;
		private Module module;
		private int orientation;
		private Rectangle body;
		private double progress;
		/// <summary>The ports in their order along the sides.</summary>
		private ArrayList gPorts = new ArrayList();
		private ContextMenu moduleMenu;

		static GModule()
		{
			nameFormat.Alignment = StringAlignment.Center;
			nameFormat.LineAlignment = StringAlignment.Center;
		}

		/// <summary>
		/// Ports created for a box built this way are only kept in the box itself.
		/// </summary>
		internal GModule(GMap gMap, Module module) : this(gMap, module, new ArrayList(), new ArrayList())
		{
		}

		/// <summary>
		/// Creates the box and its ports; the ports are also added to <paramref name="inPortList" /> and <paramref name="outPortList" />.
		/// </summary>
		internal GModule(GMap gMap, Module module, ArrayList inPortList, ArrayList outPortList)
		{
			TabStop = false;
			// The box paints itself into an off-screen buffer, so redrawing it during a drag does
			// not flicker.
			SetStyle(ControlStyles.DoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);

			this.gMap = gMap;
			this.module = module;

			// The order of gPorts sets the order of the ports along each side. Each member
			// contributes its inputs, then its outputs, in member order.
			foreach (Module inner in Members())
			{
				foreach (InPort inPort in inner.InPorts)
				{
					if (IsOuter(inPort))
					{
						GInPort gInPort = new GInPort(this, inPort);
						gPorts.Add(gInPort);
						inPortList.Add(gInPort);
					}
				}
				foreach (OutPort outPort in inner.OutPorts)
				{
					if (IsOuter(outPort))
					{
						GOutPort gOutPort = new GOutPort(this, outPort);
						gPorts.Add(gOutPort);
						outPortList.Add(gOutPort);
					}
				}
			}
			// The ports become children only after all of them are created, so each is added once.
			foreach (GPort gPort in gPorts)
			{
				Controls.Add(gPort);
			}

			moduleMenu = new ContextMenu(new MenuItem[] { new MenuItem("Rotate", new EventHandler(itemRotate_Click)) });
			module.ProgressInfoChanged += new Module.ProgressInfoChangedEventHandler(module_ProgressInfoChanged);

			// The setter sizes the box and places the ports, so it must run after the ports exist.
			// It also refreshes the map.
			Orientation = 0;
		}

		/// <summary>The modules whose ports the box shows: the module, or the modules of a group.</summary>
		private IEnumerable Members()
		{
			return module.isGroup ? (IEnumerable)((ModuleGroup)module).Modules : new Module[] { module };
		}

		/// <summary>True for a port of a group's module that is not connected inside the group.</summary>
		private bool IsOuter(InPort inPort)
		{
			// An input is shown when it is unlinked or when its link comes from a module outside
			// the group.
			return !module.isGroup || inPort.Link == null || !((ModuleGroup)module).Modules.Contains(inPort.Link.Owner);
		}

		private bool IsOuter(OutPort outPort)
		{
			// The Count check is needed because TrueForAll on an empty list returns true. Without
			// it, unlinked outputs of a group would be hidden. A linked output is shown if any of
			// its links leaves the group.
			return !module.isGroup || outPort.LinkList.Count == 0 || !outPort.LinkList.TrueForAll(p => ((ModuleGroup)module).Modules.Contains(p.Owner));
		}

		/// <summary>
		/// Trades the places of two ports on one side; an input never trades with an output.
		/// </summary>
		internal void SwitchPorts(GPort gPort1, GPort gPort2)
		{
			if (gPort1.GetType() != gPort2.GetType())
			{
				return;
			}
			// Both ports must be in gPorts. The callers only pass ports that are children of this
			// box.
			int index1 = gPorts.IndexOf(gPort1);
			int index2 = gPorts.IndexOf(gPort2);
			gPorts[index1] = gPort2;
			gPorts[index2] = gPort1;
			LayoutPorts();
			gMap.Refresh();
		}

		/// <summary>
		/// Sizes the box for its name and ports and places the ports on their sides.
		/// </summary>
		private void LayoutPorts()
		{
			ArrayList[] sides = new ArrayList[] { new ArrayList(), new ArrayList(), new ArrayList(), new ArrayList() };
			foreach (GPort gPort in gPorts)
			{
				sides[Side(gPort)].Add(gPort);
			}
			int[] margins = new int[4];
			for (int side = 0; side < 4; side++)
			{
				// A side with ports gets a strip of GPort.SIZE outside the body to hold them. A
				// side without ports gets no strip.
				margins[side] = sides[side].Count > 0 ? GPort.SIZE : 0;
			}

			Size text = TextRenderer.MeasureText(module.Name, nameFont);
			// The width is the widest of: the name plus 10, at least 60, and the ports on top or
			// bottom. For example, three top ports need 3 * PORT_STEP + 4.
			int width = Math.Max(Math.Max(text.Width + 10, 60), Math.Max(sides[1].Count, sides[3].Count) * PORT_STEP + 4);
			int height = Math.Max(Math.Max(text.Height + 16, 32), Math.Max(sides[0].Count, sides[2].Count) * PORT_STEP + 4);
			body = new Rectangle(margins[0], margins[1], width, height);
			Size = new Size(margins[0] + width + margins[2], margins[1] + height + margins[3]);

			for (int side = 0; side < 4; side++)
			{
				int count = sides[side].Count;
				for (int i = 0; i < count; i++)
				{
					GPort gPort = (GPort)sides[side][i];
					// The ports are centred on their side; the + 2 splits the 4-pixel gap in
					// PORT_STEP. With width 60 and two ports, the first starts at (60 - 2 *
					// PORT_STEP) / 2 + 2 from the body's left edge.
					int x = body.Left + (width - count * PORT_STEP) / 2 + i * PORT_STEP + 2;
					int y = body.Top + (height - count * PORT_STEP) / 2 + i * PORT_STEP + 2;
					switch (side)
					{
						case 0:
							gPort.SetPosition(0, y, 0, GPort.SIZE / 2);
							break;
						case 1:
							gPort.SetPosition(x, 0, GPort.SIZE / 2, 0);
							break;
						case 2:
							gPort.SetPosition(body.Right, y, GPort.SIZE - 1, GPort.SIZE / 2);
							break;
						case 3:
							gPort.SetPosition(x, body.Bottom, GPort.SIZE / 2, GPort.SIZE - 1);
							break;
					}
				}
			}
			// The connections stay visible beside the ports.
			Region region = new Region(body);
			foreach (GPort gPort in gPorts)
			{
				region.Union(gPort.Bounds);
			}
			// Clipping to the body and ports leaves the empty margins see-through.
			Region = region;
		}

		/// <summary>The side of the box a port is on: 0 left, 1 top, 2 right, 3 bottom.</summary>
		private int Side(GPort gPort)
		{
			int position = gPort.Port.Position;
			// A position of -1 means the default side: inputs on the left, outputs on the right.
			if (position == -1)
			{
				position = gPort is GInPort ? 0 : 2;
			}
			// Orientation turns the side clockwise. For example, an output (2) at orientation 3
			// gives (2 + 3) % 4 = 1, the top.
			return (position + orientation) % 4;
		}

		/// <summary>
		/// Shows the module's setup dialog with OK and Cancel.
		/// </summary>
		private void ShowSetup()
		{
			ModuleSetup setup = module.InvokeSetup();
			// A module without a setup shows no dialog.
			if (setup == null)
			{
				return;
			}
			Form dialog = new Form();
			Panel buttons = new Panel();
			Button ok = new Button();
			Button cancel = new Button();
			ok.Text = "OK";
			ok.Location = new Point(4, 4);
			ok.Click += delegate
			{
				// The dialog closes only when the setup accepts its values. Otherwise it stays
				// open with the values as entered.
				if (setup.OnOkClick())
				{
					dialog.DialogResult = DialogResult.OK;
				}
			};
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.Location = new Point(84, 4);
			buttons.Controls.Add(ok);
			buttons.Controls.Add(cancel);
			buttons.Dock = DockStyle.Bottom;
			buttons.Height = 32;
			setup.Dock = DockStyle.Fill;
			// The width is kept to at least 170 so that both buttons fit.
			dialog.ClientSize = new Size(Math.Max(setup.Width, 170), setup.Height + buttons.Height);
			dialog.Controls.Add(setup);
			dialog.Controls.Add(buttons);
			dialog.Text = "Setup - " + module.Name;
			dialog.CancelButton = cancel;
			dialog.MinimizeBox = false;
			dialog.MaximizeBox = false;
			dialog.ShowInTaskbar = false;
			dialog.StartPosition = FormStartPosition.CenterParent;

			// Closing the dialog from its title bar also counts as cancelled.
			bool cancelled = dialog.ShowDialog(gMap) != DialogResult.OK;
			module.OnSetupDialogClosed(cancelled);
			if (!cancelled)
			{
				gMap.SetMapModified();
			}
			// A form shown with ShowDialog is not disposed when it closes.
			dialog.Dispose();
		}

		/// <summary>
		/// Keeps the box at its map position and size when the map scales its controls for its font.
		/// </summary>
		protected override void ScaleCore(float dx, float dy)
		{
		}

		#region Event Handling
		protected override void OnPaint(PaintEventArgs evn)
		{
			Graphics graphics = evn.Graphics;
			graphics.FillRectangle(module.isGroup ? Brushes.LightSteelBlue : Brushes.White, body);
			// The bar is drawn only while the run is under way, not at 0 or at the end.
			if (progress > 0 && progress < 1)
			{
				graphics.FillRectangle(Brushes.YellowGreen, body.Left, body.Bottom - 5, (int)(body.Width * progress), 5);
			}
			if (gMap.SelectedGroup.IsSelected(this))
			{
				// The 2-pixel pen is inset by 1 so the whole frame stays inside the body.
				graphics.DrawRectangle(selectedPen, body.Left + 1, body.Top + 1, body.Width - 2, body.Height - 2);
			}
			else
			{
				// DrawRectangle covers width + 1 pixels, hence the - 1.
				graphics.DrawRectangle(Pens.Black, body.Left, body.Top, body.Width - 1, body.Height - 1);
			}
			graphics.DrawString(module.Name, nameFont, Brushes.Black, body, nameFormat);
		}

		protected override void OnMouseDown(MouseEventArgs evn)
		{
			if (gMap.Blocked)
			{
				return;
			}
			if (gMap.MapEditor.ActiveMdiChild != gMap)
			{
				gMap.Activate();
			}
			// The second mouse-down of a double-click neither selects nor drags.
			// OnMouseDoubleClick opens the setup instead.
			if (evn.Button == MouseButtons.Left && evn.Clicks > 1)
			{
				return;
			}
			gMap.SelectedGroup.ModifierSelection(this);
			gMap.Refresh(true);
			if (evn.Button == MouseButtons.Left && gMap.SelectedGroup.IsSelected(this))
			{
				// This is the press point in map coordinates: the box's location plus the point
				// within the box.
				gMap.MouseLocation = Location + (Size)evn.Location;
				DoDragDrop(gMap.SelectedGroup, DragDropEffects.Move);
			}
			else if (evn.Button == MouseButtons.Right)
			{
				moduleMenu.Show(this, evn.Location);
			}
		}

		/// <summary>
		/// Opens the setup after the mouse-up of a double-click: a modal dialog opened in the mouse-down
		/// would keep that mouse-up from the box under Mono, and its next click would count as a double-click again.
		/// </summary>
		protected override void OnMouseDoubleClick(MouseEventArgs evn)
		{
			if (!gMap.Blocked && evn.Button == MouseButtons.Left)
			{
				ShowSetup();
			}
		}

		private void itemRotate_Click(object sender, EventArgs evn)
		{
			if (!gMap.Blocked)
			{
				Orientation = orientation + 1;
			}
		}

		private void module_ProgressInfoChanged(object sender, ProgressInfoChangedEventArgs evn)
		{
			// This runs on the thread that runs the map. Painting is passed to the UI thread, and
			// BeginInvoke needs a window handle.
			progress = evn.Fraction;
			if (IsHandleCreated)
			{
				BeginInvoke(new MethodInvoker(Invalidate));
			}
			if (ProgressInfoChanged != null)
			{
				ProgressInfoChanged(sender, evn);
			}
		}
		#endregion

		#region Properties
		internal GMap GMap
		{
			get { return gMap; }
		}

		internal Module Module
		{
			get { return module; }
		}

		/// <summary>
		/// The rotation of the box in quarter turns clockwise, 0 to 3; at 0 the inputs are on the left and the outputs on the right.
		/// </summary>
		internal int Orientation
		{
			get { return orientation; }
			set
			{
				// 3 + 1 wraps back to 0.
				orientation = value % 4;
				// The ports are placed before the orientation is announced to listeners.
				LayoutPorts();
				if (OnOrientationChangedEvent != null)
				{
					OnOrientationChangedEvent(orientation);
				}
				Invalidate(true);
				gMap.Refresh();
			}
		}
		#endregion
	}
}
