using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// The main window of the map editor: an MDI form holding the maps (<see cref="GMap" />),
	/// with the module library, the console and debug windows and the experiment log.
	/// </summary>
	public class MapEditor : Form
	{
		private MenuStrip menuStrip;
		private ToolStripMenuItem itemSave, itemSaveAs, itemClose, itemDelete, itemRun, itemStop, itemShowMapLevels;
		private ToolStripMenuItem itemCatchExceptions, itemShowRunningTime, itemParallelUpdates, itemAutoExperimentIncrement;
		private ToolStripMenuItem itemLineAntialiasing, itemAlignToNeighbour, itemAlignToNearPoint;
		private ToolStripMenuItem itemModuleView, itemConsole, itemDebug;
		private ToolStripStatusLabel statusLabel;
		/// <summary>Shows the state of the active map in the status bar.</summary>
		private Timer statusTimer;
		private ModuleLibraryView moduleView;
		private Splitter splitter;
		private TextConsole console;
		private TextConsole debug;
		private ExperimentLogView experimentLogView;
		private MEConfig meConfig;
		private string startFile;
		private bool cancelClose;

		/// <param name="startFile">A map file to open when the window is shown, or null.</param>
		internal MapEditor(string startFile)
		{
			this.startFile = startFile;
			meConfig = new MEConfig();
			InitializeComponent();
			console = new TextConsole(this, "Console", "Console");
			console.Item = itemConsole;
			debug = new TextConsole(this, "Debug", "Debug");
			debug.Item = itemDebug;
			console.Size = meConfig.GetWindowSize("Console", console.Size);
			// By default the console sits at the editor's right edge, with the debug window below
			// it.
			console.Location = meConfig.GetWindowPosition("Console", new Point(Right, Top));
			debug.Size = meConfig.GetWindowSize("Debug", debug.Size);
			debug.Location = meConfig.GetWindowPosition("Debug", new Point(Right, console.Bottom));
			// The stored sizes are those the consoles had on screen: scaling them again for the font at each start would grow them.
			console.AutoScale = false;
			debug.AutoScale = false;
			// At start no map is open, so the map commands are off.
			ActivateMapItems(false, false);
		}

		/// <summary>
		/// Docked controls lay out from the last one added. The menu is added last so it takes the
		/// top, then the status bar, then the library on the left with the splitter beside it.
		/// </summary>
		private void InitializeComponent()
		{
			menuStrip = new MenuStrip();
			ToolStripMenuItem file = AddMenu("&File");
			AddItem(file, "&New", Keys.Control | Keys.N, new EventHandler(itemNew_Click));
			AddItem(file, "&Open...", Keys.Control | Keys.O, new EventHandler(itemOpen_Click));
			itemSave = AddItem(file, "&Save", Keys.Control | Keys.S, new EventHandler(itemSave_Click));
			itemSaveAs = AddItem(file, "Save &As...", Keys.None, new EventHandler(itemSaveAs_Click));
			itemClose = AddItem(file, "&Close", Keys.Control | Keys.F4, new EventHandler(itemClose_Click));
			file.DropDownItems.Add(new ToolStripSeparator());
			AddItem(file, "E&xit", Keys.Alt | Keys.F4, new EventHandler(itemExit_Click));
			ToolStripMenuItem edit = AddMenu("&Edit");
			itemDelete = AddItem(edit, "&Delete", Keys.Delete, new EventHandler(itemDelete_Click));
			ToolStripMenuItem map = AddMenu("&Map");
			itemRun = AddItem(map, "&Run", Keys.F5, new EventHandler(itemRun_Click));
			itemStop = AddItem(map, "S&top", Keys.Shift | Keys.F5, new EventHandler(itemStop_Click));
			itemShowMapLevels = AddItem(map, "Show Map &Levels", Keys.F6, new EventHandler(itemShowMapLevels_Click));
			ToolStripMenuItem options = AddMenu("&Options");
			itemCatchExceptions = AddCheckItem(options, "&Catch Exceptions", true);
			itemShowRunningTime = AddCheckItem(options, "Show Running &Time", false);
			itemParallelUpdates = AddCheckItem(options, "&Parallel Updates", false);
			itemAutoExperimentIncrement = AddCheckItem(options, "Auto &Experiment Increment", true);
			options.DropDownItems.Add(new ToolStripSeparator());
			itemLineAntialiasing = AddCheckItem(options, "Line &Antialiasing", true);
			itemAlignToNeighbour = AddCheckItem(options, "Align To &Neighbour", true);
			itemAlignToNearPoint = AddCheckItem(options, "Align To Near &Point", true);
			ToolStripMenuItem view = AddMenu("&View");
			itemModuleView = AddItem(view, "&Module Library", Keys.None, new EventHandler(itemModuleView_Click));
			itemModuleView.Checked = true;
			itemConsole = AddItem(view, "&Console", Keys.None, new EventHandler(itemConsole_Click));
			itemDebug = AddItem(view, "&Debug", Keys.None, new EventHandler(itemConsole_Click));
			AddItem(view, "&Experiment Log", Keys.None, new EventHandler(itemExperimentLog_Click));
			menuStrip.MdiWindowListItem = AddMenu("&Window");

			StatusStrip statusStrip = new StatusStrip();
			statusLabel = new ToolStripStatusLabel();
			statusStrip.Items.Add(statusLabel);
			statusTimer = new Timer();
			statusTimer.Interval = 250;
			statusTimer.Tick += delegate { UpdateStatus(); };
			statusTimer.Start();

			moduleView = new ModuleLibraryView();
			moduleView.Dock = DockStyle.Left;
			moduleView.Width = 200;
			splitter = new Splitter();
			splitter.Dock = DockStyle.Left;

			IsMdiContainer = true;
			ClientSize = new Size(1000, 700);
			Controls.Add(splitter);
			Controls.Add(moduleView);
			Controls.Add(statusStrip);
			Controls.Add(menuStrip);
			MainMenuStrip = menuStrip;
			Text = "MapEditor";
		}

		private ToolStripMenuItem AddMenu(string text)
		{
			ToolStripMenuItem menu = new ToolStripMenuItem(text);
			menuStrip.Items.Add(menu);
			return menu;
		}

		private ToolStripMenuItem AddItem(ToolStripMenuItem menu, string text, Keys keys, EventHandler click)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(text, null, click);
			item.ShortcutKeys = keys;
			menu.DropDownItems.Add(item);
			return item;
		}

		private ToolStripMenuItem AddCheckItem(ToolStripMenuItem menu, string text, bool check)
		{
			// Check items have no handler; their state is read when a map runs or is drawn.
			ToolStripMenuItem item = AddItem(menu, text, Keys.None, null);
			item.CheckOnClick = true;
			item.Checked = check;
			return item;
		}

		/// <summary>
		/// Routes the console and debug output of the program into the consoles and asks the user
		/// about module types of a map that no library holds; called once by the program.
		/// </summary>
		internal void ConnectProgram()
		{
			// From here on, every Console write in the process goes to the console window.
			Console.SetOut(console.StringOut);
			Trace.Listeners.Add(new TextWriterTraceListener(debug.StringOut));
			// This is a static event; Dispose removes the handler so the event does not hold this
			// form.
			ModuleMap.ModuleTypeNotFound += new ModuleMap.ModuleNotFoundEventHandler(moduleMap_ModuleTypeNotFound);
		}

		/// <summary>
		/// Shows an error on the thread of <paramref name="owner" />.
		/// </summary>
		internal static void ErrorDialog(IWin32Window owner, Exception exception, ExceptionState exceptionState)
		{
			Control control = owner as Control;
			if (control != null && control.InvokeRequired)
			{
				// Invoke blocks the calling thread until the dialog closes. The nested call then
				// runs on the UI thread, where InvokeRequired is false.
				control.Invoke(new MethodInvoker(delegate { ErrorDialog(owner, exception, exceptionState); }));
				return;
			}
			Jaldefen.Fennonia.MapEditor.ErrorDialog.ShowError(exception, exceptionState);
		}

		/// <summary>
		/// Enables the commands on the active map.
		/// </summary>
		/// <param name="enable">True when a map is active and not running.</param>
		/// <param name="saved">True when the map has a file.</param>
		internal void ActivateMapItems(bool enable, bool saved)
		{
			GMap gMap = ActiveMdiChild as GMap;
			// Without an active map, everything but Stop and Close is off.
			enable = enable && gMap != null;
			itemSave.Enabled = enable && saved;
			itemSaveAs.Enabled = enable;
			itemClose.Enabled = gMap != null;
			itemRun.Enabled = enable;
			itemShowMapLevels.Enabled = enable;
			// Stop is on only while the map is blocked by a run.
			itemStop.Enabled = gMap != null && gMap.Blocked;
			if (enable)
			{
				gMap.SelectedGroup.ActivateItems();
			}
			else
			{
				ActivateSelectionItems(false);
			}
			UpdateStatus();
		}

		/// <summary>
		/// Enables the commands on the selection of the active map.
		/// </summary>
		internal void ActivateSelectionItems(bool enable)
		{
			itemDelete.Enabled = enable;
		}

		/// <summary>
		/// Opens a map file in a new map window.
		/// </summary>
		internal GMap OpenMap(string fileName)
		{
			return ShowMap(new GMap(this, fileName));
		}

		private GMap ShowMap(GMap gMap)
		{
			gMap.MdiParent = this;
			gMap.Show();
			return gMap;
		}

		private void UpdateStatus()
		{
			GMap gMap = ActiveMdiChild as GMap;
			if (gMap == null)
			{
				statusLabel.Text = "";
			}
			else if (gMap.State == MapState.Running)
			{
				// Step counts from 0. For example, step 0 of 5 runs shows "run 1 of 5".
				statusLabel.Text = "Running: run " + (gMap.Step + 1) + " of " + gMap.ModuleMap.NRuns;
			}
			else
			{
				statusLabel.Text = gMap.State + (gMap.Modified ? ", modified" : "");
			}
		}

		#region Event Handling
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (startFile != null)
			{
				OpenMap(startFile);
			}
		}

		protected override void OnMdiChildActivate(EventArgs e)
		{
			base.OnMdiChildActivate(e);
			GMap gMap = ActiveMdiChild as GMap;
			ActivateMapItems(gMap != null && !gMap.Blocked, gMap != null && gMap.MapSave);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// A new delegate for the same method and target matches the one added, so this
				// removes it.
				ModuleMap.ModuleTypeNotFound -= new ModuleMap.ModuleNotFoundEventHandler(moduleMap_ModuleTypeNotFound);
				statusTimer.Dispose();
				console.Dispose();
				debug.Dispose();
				if (experimentLogView != null)
				{
					experimentLogView.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void moduleMap_ModuleTypeNotFound(ModuleMap map, string moduleType)
		{
			using (ModuleNotFound moduleNotFound = new ModuleNotFound(map, moduleType))
			{
				moduleNotFound.ShowDialog(this);
			}
		}

		private void itemNew_Click(object sender, EventArgs e)
		{
			GMap gMap = new GMap(this);
			gMap.Text = "New map";
			ShowMap(gMap);
		}

		private void itemOpen_Click(object sender, EventArgs e)
		{
			OpenFileDialog openFileDialog = new OpenFileDialog();
			openFileDialog.Filter = "Maps (*.xml)|*.xml|All files|*.*";
			if (openFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				OpenMap(openFileDialog.FileName);
			}
		}

		/// <summary>
		/// Saves the map <paramref name="sender" /> (when it is the map being closed) or the active map.
		/// </summary>
		internal void itemSave_Click(object sender, EventArgs e)
		{
			// From the menu the sender is a menu item, so the active map is used.
			GMap gMap = sender as GMap ?? ActiveMdiChild as GMap;
			if (gMap.MapSave)
			{
				gMap.SaveToFile(gMap.FileName);
			}
			else
			{
				// The same EventArgs is passed on so that a Cancel can still stop a close.
				itemSaveAs_Click(gMap, e);
			}
		}

		/// <summary>
		/// Saves the map <paramref name="sender" /> (when it is the map being closed) or the active map into a file the user chooses;
		/// a map being closed stays open when the user cancels.
		/// </summary>
		internal void itemSaveAs_Click(object sender, EventArgs e)
		{
			GMap gMap = sender as GMap ?? ActiveMdiChild as GMap;
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			saveFileDialog.Filter = "Maps (*.xml)|*.xml";
			saveFileDialog.FileName = gMap.FileName;
			if (saveFileDialog.ShowDialog(this) == DialogResult.OK)
			{
				gMap.SaveToFile(saveFileDialog.FileName);
			}
			else if (e is CancelEventArgs)
			{
				((CancelEventArgs)e).Cancel = true;
				cancelClose = true;
			}
		}

		private void itemClose_Click(object sender, EventArgs e)
		{
			ActiveMdiChild.Close();
		}

		/// <summary>
		/// Closes the maps one by one, each asking to be saved; the user's Cancel keeps the editor open.
		/// </summary>
		private void itemExit_Click(object sender, EventArgs e)
		{
			// Reset so that a Cancel from an earlier close does not stop this exit.
			cancelClose = false;
			foreach (Form child in MdiChildren)
			{
				child.Close();
				// A cancelled save-as leaves this map and the rest open.
				if (cancelClose)
				{
					return;
				}
			}
			Close();
		}

		private void itemDelete_Click(object sender, EventArgs e)
		{
			try
			{
				((GMap)ActiveMdiChild).SelectedGroup.RemoveSelected();
			}
			catch (FennoniaException ex)
			{
				ErrorDialog(this, ex, ExceptionState.Error);
			}
		}

		private void itemRun_Click(object sender, EventArgs e)
		{
			GMap gMap = (GMap)ActiveMdiChild;
			gMap.CatchExceptions = itemCatchExceptions.Checked;
			gMap.Start(itemShowRunningTime.Checked, itemParallelUpdates.Checked);
			ActivateMapItems(false, gMap.MapSave);
		}

		private void itemStop_Click(object sender, EventArgs e)
		{
			GMap gMap = (GMap)ActiveMdiChild;
			// Given in milliseconds.
			gMap.Stop(StopTimeoutMS);
			ActivateMapItems(true, gMap.MapSave);
		}

		private void itemShowMapLevels_Click(object sender, EventArgs e)
		{
			GMap gMap = (GMap)ActiveMdiChild;
			gMap.MarkModulesLvl();
			gMap.ShowMapLevel = true;
		}

		private void itemModuleView_Click(object sender, EventArgs e)
		{
			itemModuleView.Checked = !itemModuleView.Checked;
			moduleView.Visible = itemModuleView.Checked;
			splitter.Visible = itemModuleView.Checked;
		}

		/// <summary>
		/// Shows or hides the console of the item; the console clicks its item when the user closes it.
		/// </summary>
		private void itemConsole_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem item = (ToolStripMenuItem)sender;
			TextConsole textConsole = item == itemConsole ? console : debug;
			item.Checked = !item.Checked;
			if (item.Checked)
			{
				textConsole.Show();
			}
			else
			{
				textConsole.Hide();
			}
		}

		private void itemExperimentLog_Click(object sender, EventArgs e)
		{
			LogView.Show();
		}
		#endregion

		#region Properties
		/// <summary>
		/// The experiment log window, created on first use; its handle exists so that the log can change from any thread.
		/// </summary>
		internal ExperimentLogView LogView
		{
			get
			{
				if (experimentLogView == null)
				{
					experimentLogView = new ExperimentLogView();
					// Reading Handle creates the window handle without showing the window.
					IntPtr handle = experimentLogView.Handle;
				}
				return experimentLogView;
			}
		}

		internal ModuleLibraryView ModuleView
		{
			get { return moduleView; }
		}

		internal MEConfig MEConfig
		{
			get { return meConfig; }
		}

		/// <summary>Set when the user cancels the closing of a map.</summary>
		internal bool CancelClose
		{
			get { return cancelClose; }
			set { cancelClose = value; }
		}

		/// <summary>How long a stopped map may take to end before its thread is aborted.</summary>
		internal int StopTimeoutMS
		{
			get { return 2000; }
		}

		internal bool AutoExperimentIncrement
		{
			get { return itemAutoExperimentIncrement.Checked; }
		}

		internal bool LineAntialiasing
		{
			get { return itemLineAntialiasing.Checked; }
		}

		internal bool AlignToNeighbour
		{
			get { return itemAlignToNeighbour.Checked; }
		}

		internal bool AlignToNearPoint
		{
			get { return itemAlignToNearPoint.Checked; }
		}
		#endregion
	}
}
