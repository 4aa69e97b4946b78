using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.IO;
using System.Threading;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
	/// ----------------------------------------------------------------
	/// <summary>
	/// A displayed list of the <see cref="Module" />s and <see cref="Connection" />s in a <see cref="MapEditor" /> window (MDI form).
	/// </summary>
	/// ----------------------------------------------------------------
	public class GMap : System.Windows.Forms.Form
	{
		/// ----------------------------------------------------------------
		/// <summary>
		/// The default name of the group of modules.
		/// </summary>
		/// ----------------------------------------------------------------
		internal const string DEFAULT_GROUP_NAME = "Group";
		/// ----------------------------------------------------------------
		/// <summary>
		/// The displayed list of the <see cref="Connection" />s in a <see cref="MapEditor" /> window (MDI form).
		/// </summary>
		/// ----------------------------------------------------------------
		private ArrayList gConnections = new ArrayList(100);

		private System.Windows.Forms.ContextMenu controlPointMenu;
		private System.Windows.Forms.MenuItem itemRemovePoint;
		private System.Windows.Forms.MenuItem itemSeparatorII;
		private System.Windows.Forms.MenuItem itemRemoveConnectionII;
		private System.Windows.Forms.ContextMenu connectionMenu;
		private System.Windows.Forms.MenuItem itemAddPoint;
		private System.Windows.Forms.MenuItem itemSeparatorI;
		private System.Windows.Forms.MenuItem itemRemoveConnectionI;
		private MapEditor mapEditor;

		/// ----------------------------------------------------------------
		/// <summary>
		/// The <see cref="ModuleMap" /> object representing this map in a <see cref="MapEditor" /> window (MDI form).
		/// </summary>
		/// ----------------------------------------------------------------
		private ModuleMap moduleMap;
		/// ----------------------------------------------------------------
		/// <summary>
		/// List of selected modules in this map.
		/// </summary>
		/// ----------------------------------------------------------------
		private SelectedGroup selectedGroup;
		/// <summary>
		/// Index of the connection segment under the last press, or -1 when the press hit a control
		/// point or nothing.
		/// </summary>
		private int partEditConnection = -1;
		/// <summary>
		/// Client coordinates of the last press, updated during group drags. An empty value, (0,0),
		/// disables rubber-band selection in OnMouseMove.
		/// </summary>
		private Point mouseLocation;

		private GConnection editConnection;
		private GControlPoint editControlPoint;

		/// ----------------------------------------------------------------
		/// <summary>
		/// Specifies which map graphics will be redrawn.
		/// </summary>
		/// ----------------------------------------------------------------
		private DrawGraphics drawGraphics;

		/// ----------------------------------------------------------------
		/// <summary>
		/// The Start Point of rectangle.
		/// </summary>
		/// ----------------------------------------------------------------
		private Point startPoint;
		/// ----------------------------------------------------------------
		/// <summary>
		/// The End Point of rectangle.
		/// </summary>
		/// ----------------------------------------------------------------
		private Point endPoint;
		/// ----------------------------------------------------------------
		/// <summary>
		/// The <see cref="System.Drawing.Pen" /> object used to draw the rectangle that appears during a selection process.
		/// </summary>
		/// ----------------------------------------------------------------
		private static Pen selectionPen;
		/// ----------------------------------------------------------------
		/// <summary>
		/// The <see cref="System.Drawing.Brush" /> object used to draw the module map level.
		/// </summary>
		/// ----------------------------------------------------------------
		private static SolidBrush descriptionBrush;
		/// ----------------------------------------------------------------
		/// <summary>
		/// The <see cref="System.Drawing.Font" /> object used to draw the module map level.
		/// </summary>
		/// ----------------------------------------------------------------
		private static Font descriptionFont;

		private string fileName;
		private bool showMapLevel;
		private bool blocked;
		private bool modified;
		private bool mapSave;
		private Runtime runtime;
		private Thread threadExecute;
		private bool catchExceptions;
		internal int programPosition;
		private bool refreshAllow = true;

		public bool CatchExceptions { get { return this.catchExceptions; } set { this.catchExceptions = value; } }

		public event Jaldefen.Fennonia.Core.Module.SimulationEndingEventHandler SimulationEnding;

		/// <summary>
		/// Drawing resources shared by every map window and never disposed.
		/// </summary>
		static GMap()
		{
			selectionPen = new Pen(Color.Black);
			selectionPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
			descriptionBrush = new SolidBrush(Color.Black);
			descriptionFont = new Font("Arial", 9, System.Drawing.FontStyle.Bold);
		}

		internal GMap(MapEditor mapEditor)
		{
			TabStop = false;
			// Double buffering keeps the frequent Refresh calls made during drags from flickering.
			this.SetStyle(ControlStyles.DoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);

			InitializeComponent();

			this.mapEditor = mapEditor;
			this.selectedGroup = new SelectedGroup(this);
			this.moduleMap = new ModuleMap();
			this.runtime = new Runtime();
			this.runtime.Map = this.moduleMap;
			// Takes its initial window state and size from the new, empty ModuleMap.
			this.WindowState = this.moduleMap.mapWindowState;
			this.Size = this.moduleMap.mapSize;
		}

		internal GMap(MapEditor mapEditor, string nameLoadFile) : this(mapEditor)
		{
			this.LoadFromFile(nameLoadFile);
		}

		private void InitializeComponent()
		{
			this.controlPointMenu = new ContextMenu();
			this.itemRemovePoint = new MenuItem();
			this.itemSeparatorII = new MenuItem();
			this.itemRemoveConnectionII = new MenuItem();

			this.connectionMenu = new ContextMenu();
			this.itemAddPoint = new MenuItem();
			this.itemSeparatorI = new MenuItem();
			this.itemRemoveConnectionI = new MenuItem();

			this.controlPointMenu.MenuItems.AddRange(new MenuItem[] { this.itemRemovePoint, this.itemSeparatorII, this.itemRemoveConnectionII });

			// ControlPoint
			this.itemRemovePoint.Index = 0;
			this.itemRemovePoint.Text = "Remove Control Point";
			this.itemRemovePoint.Click += new System.EventHandler(this.itemRemovePoint_Click);

			// Separator
			this.itemSeparatorII.Index = 1;
			this.itemSeparatorII.Text = "-";

			// Connection
			this.itemRemoveConnectionII.Index = 2;
			this.itemRemoveConnectionII.Text = "Remove Connection";
			this.itemRemoveConnectionII.Click += new System.EventHandler(this.itemRemoveConnection_Click);

			this.connectionMenu.MenuItems.AddRange(new MenuItem[] { this.itemAddPoint, this.itemSeparatorI, this.itemRemoveConnectionI });

			// Connection
			this.itemAddPoint.Index = 0;
			this.itemAddPoint.Text = "Add Control Point";
			this.itemAddPoint.Click += new System.EventHandler(this.itemAddPoint_Click);

			// Separator
			this.itemSeparatorI.Index = 1;
			this.itemSeparatorI.Text = "-";

			// Connection
			this.itemRemoveConnectionI.Index = 2;
			this.itemRemoveConnectionI.Text = "Remove Connection";
			this.itemRemoveConnectionI.Click += new System.EventHandler(this.itemRemoveConnection_Click);

			// GMap
			this.AllowDrop = true;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.AutoScroll = true;
			this.BackColor = System.Drawing.Color.WhiteSmoke;
			this.ClientSize = new System.Drawing.Size(712, 506);
			this.MinimumSize = new System.Drawing.Size(200, 120);
			this.Name = "GMap";
			this.ShowInTaskbar = false;
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// Adds a <see cref="Module" /> to this map.
		/// </summary>
		/// <param name="name">The name of a <see cref="Module" /> that this method adds.</param>
		/// <param name="type">The <see cref="Type" /> of a <see cref="Module" /> that this method adds.</param>
		/// <returns>
		/// A <see cref="GModule" /> object that contains graphics of new <see cref="Module" />.
		/// </returns>
		/// ----------------------------------------------------------------
		internal GModule AddModule(string name, Type type)
		{
			// The model is updated first. If it throws, no graphical module is created.
			Module module = moduleMap.AddModule(name, type);
			
			return this.AddModule(module);
		}

		internal GModule AddModuleGroup(string name, string filename)
		{
			ModuleGroup moduleGroup = ModuleGroup.LoadFromXML(filename, moduleMap);
			moduleMap.AddModule(moduleGroup);
			return this.AddModule(moduleGroup);
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// Adds a <see cref="Module" /> to this map.
		/// </summary>
		/// <param name="module">The <see cref="Module" /> that this method adds.</param>
		/// <returns>
		/// A <see cref="GModule" /> object that contains graphics of new <see cref="Module" />.
		/// </returns>
		/// ----------------------------------------------------------------
		internal GModule AddModule(Module module)
		{
			GModule gModule = new GModule(this, module);
			// Module positions are stored in map coordinates; adding the scroll offset gives
			// client coordinates. For example, a position of (300,200) with a scroll offset of
			// (-100,-50) gives a location of (200,150).
			gModule.Location = module.Position + (Size)this.AutoScrollPosition;
			gModule.Parent = this;
			gModule.ProgressInfoChanged += new Module.ProgressInfoChangedEventHandler(gModule_ProgressInfoChanged);
			// Index 0 puts the new module at the front of the z-order.
			this.Controls.SetChildIndex(gModule, 0);

			this.SetMapModified();

			return gModule;
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// Removes the specified <see cref="Module" /> from this map.
		/// </summary>
		/// <param name="gModule">The <see cref="GModule" /> object that represents a <see cref="Module" /> that this method removes.</param>
		/// ----------------------------------------------------------------
		internal void RemoveModule(GModule gModule)
		{
			// Every connection touching the module is detached before the module leaves the model.
			// Links into its in-ports are disconnected; connections from its out-ports are removed
			// from the model, the target in-port is unlinked, and the connection is dropped from
			// the drawn list.
			foreach (Control control in gModule.Controls)
			{
				if (control is GInPort)
				{
					GConnection gConnection = ((GInPort) control).Link;
					if (gConnection != null)
					{
						gConnection.Disconnect();
					}
				}
				if (control is GOutPort)
				{
					foreach (GConnection gConnection in ((GOutPort) control).GConnections)
					{
						if (gConnection.GInPort != null)
						{
							try
							{
								moduleMap.RemoveConnection(gConnection.GOutPort.OutPort, gConnection.GInPort.InPort);
							}
							catch (FennoniaException ex)
							{
								// A model error is reported, but the graphical cleanup continues.
								MapEditor.ErrorDialog(this.mapEditor, ex, Jaldefen.Fennonia.MapEditor.ExceptionState.Error);
							}
							gConnection.GInPort.Link = null;
						}
						gConnections.Remove(gConnection);
					}
				}
			}

			moduleMap.RemoveModule(gModule.Module);
			this.Controls.Remove(gModule);

			this.SetMapModified();
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// Gets a <see cref="GModule" /> object that represents the specified <see cref="Module" /> in this map.
		/// </summary>
		/// <param name="module">The <see cref="Module" /> object to find.</param>
		/// <returns>
		/// A <see cref="GModule" /> object that represents the specified <see cref="Module" />.
		/// </returns>
		/// ----------------------------------------------------------------
		internal GModule FindModule(Module module)
		{
			// A module inside a group resolves to the group's GModule, because grouped modules
			// have no control of their own. Returns null when nothing matches.
			foreach (Control control in this.Controls)
			{
				if (control is GModule)
				{
					Module boxModule = ((GModule)control).Module;
					if (boxModule.isGroup)
					{
						foreach (Module inner in ((Jaldefen.Fennonia.Core.ModuleGroup)boxModule).Modules)
						{
							if (inner == module)
							{
								return control as GModule;
							}
						}
					}
					else
					{
						if (boxModule == module)
						{
							return control as GModule;
						}
					}
				}
			}

			return null;
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// Adds a <see cref="Connection" /> to this map.
		/// </summary>
		/// <param name="gOutPort">The <see cref="GOutPort" /> object that represents the output of a <see cref="Module" />.</param>
		/// <param name="gInPort">The <see cref="GInPort" /> object that represents the input of a <see cref="Module" />.</param>
		/// <returns>
		/// A <see cref="GConnection" /> object that contains graphics of new <see cref="Connection" />.
		/// </returns>
		/// ----------------------------------------------------------------
		internal GConnection AddConnection(GOutPort gOutPort, GInPort gInPort)
		{
			// The model rejects invalid connections by throwing before any graphics are created,
			// and callers catch FennoniaException.
			moduleMap.AddConnection(gOutPort.OutPort, gInPort.InPort);
			GConnection gConnection = new GConnection(this, gOutPort, gInPort);
			gConnections.Add(gConnection);
			
			this.SetMapModified();
			
			return gConnection;
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// Removes the specified <see cref="Connection" /> from this map.
		/// </summary>
		/// <param name="gConnection">The <see cref="GConnection" /> object that represents a <see cref="Connection" /> that this method removes.</param>
		/// ----------------------------------------------------------------
		internal void RemoveConnection(GConnection gConnection)
		{
			gConnection.Disconnect();
			
			this.SetMapModified();
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// A temporary drawn <see cref="Connection" />.
		/// Draw a line from specified start point to specified end point.
		/// The method cannot be allocated for transfer 
		/// of library PIN (outputs and inputs of modulov).
		/// </summary>
		/// <param name="startConnection">The start point of a temporary drawn <see cref="Connection" />.</param>
		/// <param name="endConnection">The end point of a temporary drawn <see cref="Connection" />.</param>
		/// ----------------------------------------------------------------
		internal void DrawConnection(Point startConnection, Point endConnection)
		{
			// The preview line stays painted until a Refresh(true) resets drawGraphics.
			startPoint = startConnection;
			endPoint = endConnection;
			drawGraphics = DrawGraphics.Connection;
			
			this.Refresh();
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// It determines whether the point is above 
		/// control points or bypass point.
		/// This method redefines cursor location point
		/// on location point for appearing program (form).
		/// </summary>
		/// <param name="location">The location point where to process selection.</param>
		/// <!-- undefined <seealso cref="Connection.IsSelectControlPoint" />
		///      undefined <seealso cref="Connection.IsSelectedConnection" /> -->
		/// ----------------------------------------------------------------
		private void FindConnection(Point location)
		{
			// Expects map coordinates. For each connection, control points are tested before
			// segments, and the first hit in list order wins. All three edit fields are reset so a
			// miss leaves them cleared.
			editConnection = null;
			partEditConnection = -1;
			editControlPoint = null;
			foreach (GConnection gConnection in gConnections)
			{
				if ((editControlPoint = gConnection.IsSelectControlPoint(location)) != null)
				{
					editConnection = gConnection;
					selectedGroup.ModifierSelection(editControlPoint);
					break;
				}
				if ((partEditConnection = gConnection.IsSelectedConnection(location)) != -1)
				{
					editConnection = gConnection;
					selectedGroup.ModifierSelection(gConnection);
					break;
				}
			}
			// Ctrl-clicking empty space keeps the current selection.
			if (editConnection == null && (Control.ModifierKeys & Keys.Control) == 0)
			{
				selectedGroup.UnselectAll();
			}
			this.Refresh();
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// Adds a <see cref="ControlPoint" /> point to bypass path to selected <see cref="Connection" />.
		/// </summary>
		/// <param name="gConnection">The <see cref="GConnection" /> object that represents a <see cref="Connection" /> for insert control point to bypass path.</param>
		/// <param name="connectionPart">The index of the bypass path part.</param>
		/// <param name="point">The find location for a new <see cref="ControlPoint" /> point.</param>
		/// <returns>
		/// New <see cref="GControlPoint" /> object.
		/// </returns>
		/// ----------------------------------------------------------------
		internal GControlPoint AddControlPoint(GConnection gConnection, int connectionPart, Point point)
		{
			if (gConnection != null)
			{
				ControlPoint controlPoint = new ControlPoint(point);
				// The model path and the graphical list are changed at the same index, which keeps
				// the two lists parallel. A null connection returns null and changes nothing.
				gConnection.GInPort.InPort.Path.Insert(connectionPart, controlPoint);
				GControlPoint gControlPoint = new GControlPoint(gConnection, controlPoint);
				gConnection.Insert(connectionPart, gControlPoint);
				
				this.SetMapModified();
				
				return gControlPoint;
			}
			else
			{
				return null;
			}
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// Deletes <see cref="ControlPoint" /> point from bypass path.
		/// </summary>
		/// <param name="gControlPoint">The <see cref="GControlPoint" /> object that represents a <see cref="ControlPoint" /> for delete from bypass point.</param>
		/// ----------------------------------------------------------------
		internal void RemoveControlPoint(GControlPoint gControlPoint)
		{
			if (gControlPoint != null)
			{
				GConnection gConnection = gControlPoint.GConnection;
				if (gConnection != null)
				{
					// Removed from both the model path and the graphical list, keeping them
					// parallel.
					gConnection.GInPort.InPort.Path.Remove(gControlPoint.ControlPoint);
					gConnection.Remove(gControlPoint);
					
					this.SetMapModified();
				}
			}
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// Witching a raster graphical object on a vector form.
		/// Formation list of control elements.
		/// </summary>
		/// ----------------------------------------------------------------
		internal void ReconstructMap()
		{
			// Rebuilds all controls and connections from the model. Refreshing is suppressed
			// meanwhile, and the finally block turns it back on, which triggers exactly one
			// repaint.
			GModule gModule;
			ArrayList inPortList = new ArrayList(100);
			ArrayList outPortList = new ArrayList(100);
			try
			{
				this.RefreshAllow = false;
				this.Controls.Clear();
				gConnections.Clear();
				selectedGroup.UnselectAll();
				foreach (Module module in moduleMap.Modules)
				{
					// Grouped modules are skipped because their group's GModule draws them.
					if (!module.IsInGroup)
					{
						gModule = new GModule(this, module, inPortList, outPortList);
						gModule.Location = module.Position;
						gModule.Parent = this;
						gModule.ProgressInfoChanged += new Module.ProgressInfoChangedEventHandler(gModule_ProgressInfoChanged);
					}
				}
				// Each in-port is paired with the out-port it links to. In-ports with no matching
				// out-port get no connection.
				foreach (GInPort gInPort in inPortList)
				{
					foreach (GOutPort gOutPort in outPortList)
					{
						if (gOutPort.OutPort == gInPort.InPort.Link)
						{
							gConnections.Add(new GConnection(this, gOutPort, gInPort));
							break;
						}
					}
				}
			}
			finally
			{
				this.RefreshAllow = true;
			}
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// Loads the object from an XML file.
		/// </summary>
		/// <param name="name">The <see cref="String" /> object containing the name of the file to load.</param>
		/// <!-- undefined <seealso cref="Module.LoadFromXML" />
		///      undefined <seealso cref="Module.ReconstructModule" /> -->
		/// ----------------------------------------------------------------
		internal void LoadFromFile(string name)
		{
			// A failed load is only reported as a warning. The map is still rebuilt from whatever
			// the model holds, and the file name is adopted.
			try
			{
				moduleMap.LoadFromXML(name);
			}
			catch (FennoniaException ex)
			{
				MapEditor.ErrorDialog(mapEditor, ex, Jaldefen.Fennonia.MapEditor.ExceptionState.Warning);
			}
			this.fileName = name;
			this.Text = Path.GetFileName(name);
			this.ReconstructMap();
			// mapSave means the map has a file name, so a plain Save can be used instead of Save
			// As.
			this.mapSave = true;
			this.Modified = false;
			this.Size = moduleMap.mapSize;
			this.WindowState = moduleMap.mapWindowState;
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// Saves the object to an XML file.
		/// </summary>
		/// <param name="name">A <see cref="String" /> object containing the name of the file to save.</param>
		/// <!-- undefined <seealso cref="GMap.SaveToXML" /> -->
		/// ----------------------------------------------------------------
		internal void SaveToFile(string name)
		{
			// The size is stored only in the Normal state, so a maximized or minimized size is
			// never saved.
			moduleMap.mapWindowState = this.WindowState;
			if (this.WindowState == FormWindowState.Normal)
			{
				moduleMap.mapSize = this.Size;
			}
			moduleMap.SaveIntoXML(name);
			this.fileName = name;
			this.Text = Path.GetFileName(name);
			this.mapSave = true;
			this.Modified = false;

			this.mapEditor.ActivateMapItems(true, true);
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// Start a map simulation.
		/// </summary>
		/// <exception cref="FennoniaException">
		/// Thrown when any message is detected (known exceptions that appear in the simulation).
		/// </exception>
		/// ----------------------------------------------------------------
		private void Execute()
		{
			// Runs on the worker thread started by Start. With catchExceptions set, errors are
			// shown unless the thread is being aborted by Stop; otherwise they escape the thread.
			try
			{
				if (this.catchExceptions)
				{
					try
					{
						this.runtime.Execute(this.runtime.Map.NRuns);
                    }
					catch (ThreadAbortException) { throw; }
					catch (Exception ex)
					{
						if (Thread.CurrentThread.ThreadState != ThreadState.AbortRequested &&
							Thread.CurrentThread.ThreadState != ThreadState.Aborted)
						{
							MapEditor.ErrorDialog(this.mapEditor, ex, Jaldefen.Fennonia.MapEditor.ExceptionState.Error);
						}
					}
				}
				else
				{
					this.runtime.Execute(this.runtime.Map.NRuns);
				}
			}
			finally
			{
                // The lock guards threadExecute against Stop, which reads and clears it from the
                // UI thread.
                lock (this)
				{
					this.threadExecute = null;
				}
				this.blocked = false;
				if (this.mapEditor.ActiveMdiChild == this)
				{
					// BeginInvoke runs the menu update on the editor's UI thread instead of this
					// worker thread.
					this.mapEditor.BeginInvoke(new ActivateCallBack(this.mapEditor.ActivateMapItems), new object[] { true, this.mapSave });
				}
				// Runs on the worker thread, so SimulationEnding and StateChanged handlers are
				// called off the UI thread here.
				this.OnSimulationEnding();
			}
		}

		protected virtual void OnSimulationEnding()
		{
			this.State = MapState.Idle;
			this.ProgressInfo = null;

			if (this.SimulationEnding != null)
				this.SimulationEnding(this);
		}

		/// <summary>
		/// State and blocked are set before the thread starts, so user input is ignored from the
		/// first moment of the run.
		/// </summary>
		internal void Start(bool showRunningTime, bool parallelUpdates)
		{
			this.State = MapState.Running;
			this.runtime.DisplayModuleRunningTime = showRunningTime;
			this.runtime.PerformParallelUpdates = parallelUpdates;
			this.runtime.AutoExperimentIncrement = mapEditor.AutoExperimentIncrement;
			this.blocked = true;
			this.threadExecute = new Thread(new ThreadStart(this.Execute));
			this.threadExecute.Start();
		}

		/// <summary>
		/// Cancels cooperatively, waits up to timeout milliseconds, then forces cancellation and
		/// aborts the thread. It does nothing beyond resetting state when no thread is running.
		/// </summary>
		internal void Stop(int timeout)
		{
			this.State = MapState.Aborting;
			this.runtime.CancelExecute(false);
            Thread thread;
            lock (this)
			{
                // Read under the lock because Execute's finally block clears the field
                // concurrently.
                thread = this.threadExecute;
			}
            if (thread != null)
			{
				if (!thread.Join(timeout))
                {
                    this.runtime.CancelExecute(true);
                    thread.Abort();
                }
                lock (this)
				{
					this.threadExecute = null;
				}
			}
            this.blocked = false;
            this.State = MapState.Idle;
		}

		internal void MarkModulesLvl()
		{
			this.runtime.MarkModulesLvl();
		}

		#region Event Handling
		/// ----------------------------------------------------------------
		/// <summary>
		/// Raises the <see cref="Form.Activated" /> event.
		/// This method also raises the <see cref="Form.Activated" /> event.
		/// Notifies the object that it has been activated.
		/// </summary>
		/// <param name="evn">A <see cref="EventArgs" /> that contains the event data.</param>
		/// <!-- undefined <seealso cref="SelectedGroup.ActivateItems" /> -->
		/// ----------------------------------------------------------------
		protected override void OnActivated(EventArgs evn)
		{
			selectedGroup.ActivateItems();
			// Every activation restores the window state and size stored in the model.
			this.WindowState = moduleMap.mapWindowState;
			this.Size = moduleMap.mapSize;
			this.MinimizeBox = true;
			this.MaximizeBox = true;
			this.ControlBox = true;
		}

		protected override void OnDeactivate(EventArgs evn)
		{
			if (showMapLevel)
			{
				showMapLevel = false;
				this.Refresh();
			}
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// Raises the <see cref="Form.Paint" /> event.
		/// Draws an image that represents this instance.
		/// </summary>
		/// <param name="evn">A <see cref="PaintEventArgs" /> that contains the event data.</param>
		/// ----------------------------------------------------------------
		protected override void OnPaint(PaintEventArgs evn)
		{
			Graphics graphics = evn.Graphics;
			if (mapEditor.LineAntialiasing)
			{
				graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			}
			foreach (GConnection gConnection in gConnections)
			{
				gConnection.DrawConnection(graphics);
			}

			if (showMapLevel)
			{
				foreach (GModule gModule in this.Controls)
				{
					// An even orientation puts the level label above the module; an odd one puts
					// it to the right.
					if (gModule.Orientation % 2 == 0)
					{
						graphics.DrawString(gModule.Module.MapLvl.ToString(), descriptionFont, descriptionBrush, new PointF(gModule.Left + GPort.SIZE + 1, gModule.Top - 16));
					}
					else
					{
						graphics.DrawString(gModule.Module.MapLvl.ToString(), descriptionFont, descriptionBrush, new PointF(gModule.Right + 2, gModule.Top + GPort.SIZE + 1));
					}
				}
			}

			switch (drawGraphics)
			{
				case DrawGraphics.Connection:
					// Draw line from startConnection point to endConnection point.
					graphics.DrawLine(GConnection.PenNormal, startPoint, endPoint);
					break;

				case DrawGraphics.Selection:
					// Draw a rectangle from startPoint point to endPoint point.
					graphics.DrawRectangle(selectionPen, startPoint.X, startPoint.Y, endPoint.X, endPoint.Y);
					break;
			}
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs evn)
		{
			if (this.Modified)
			{
				DialogResult dialogResult = MessageBox.Show("Map was changed. Do you want to save it?", "Save - " + this.Text, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				switch (dialogResult)
				{
					case DialogResult.Yes:
						// The simulation is stopped before saving. A map that already has a file
						// uses Save; otherwise the user is asked for a name.
						this.Stop(this.mapEditor.StopTimeoutMS);
						if (this.mapSave)
						{
							this.mapEditor.itemSave_Click(this, evn);
						}
						else
						{
							this.mapEditor.itemSaveAs_Click(this, evn);
						}
						break;
						
					case DialogResult.No:
						this.Stop(this.mapEditor.StopTimeoutMS);
						break;

					case DialogResult.Cancel:
						evn.Cancel = true;
						// Also tells the editor to abandon the close, not just this window.
						this.mapEditor.CancelClose = true;
						break;
				}
			}
			else
			{
				this.Stop(this.mapEditor.StopTimeoutMS);
			}
		}

		protected override void OnMouseDown(MouseEventArgs evn)
		{
			if (blocked)
			{
				return;
			}
            if (!this.Focused)
            {
                Activate();
            }
			if ((evn.Button & (MouseButtons.Left | MouseButtons.Right)) != 0)
			{
				mouseLocation = new Point(evn.X, evn.Y);
				// Converted to map coordinates for hit testing.
				FindConnection(mouseLocation - (Size)this.AutoScrollPosition);
				if (editConnection != null)
				{
					if (evn.Button == MouseButtons.Left)
					{
						if (partEditConnection != -1)
						{
							// A lone selected item is dragged by itself; otherwise the whole
							// selection group is dragged.
							if (selectedGroup.IsOnlySelected(editConnection))
							{
                                this.DoDragDrop(editConnection, DragDropEffects.Move);
							}
							else
							{
                                this.DoDragDrop(selectedGroup, DragDropEffects.Move);
							}
						}
						else
						{
							if (selectedGroup.IsOnlySelected(editControlPoint))
							{
                                this.DoDragDrop(editControlPoint, DragDropEffects.Move);
							}
							else
							{
                                this.DoDragDrop(selectedGroup, DragDropEffects.Move);
							}
						}
					}
					else if (evn.Button == MouseButtons.Right)
					{
						if (partEditConnection != -1)
						{
							connectionMenu.Show(this, mouseLocation);
						}
						else
						{
							controlPointMenu.Show(this, mouseLocation);
						}
					}
				}
				else
				{
					// A press on empty space starts a rubber-band selection.
					selectedGroup.StartMouseSelection();
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs evn)
		{
			this.Refresh(true);
		}

		protected override void OnMouseMove(MouseEventArgs evn)
		{
			if (blocked)
			{
				return;
			}
			// Normalizes the corners so start is the top-left. For example, a press at (50,80)
			// dragged to (20,100) gives start (20,80), end (50,100), and a 30x20 rectangle.
			if (!mouseLocation.IsEmpty && evn.Button == MouseButtons.Left && editConnection == null)
			{
				int start_x, start_y, end_x, end_y;
				if (mouseLocation.X < evn.X)
				{
					start_x = mouseLocation.X;
					end_x = evn.X;
				}
				else
				{
					start_x = evn.X;
					end_x = mouseLocation.X;
				}
				if (mouseLocation.Y < evn.Y)
				{
					start_y = mouseLocation.Y;
					end_y = evn.Y;
				}
				else
				{
					start_y = evn.Y;
					end_y = mouseLocation.Y;
				}

				selectedGroup.MouseSelection(start_x, start_y, end_x, end_y);

				startPoint = new Point(start_x, start_y);
				endPoint = new Point(end_x - start_x, end_y - start_y);
				drawGraphics = DrawGraphics.Selection;
				this.Refresh();
			}
		}
		#endregion

		public event EventHandler ProgressInfoChanged;

		ProgressInfoChangedEventArgs progressInfo = null;
		internal ProgressInfoChangedEventArgs ProgressInfo
		{
			get { return this.progressInfo; }
			private set
			{
				// Compares by reference, so the event fires only when a different object is
				// assigned.
				if (ProgressInfo == value)
					return;
				this.progressInfo = value;
				if (ProgressInfoChanged != null)
					ProgressInfoChanged(this, EventArgs.Empty);
			}
		}

		private void gModule_ProgressInfoChanged(object sender, ProgressInfoChangedEventArgs e)
		{
			// Forwards progress from any module; the most recent report replaces the previous one.
			this.ProgressInfo = e;
		}

		internal int Step
		{
			get { return this.runtime.Step; }
		}

		public event EventHandler StepChanged
		{
			add { this.runtime.StepChanged += value; }
			remove { this.runtime.StepChanged -= value; }
		}

		#region DragDrop & Effect
		/// ----------------------------------------------------------------
		/// <summary>
		/// Determines whether the dragged data will be copied (dropped) in drag-and-drop operations.
		/// </summary>
		/// <param name="evn">A <see cref="DragEventArgs" /> that contains the event data.</param>
		/// <!-- undefined <seealso cref="GModule.Location" />
		///      undefined <seealso cref="PinBox.Location" />
		///      undefined <seealso cref="GConnection" />
		///      undefined <seealso cref="ControlPoint.Location" />
		///      undefined <seealso cref="Module.Position" />
		///      undefined <seealso cref="DataFormats" />
		///      undefined <seealso cref="DragDropEffects" />
		///      undefined <seealso cref="Point" /> -->
		/// ----------------------------------------------------------------
		protected override void OnDragDrop(DragEventArgs evn)
		{
			if (evn.Data.GetDataPresent(typeof(SelectedGroup)))
			{
				if ((evn.AllowedEffect & DragDropEffects.Move) != 0)
				{
					SelectedGroup selectedGroup = (SelectedGroup) evn.Data.GetData(typeof(SelectedGroup));
					foreach (GModule gModule in selectedGroup.GetModules)
					{
						// Writes the dragged positions back to the model in unscrolled map
						// coordinates.
						gModule.Module.Position = gModule.Location - (Size)this.AutoScrollPosition;
					}
				}
			}
			else if (evn.Data.GetDataPresent(typeof(GControlPoint)))
			{
				if ((evn.AllowedEffect & DragDropEffects.Move) != 0)
				{
					GControlPoint gControlPoint = (GControlPoint) evn.Data.GetData(typeof(GControlPoint));
					try
					{
						// Dropping a control point in line with its neighbours removes it as
						// redundant. editConnection is the one found by the last mouse press.
						if (editConnection.IsPointOnStraightLine(gControlPoint))
						{
							selectedGroup.UnselectControlPoint(gControlPoint);
							this.RemoveControlPoint(gControlPoint);
						}
					}
					catch (Exception ex)
					{
						MapEditor.ErrorDialog(this.mapEditor, ex, Jaldefen.Fennonia.MapEditor.ExceptionState.Error);
					}
					this.SetMapModified();
					this.Refresh();
					return;
				}
			}
			else if (evn.Data.GetDataPresent(typeof(string)) && 
				(evn.AllowedEffect & DragDropEffects.Move) != 0)
			{
				GModule gModule = null;
				if (mapEditor.ModuleView.SelectedModuleType == typeof(ModuleGroup))
				{
					gModule = this.AddModuleGroup(
						mapEditor.ModuleView.SelectedModuleName,
						mapEditor.ModuleView.SelectedGroupFilename);
				}
				else
				{
					gModule = this.AddModule(
						mapEditor.ModuleView.SelectedModuleName,
						mapEditor.ModuleView.SelectedModuleType);	
				}
				// Centres the module horizontally on the drop point and places the point a quarter
				// of the height down. For example, an 80x60 module dropped at (300,200) gets a
				// location of (260,185).
				gModule.Location = this.PointToClient(new Point(evn.X, evn.Y)) -
					new Size(gModule.Size.Width / 2, gModule.Size.Height/ 4);
				gModule.Module.Position = gModule.Location - (Size)this.AutoScrollPosition;
				selectedGroup.UnselectAll();
				selectedGroup.SelectModule(gModule);
			}
		}

		protected override void OnDragOver(DragEventArgs evn)
		{
			if (blocked)
			{
				return;
			}
			if (evn.Data.GetDataPresent(typeof(SelectedGroup)) &&
				this.mapEditor.ActiveMdiChild == this)
			{
				if ((evn.AllowedEffect & DragDropEffects.Move) != 0)
				{
					SelectedGroup selectedGroup = (SelectedGroup) evn.Data.GetData(typeof(SelectedGroup));
					Point newPoint = this.PointToClient(new Point(evn.X, evn.Y));
					// Moves by the change since the last event; mouseLocation is then updated so
					// each step is incremental. Modified is set only when the pointer actually
					// moved.
					selectedGroup.Move((Size)newPoint - (Size)mouseLocation);
					if (mouseLocation != newPoint)
					{
						mouseLocation = newPoint;
						this.SetMapModified();
					}
					evn.Effect = DragDropEffects.Move;
				}
			}
			else if (evn.Data.GetDataPresent(typeof(GInPort)) &&
				this.mapEditor.ActiveMdiChild == this)
			{
				if ((evn.AllowedEffect & DragDropEffects.Link) != 0)
				{
					GInPort gInPort = (GInPort) evn.Data.GetData(typeof(GInPort));
					DrawConnection(this.PointToClient(new Point(evn.X, evn.Y)), gInPort.PinOnMap);
				}
			}
			else if (evn.Data.GetDataPresent(typeof(GOutPort)) &&
				this.mapEditor.ActiveMdiChild == this)
			{
				if ((evn.AllowedEffect & DragDropEffects.Link) != 0)
				{
					GOutPort gOutPort = (GOutPort) evn.Data.GetData(typeof(GOutPort));
					DrawConnection(gOutPort.PinOnMap, this.PointToClient(new Point(evn.X, evn.Y)));
				}
			}
			else if (evn.Data.GetDataPresent(typeof(GConnection)) &&
				this.mapEditor.ActiveMdiChild == this)
			{
				if ((evn.AllowedEffect & DragDropEffects.Move) != 0)
				{
					GConnection gConnection = (GConnection) evn.Data.GetData(typeof(GConnection));
					Point newPoint = this.PointToClient(new Point(evn.X, evn.Y));
					// Clamped so a point is never inserted at negative client coordinates.
					if (newPoint.X < 0)
					{
						newPoint.X = 0;
					}
					if (newPoint.Y < 0)
					{
						newPoint.Y = 0;
					}
					// Dragging a segment more than 12 pixels from the press point inserts a
					// control point at that segment's index and starts a nested drag of the new
					// point. For example, moving from (100,100) to (108,110) is about 12.8 pixels
					// away.
					if (Math.Sqrt(
							((mouseLocation.X - newPoint.X) * (mouseLocation.X - newPoint.X) +
							(mouseLocation.Y - newPoint.Y) * (mouseLocation.Y - newPoint.Y)))
						> 12)
					{
						try
						{
							GControlPoint point = this.AddControlPoint(editConnection, partEditConnection, newPoint - (Size)this.AutoScrollPosition);
							selectedGroup.UnselectConnection(editConnection);
							selectedGroup.SelectControlPoint(point);
                            this.DoDragDrop(point, DragDropEffects.Move);
						}
						catch (Exception ex)
						{
							MapEditor.ErrorDialog(this.mapEditor, ex, Jaldefen.Fennonia.MapEditor.ExceptionState.Error);
						}
					}
					evn.Effect = DragDropEffects.Move;
				}
			}
			else if (evn.Data.GetDataPresent(typeof(GControlPoint)) &&
				this.mapEditor.ActiveMdiChild == this)
			{
				if ((evn.AllowedEffect & DragDropEffects.Move) != 0)
				{
					GControlPoint gControlPoint = (GControlPoint) evn.Data.GetData(typeof(GControlPoint));
					// Alignment runs before clamping, so a snap can never leave the point at a
					// negative coordinate.
					gControlPoint.Point = this.PointToClient(new Point(evn.X, evn.Y)) - (Size)this.AutoScrollPosition;
					if (mapEditor.AlignToNeighbour)
					{
						gControlPoint.AlignToNeighbour();
					}
					if (mapEditor.AlignToNearPoint)
					{
						gControlPoint.AlignToNearPoint();
					}
					if (gControlPoint.X < 0)
					{
						gControlPoint.X = 0;
					}
					if (gControlPoint.Y < 0)
					{
						gControlPoint.Y = 0;
					}
					evn.Effect = DragDropEffects.Move;
					this.Refresh();
				}
			}
			else if (evn.Data.GetDataPresent(typeof(string)) &&
				(evn.AllowedEffect & DragDropEffects.Move) != 0)
			{
				evn.Effect = DragDropEffects.Move;
			}
		}

		protected override void OnDragLeave(EventArgs evn)
		{
			this.Refresh(true);
		}
		#endregion DragDrop & Effect

		#region MenuItem
		private void itemAddPoint_Click(object sender, EventArgs evn)
		{
			if (this.blocked)
			{
				return;
			}
			try
			{
				// Uses the right-click location stored by OnMouseDown, converted to map
				// coordinates.
				GControlPoint point = this.AddControlPoint(editConnection, partEditConnection, mouseLocation - (Size)this.AutoScrollPosition);
				selectedGroup.SelectControlPoint(point);
				this.Refresh();
			}
			catch (Exception ex)
			{
				MapEditor.ErrorDialog(this.mapEditor, ex, Jaldefen.Fennonia.MapEditor.ExceptionState.Error);
			}
		}

		private void itemRemovePoint_Click(object sender, EventArgs evn)
		{
			if (this.blocked)
			{
				return;
			}
			try
			{
				this.RemoveControlPoint(editControlPoint);
				selectedGroup.UnselectControlPoint(editControlPoint);
				this.Refresh();
			}
			catch (Exception ex)
			{
				MapEditor.ErrorDialog(this.mapEditor, ex, Jaldefen.Fennonia.MapEditor.ExceptionState.Error);
			}
		}

		private void itemRemoveConnection_Click(object sender, EventArgs evn)
		{
			if (MessageBox.Show("Remove this connection?", "Remove", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				try
				{
					this.RemoveConnection(editConnection);
					this.Refresh();
				}
				catch (Exception ex)
				{
					MapEditor.ErrorDialog(this.mapEditor, ex, Jaldefen.Fennonia.MapEditor.ExceptionState.Error);
				}
			}
		}
		#endregion MenuItem

		public override void Refresh()
		{
			// While refreshAllow is false, explicit refreshes are skipped.
			if (this.refreshAllow)
				base.Refresh();
		}

		/// <summary>
		/// Clears drawGraphics property and calls Refresh.
		/// </summary>
		internal void Refresh(bool noneGraphics)
		{
			if (noneGraphics)
			{
				// Clears the preview line or selection rectangle before repainting.
				drawGraphics = DrawGraphics.None;
			}
			this.Refresh();
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// Notes that the map was modified.
		/// </summary>
		/// ----------------------------------------------------------------
		internal void SetMapModified()
		{
			this.Modified = true;
		}

		#region Properties
		/// ----------------------------------------------------------------
		/// <summary>
		/// The <see cref="MapEditor" />'s specifications with which operates map window.
		/// Gets the MdiParent <see cref="MapEditor" /> property of <see cref="Form" />.
		/// </summary>
		/// ----------------------------------------------------------------
		internal MapEditor MapEditor
		{
			get
			{
				return this.mapEditor;
			}
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// The <see cref="ModuleMap" /> object representing this map in a <see cref="MapEditor" /> window (MDI form).
		/// </summary>
		/// ----------------------------------------------------------------
		internal ModuleMap ModuleMap
		{
			get
			{
				return moduleMap;
			}
		}

		internal ArrayList GConnections
		{
			get
			{
				return gConnections;
			}
		}

		/// ----------------------------------------------------------------
		/// <summary>
		/// List of selected modules in this map.
		/// </summary>
		/// ----------------------------------------------------------------
		internal SelectedGroup SelectedGroup
		{
			get
			{
				return selectedGroup;
			}
		}

		internal Point MouseLocation
		{
			get { return this.mouseLocation; }
			set { this.mouseLocation = value; }
		}

		internal GConnection EditConnection
		{
			get { return this.editConnection; }
		}

		internal string FileName { get { return this.fileName; } }

		internal bool RefreshAllow
		{
			get { return this.refreshAllow; }
			set
			{
				// Refreshes on every assignment, so turning refreshing back on repaints
				// immediately.
				this.refreshAllow = value;
				this.Refresh();
			}
		}

		internal bool ShowMapLevel
		{
			get { return this.showMapLevel; }
			set
			{
				this.showMapLevel = value;
				Refresh();
			}
		}

		internal bool Blocked
		{
			get { return this.blocked; }
			set { this.blocked = value; }
		}

		internal bool Modified
		{
			get { return this.modified; }
			private set
			{
				// Raises ModifiedChanged only on an actual change.
				if (this.modified == value)
					return;
				this.modified = value;
				this.OnModifiedChanged(EventArgs.Empty);
			}
		}

		public event EventHandler ModifiedChanged;
		protected virtual void OnModifiedChanged(EventArgs e)
		{
			if (this.ModifiedChanged != null)
				this.ModifiedChanged(this, e);
		}

		internal bool MapSave { get { return mapSave; } }

		MapState state = MapState.Idle;
		internal MapState State
		{
			get { return this.state; }
			set
			{
				// Raises StateChanged only on an actual change.
				if (this.state == value)
					return;
				this.state = value;
				OnStateChanged(EventArgs.Empty);
			}
		}

		public event EventHandler StateChanged;
		protected virtual void OnStateChanged(EventArgs e)
		{
			if (this.StateChanged != null)
				StateChanged(this, e);
		}
		#endregion
	}
}
