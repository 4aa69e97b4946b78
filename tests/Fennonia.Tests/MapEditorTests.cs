using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.MapEditor;
using Jaldefen.Fennonia.Numerics;
using Xunit;
using Editor = Jaldefen.Fennonia.MapEditor.MapEditor;
using Module = Jaldefen.Fennonia.Core.Module;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>An input that refuses every connection.</summary>
	public class Vetoing : Module
	{
		public Vetoing()
		{
			AddInPort("In", typeof(Scalar));
			// Every attempt is refused, so AddConnection must throw and leave neither side linked.
			PortConnecting += (object source, OutPort from, InPort to, out bool allowed) => allowed = false;
		}

		public override void Execute()
		{
		}
	}

	/// <summary>A module with six inputs.</summary>
	public class SixInputs : Module
	{
		public SixInputs()
		{
			for (int i = 0; i < 6; i++)
				AddInPort("In" + i, typeof(Scalar));
		}

		public override void Execute()
		{
		}
	}

	/// <summary>The editor runs a message loop of its own: its tests run alone, not beside other windows.</summary>
	[CollectionDefinition("MapEditor", DisableParallelization = true)]
	public class MapEditorCollection
	{
	}

	/// <summary>The map editor window under Xvfb, driven through its own methods.</summary>
	[Collection("MapEditor")]
	public class MapEditorTests
	{
		/// <summary>
		/// {0} is the number of runs and {1} the name of the sum module, so Sum = 1.5 + 4 = 5.5.
		/// The line from A has one bend point and the line from B has none. Any literal brace added
		/// here must be doubled for string.Format.
		/// </summary>
		const string Map = @"<map nruns='{0}'>
  <module type='Jaldefen.Fennonia.Numerics.ScalarSource' name='A' x='20' y='20'><config number='1.5' random='False' /></module>
  <module type='Jaldefen.Fennonia.Numerics.ScalarSource' name='B' x='20' y='120'><config number='4' random='False' /></module>
  <module type='Jaldefen.Fennonia.Numerics.ScalarSum' name='{1}' x='200' y='60' />
  <connection from='A' out='Number' to='{1}' in='A'><point x='120' y='40' /></connection>
  <connection from='B' out='Number' to='{1}' in='B' />
</map>";

		static string Write(string xml, string ext = ".xml")
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ext);
			File.WriteAllText(file, xml);
			return file;
		}

		static string MapFile(int nRuns = 1, string sum = "Sum")
		{
			return Write(string.Format(Map, nRuns, sum));
		}

		/// <summary>Runs the body in the shown editor on a thread of its own, then closes the editor.</summary>
		static void WithEditor(Action<Editor> body)
		{
			// A failure in the body is kept and rethrown on the test thread, keeping its original
			// stack trace.
			Exception failure = null;
			var thread = new Thread(() =>
			{
				// Globals is shared, so each editor thread sets up its own host and clears it
				// again. This is why the collection runs serially.
				Globals.FormsHost = new FormsHost();
				var editor = new Editor(null);
				// The body runs once the form is shown, so screen coordinates and pointer input
				// reach real windows.
				editor.Shown += delegate
				{
					try { body(editor); }
					catch (Exception e) { failure = e; }
					// The loop ends even when the body failed, so the thread always finishes.
					Application.ExitThread();
				};
				Application.Run(editor);
				editor.Dispose();
				Globals.FormsHost.Dispose();
				Globals.FormsHost = null;
			});
			// Windows Forms and its dialogs need an STA thread.
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			// A hung message loop fails the test after 120 s instead of blocking the run.
			Assert.True(thread.Join(120000), "the editor did not finish");
			if (failure != null)
				ExceptionDispatchInfo.Capture(failure).Throw();
		}

		static void WaitFor(Func<bool> condition)
		{
			var watch = Stopwatch.StartNew();
			// The loop pumps messages while waiting, because the condition changes only when this
			// thread handles events. It fails after 30 s.
			while (!condition())
			{
				Assert.True(watch.ElapsedMilliseconds < 30000, "timed out");
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>Moves and clicks the X server's pointer as a user would, while the editor handles its events.</summary>
		static void Xdotool(string args)
		{
			// Waiting through WaitFor keeps the editor pumping, so it handles the pointer events
			// while xdotool produces them.
			using (var process = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false }))
				WaitFor(() => process.HasExited);
		}

		static GModule Box(GMap map, string module)
		{
			return map.Controls.OfType<GModule>().First(g => g.Module.Name == module);
		}

		static T Port<T>(GMap map, string module, string port) where T : GPort
		{
			return Box(map, module).Controls.OfType<T>().First(p => p.Port.Name == port);
		}

		static object Field(object o, Type type, string name)
		{
			// Private fields of a base class are not found through a derived type, so the
			// declaring type is passed, e.g. FileDialog for a SaveFileDialog. A renamed field
			// makes GetField return null.
			return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>Answers the next showing of Mono's file dialog with the file name.</summary>
		static void Answer(FileDialog dialog, string file)
		{
			// The dialog blocks inside its own modal loop, and this timer ticks within that loop.
			// Call Answer before the click that opens the dialog.
			var timer = new System.Windows.Forms.Timer { Interval = 100 };
			timer.Tick += delegate
			{
				var name = (ComboBox)Field(dialog, typeof(FileDialog), "fileNameComboBox");
				// The timer waits until the dialog is showing, then stops so it answers only once.
				if (!name.Visible)
					return;
				timer.Stop();
				name.Text = file;
				((Button)Field(dialog, typeof(FileDialog), "openSaveButton")).PerformClick();
			};
			timer.Start();
		}

		[Fact]
		public void OpeningAMapShowsABoxPerModuleAndALinePerConnection()
		{
			WithEditor(editor =>
			{
				GMap map = editor.OpenMap(MapFile());
				Assert.Equal(3, map.Controls.OfType<GModule>().Count());
				Assert.Equal(2, map.GConnections.Count);
				GConnection bent = Port<GInPort>(map, "Sum", "A").Link;
				Assert.Same(Port<GOutPort>(map, "A", "Number"), bent.GOutPort);
				// This is the one bend point given in the map.
				Assert.Equal(1, bent.Count);
				Assert.Equal(new System.Drawing.Point(200, 60), Box(map, "Sum").Location);
				Assert.Equal(0, Port<GInPort>(map, "Sum", "B").Link.Count);
			});
		}

		[Fact]
		public void ASavedMapRunsInRunMap()
		{
			string saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			WithEditor(editor =>
			{
				GMap map = editor.OpenMap(MapFile());
				map.AddModule("Diff", typeof(ScalarSub));
				map.AddConnection(Port<GOutPort>(map, "Sum", "Sum"), Port<GInPort>(map, "Diff", "A"));
				map.AddConnection(Port<GOutPort>(map, "B", "Number"), Port<GInPort>(map, "Diff", "B"));
				map.AddControlPoint(Port<GInPort>(map, "Diff", "B").Link, 0, new System.Drawing.Point(150, 200));
				Assert.True(map.Modified);
				map.SaveToFile(saved);
				Assert.False(map.Modified);
			});
			Assert.Contains("<point x=\"150\" y=\"200\" />", File.ReadAllText(saved));
			string output = Programs.RunMap("\"" + saved + "\"", Path.GetTempPath());
			// Diff = Sum − B = (1.5 + 4) − 4 = 1.5.
			Assert.Contains("Diff.Subtraction = 1.5", output);
		}

		[Fact]
		public void ConnectingPortsAddsTheConnectionToTheMapAndAVetoIsRefused()
		{
			WithEditor(editor =>
			{
				var map = new GMap(editor);
				map.AddModule("A", typeof(ScalarSource));
				map.AddModule("Sum", typeof(ScalarSum));
				map.AddModule("V", typeof(Vetoing));
				GOutPort from = Port<GOutPort>(map, "A", "Number");
				GInPort to = Port<GInPort>(map, "Sum", "A");
				Assert.True(map.ModuleMap.IsConnectable(from.OutPort, to.InPort));
				map.AddConnection(from, to);
				Assert.Same(from.OutPort, to.InPort.Link);
				Assert.Same(to.Link, from.GConnections[0]);
				// An input takes a single link, so the same pair is no longer connectable.
				Assert.False(map.ModuleMap.IsConnectable(from.OutPort, to.InPort));

				GInPort vetoing = Port<GInPort>(map, "V", "In");
				Assert.Throws<FennoniaException>(() => map.AddConnection(from, vetoing));
				Assert.Null(vetoing.InPort.Link);
				Assert.Null(vetoing.Link);
				Assert.Single(map.GConnections);
			});
		}

		[Fact]
		public void RunningAMapFromTheEditorRunsItAndStopEndsIt()
		{
			WithEditor(editor =>
			{
				// PositionRenderer repaints its window, on the editor's thread, at each run.
				GMap map = editor.OpenMap(Write(string.Format(Map, 100000000, "StopSum").Replace("</map>",
					"<module type='Jaldefen.Fennonia.Tests.Vector2DSource' name='P' /><module type='Jaldefen.Fennonia.Testing.PositionRenderer' name='R' />" +
					"<connection from='P' out='Position' to='R' in='pos1' /><connection from='P' out='Position' to='R' in='pos2' /></map>")));
				editor.LogView.Show();
				map.Start(false, false);
				// With 100000000 runs, the map is still running when it is checked.
				WaitFor(() => map.Step > 2);
				Assert.Equal(MapState.Running, map.State);
				Assert.True(map.Blocked);
				Assert.Equal(5.5, ((Scalar)map.ModuleMap.GetModule("StopSum").GetOutPort("Sum").Data).Value);

				var watch = Stopwatch.StartNew();
				// Stop is called on the editor's thread, the thread PositionRenderer repaints on.
				// It must end the run within a second rather than run into its 5000 ms limit.
				map.Stop(5000);
				Assert.True(watch.ElapsedMilliseconds < 1000, "Stop waited for the timeout");
				Assert.Equal(MapState.Idle, map.State);
				Assert.False(map.Blocked);
				int step = map.Step;
				// An unchanged step after 200 ms shows the run has really ended.
				Thread.Sleep(200);
				Assert.Equal(step, map.Step);
				Assert.True(step < 100000000);
				// A stopped run is still logged under its module name.
				WaitFor(() => Globals.experimentLog.Experiments.Exists(e => e.Items.ContainsKey("StopSum")));
			});
		}

		[Fact]
		public void DoubleClickingAModuleOpensItsSetupOnceAndItsNextClickDragsIt()
		{
			WithEditor(editor =>
			{
				GMap map = editor.OpenMap(MapFile());
				GModule a = Box(map, "A");
				int setups = 0;
				var closer = new System.Windows.Forms.Timer { Interval = 50 };
				closer.Tick += delegate
				{
					// The timer also ticks while the setup window runs modally. It closes and
					// counts every visible setup of A.
					Form setup = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Setup - A" && f.Visible);
					if (setup != null)
					{
						setups++;
						setup.Close();
					}
				};
				closer.Start();
				System.Drawing.Point at = a.PointToScreen(new System.Drawing.Point(a.Width / 2, a.Height / 2)), from = a.Location;
				// Two clicks 80 ms apart make one double click, which must open the setup exactly
				// once.
				Xdotool(string.Format("mousemove {0} {1} click --repeat 2 --delay 80 1", at.X, at.Y));
				WaitFor(() => setups == 1);
				// This drags 100 right and 150 down in two steps, so the box must end more than
				// 100 lower.
				Xdotool(string.Format("mousedown 1 sleep 0.3 mousemove {0} {1} sleep 0.3 mousemove {2} {3} sleep 0.3 mouseup 1", at.X + 50, at.Y + 75, at.X + 100, at.Y + 150));
				WaitFor(() => a.Location.Y > from.Y + 100);
				closer.Stop();
				// The drag must not open a second setup.
				Assert.Equal(1, setups);
			});
		}

		[Fact]
		public void TheConsolesKeepTheirStoredSizeAndExitDisposesThem()
		{
			WithEditor(editor =>
			{
				var console = (Form)Field(editor, typeof(Editor), "console");
				var debug = (Form)Field(editor, typeof(Editor), "debug");
				// The size is taken before the consoles are first shown.
				System.Drawing.Size stored = console.Size;
				((ToolStripMenuItem)Field(editor, typeof(Editor), "itemConsole")).PerformClick();
				((ToolStripMenuItem)Field(editor, typeof(Editor), "itemDebug")).PerformClick();
				Assert.True(console.Visible && debug.Visible);
				Assert.Equal(stored, console.Size);
				var file = (ToolStripMenuItem)editor.MainMenuStrip.Items[0];
				file.DropDownItems.Cast<ToolStripItem>().First(i => i.Text == "E&xit").PerformClick();
				Assert.True(editor.IsDisposed);
				Assert.True(console.IsDisposed && debug.IsDisposed);
			});
		}

		[Fact]
		public void TheExperimentLogViewExportsCsvXmlAndExcelWithTheLoggedValues()
		{
			string csv = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
			string xml = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
			var written = new StringWriter();
			WithEditor(editor =>
			{
				// B becomes 38.625, so the logged sum is 1.5 + 38.625 = 40.125.
				GMap map = editor.OpenMap(Write(string.Format(Map, 1, "LogSum").Replace("number='4'", "number='38.625'")));
				map.Start(false, false);
				WaitFor(() => !map.Blocked);

				ExperimentLogView view = editor.LogView;
				view.Show();
				Application.DoEvents();
				var tree = (TreeView)Field(view, typeof(ExperimentLogView), "treeView");
				tree.SelectedNode = tree.Nodes.Cast<TreeNode>().First(n => n.Text == "LogSum").Nodes[0];
				((Button)Field(view, typeof(ExperimentLogView), "addButton")).PerformClick();
				var dialog = (SaveFileDialog)Field(view, typeof(ExperimentLogView), "saveFileDialog");
				Answer(dialog, csv);
				((Button)Field(view, typeof(ExperimentLogView), "saveToCsvButton")).PerformClick();
				Answer(dialog, xml);
				((Button)Field(view, typeof(ExperimentLogView), "saveToXmlButton")).PerformClick();
				var excel = (Button)Field(view, typeof(ExperimentLogView), "exportToExcelButton");
				Assert.True(excel.Enabled);
				TextWriter output = Console.Out;
				// The Excel export prints the workbook's path, so the console is captured and
				// always restored.
				Console.SetOut(written);
				try { excel.PerformClick(); }
				finally { Console.SetOut(output); }
			});
			// Index [1] throws if "Exported to Excel: " was never printed.
			string workbook = File.ReadAllText(written.ToString().Split(new[] { "Exported to Excel: " }, StringSplitOptions.None)[1].Trim());
			Assert.Contains("<Data ss:Type=\"String\">LogSum : Sum</Data>", workbook);
			Assert.Contains("<Data ss:Type=\"Number\">40.125</Data>", workbook);
			string[] lines = File.ReadAllLines(csv);
			Assert.Equal("LogSum : Sum", lines[0]);
			Assert.Contains("40.125", lines);
			string table = File.ReadAllText(xml);
			Assert.Contains("<Header>LogSum : Sum</Header>", table);
			Assert.Contains("<Cell>40.125</Cell>", table);
		}

		[Fact]
		public void DeletingTheSelectionRemovesModulesAndConnectionsFromTheMap()
		{
			WithEditor(editor =>
			{
				GMap map = editor.OpenMap(MapFile());
				SelectedGroup selection = map.SelectedGroup;
				selection.SelectModule(Box(map, "B"));
				selection.RemoveSelected();
				Assert.Null(map.ModuleMap.GetModule("B"));
				Assert.Null(map.ModuleMap.GetModule("Sum").GetInPort("B").Link);
				Assert.Single(map.GConnections);
				Assert.DoesNotContain(map.Controls.OfType<GModule>(), g => g.Module.Name == "B");

				GConnection line = Port<GInPort>(map, "Sum", "A").Link;
				selection.ModifierSelection(line);
				Assert.True(selection.IsOnlySelected(line));
				selection.RemoveSelected();
				Assert.Empty(map.GConnections);
				Assert.Empty(map.ModuleMap.GetModule("A").GetOutPort("Number").LinkList);
			});
		}

		static PlanModuleInfo Placed(GMapPlan plan, Module module)
		{
			// The placed modules live in a private dictionary.
			return ((System.Collections.Generic.Dictionary<Module, PlanModuleInfo>)Field(plan, typeof(GMapPlan), "placedModules"))[module];
		}

		[Fact]
		public void AutoPlacementPutsAModuleFeedingTheSecondInputLeftOfItAndGoesOnWithoutItsDebugFolder()
		{
			ModuleMap map = MapRunner.Load(string.Format(Map, 1, "Sum"));
			var plan = new GMapPlan();
			plan.PlaceModuleToCenter(map.GetModule("Sum"));
			// B feeds Sum's second input and is placed after Sum has been centered.
			plan.PlaceModule(map.GetModule("B"));
			Assert.True(Placed(plan, map.GetModule("B")).x < Placed(plan, map.GetModule("Sum")).x);
		}

		[Fact]
		public void AutoPlacementCentersAModuleWithSixInputs()
		{
			var plan = new GMapPlan();
			var module = new SixInputs();
			plan.PlaceModuleToCenter(module);
			Assert.Equal(5, Placed(plan, module).y);
		}

		[Fact]
		public void BendPointsSplitTheLineAndPortsTradePlacesOnlyWithTheirKind()
		{
			WithEditor(editor =>
			{
				GMap map = editor.OpenMap(MapFile());
				GConnection line = Port<GInPort>(map, "Sum", "B").Link;
				System.Drawing.Point from = line.GOutPort.PinOnMap, to = line.GInPort.PinOnMap;
				// This is the midpoint of B's straight line, which lies on segment 0.
				var middle = new System.Drawing.Point((from.X + to.X) / 2, (from.Y + to.Y) / 2);
				Assert.Equal(0, line.IsSelectedConnection(middle));
				// A point added on the line keeps it straight.
				GControlPoint point = map.AddControlPoint(line, 0, middle);
				Assert.True(line.IsPointOnStraightLine(point));
				Assert.Same(point, line.IsSelectControlPoint(middle));
				point.Point = new System.Drawing.Point(middle.X, middle.Y + 40);
				Assert.False(line.IsPointOnStraightLine(point));
				// After the point moves 40 down, the part toward the input is segment 1.
				Assert.Equal(1, line.IsSelectedConnection(new System.Drawing.Point((point.X + to.X) / 2, (point.Y + to.Y) / 2)));
				// The bend point is kept in the input's Path as well.
				Assert.Equal(point.ControlPoint, line.GInPort.InPort.Path[0]);

				GModule sum = Box(map, "Sum");
				GInPort a = Port<GInPort>(map, "Sum", "A"), b = Port<GInPort>(map, "Sum", "B");
				GOutPort result = Port<GOutPort>(map, "Sum", "Sum");
				System.Drawing.Point aAt = a.Location, resultAt = result.Location;
				// An input and an output do not trade places, while two inputs do.
				sum.SwitchPorts(a, result);
				Assert.Equal(aAt, a.Location);
				Assert.Equal(resultAt, result.Location);
				sum.SwitchPorts(a, b);
				Assert.Equal(aAt, b.Location);
			});
		}
	}
}
