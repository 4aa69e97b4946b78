/*
 * Tests of the module runtime. Two helper modules are defined here: one records the inputs it is
 * handed, and the other counts simulation starts and can be made to throw. The tests build maps
 * from XML strings through MapRunner and run them with Runtime. They then check outputs, links,
 * saved files, program lines, cancellation and the errors that are raised.
 */
using System;
using System.IO;
using System.Threading;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Xunit;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>A module that records what the runtime hands it.</summary>
	public class Probe : Module
	{
		public int Executions;
		public bool LastDataSame;
		/// <summary>
		/// Starts as a non-null marker, so the null asserted after a run can only come from
		/// GetInput on the unlinked Optional port.
		/// </summary>
		public object Optional = "unset";
		public object Pulled;
		public int Delay { get; set; }

		public Probe()
		{
			AddInPort("In", typeof(Scalar));
			AddInPort("Optional", typeof(Scalar), false);
			// Execute reads this port only after UpdateInput. The test that links it expects the
			// upstream source's value to arrive through that call.
			AddInPort("Pull", typeof(Scalar), false, false);
			AddOutPort("Out", typeof(Scalar));
			// Any connection into the port named Optional is vetoed. AddConnection is then
			// expected to throw FennoniaException and leave the port unlinked.
			PortConnecting += (object source, OutPort from, InPort to, out bool allowed) => allowed = to.Name != "Optional";
		}

		public override void Execute()
		{
			Executions++;
			// The same-data flag is stored for the tests and passed on with the output at the end
			// of Execute.
			LastDataSame = IsDataSame("In");
			Optional = GetInput("Optional");
			// Pull is read only when something feeds it. Unlinked, it is skipped and Pulled stays
			// null.
			if (GetInPort("Pull").Link != null)
			{
				UpdateInput("Pull");
				Pulled = GetInput("Pull");
			}
			// The delay lengthens each run so that a cancellation can land partway through a long
			// series.
			Thread.Sleep(Delay);
			SetOutput("Out", GetInput("In"), LastDataSame);
		}
	}

	/// <summary>A module that counts, through a handler of its own, the simulations it sees; its runs fail when told.</summary>
	public class Starts : Module
	{
		public int Started;
		public bool Fail { get; set; }

		public Starts()
		{
			// The handler is attached in the constructor. The copy test relies on a DeepCopy copy
			// counting its own starts while the original stays at zero.
			SimulationStarted += delegate { Started++; };
		}

		public override void Execute()
		{
			if (Fail)
				throw new InvalidOperationException("failed");
		}
	}

	/// <summary>The rules of the core that every job rests on.</summary>
	public class CoreTests
	{
		const string SourceAndProbe =
			"<module type='Jaldefen.Fennonia.Numerics.ScalarSource' name='S'><config number='3' random='False'/></module>" +
			"<module type='Jaldefen.Fennonia.Tests.Probe' name='P' x='50' y='60'/>" +
			"<connection from='S' out='Number' to='P' in='In'><point x='10' y='20'/><point x='30' y='40'/></connection>";

		[Fact]
		public void UnchangedDataIsMarkedSameAndAnUnconnectedOptionalPortReadsNull()
		{
			// Three runs of a constant source of 3 leave In unchanged, so the last run sees the
			// data as the same.
			var map = MapRunner.Run("<map>" + SourceAndProbe + "</map>", 3);
			var probe = (Probe)map.GetModule("P");
			Assert.Equal(3, probe.Executions);
			Assert.True(probe.LastDataSame);
			Assert.Null(probe.Optional);

			// Reflection changes the private number field to 4.0, so the next run sees new data
			// and marks it as not the same.
			typeof(ScalarSource).GetField("number", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(map.GetModule("S"), 4.0);
			new Runtime { Map = map }.Execute(1);
			Assert.False(probe.LastDataSame);
			Assert.Equal(4.0, ((Scalar)MapRunner.Output(map, "P", "Out")).Value);
		}

		[Fact]
		public void UpdateInputExecutesTheModulesUpstream()
		{
			var map = MapRunner.Run("<map>" + SourceAndProbe +
				"<module type='Jaldefen.Fennonia.Numerics.ScalarSource' name='T'><config number='6' random='False'/></module>" +
				"<module type='Jaldefen.Fennonia.Numerics.ScalarAbsoluteValue' name='Abs'/>" +
				"<connection from='T' out='Number' to='Abs' in='Arg'/><connection from='Abs' out='Result' to='P' in='Pull'/></map>");
			Assert.Equal(6.0, ((Scalar)((Probe)map.GetModule("P")).Pulled).Value);
		}

		[Fact]
		public void ASavedMapLoadsBackTheSame()
		{
			var map = MapRunner.Load("<map nruns='4'>" + SourceAndProbe + "</map>");
			((Probe)map.GetModule("P")).Delay = 7;
			string file = Path.GetTempFileName();
			map.SaveIntoXML(file);
			var loaded = new ModuleMap();
			loaded.LoadFromXML(file);
			// The file is loaded twice into one map. The count of two modules asserted below shows
			// that the second load does not add duplicates.
			loaded.LoadFromXML(file);
			File.Delete(file);

			Assert.Equal(4, loaded.NRuns);
			Assert.Equal(2, loaded.Modules.Count);
			var probe = (Probe)loaded.GetModule("P");
			Assert.Equal(new System.Drawing.Point(50, 60), probe.Position);
			Assert.Equal(7, probe.Delay);
			new Runtime { Map = loaded }.Execute(1);
			Assert.Equal(3.0, ((Scalar)MapRunner.Output(loaded, "P", "Out")).Value);
			InPort port = probe.GetInPort("In");
			Assert.Same(loaded.GetModule("S").GetOutPort("Number"), port.Link);
			// The bend points (10,20) and (30,40) come back in their saved order.
			Assert.Equal(new[] { 10, 30 }, port.Path.ConvertAll(p => p.X));
			Assert.Equal(new[] { 20, 40 }, port.Path.ConvertAll(p => p.Y));
		}

		[Fact]
		public void ASumFeedingItsOwnInputAccumulatesOverTheRuns()
		{
			var map = MapRunner.Run("<map>" +
				"<module type='Jaldefen.Fennonia.Numerics.ScalarSource' name='S'><config number='2' random='False'/></module>" +
				"<module type='Jaldefen.Fennonia.Numerics.ScalarSum' name='Sum'/>" +
				"<connection from='S' out='Number' to='Sum' in='A'/><connection from='Sum' out='Sum' to='Sum' in='B'/></map>", 4);
			// Sum feeds B from its own output. Four runs with A=2 give 2, 4, 6 and 8, which fits B
			// adding nothing on the first run.
			Assert.Equal(8.0, ((Scalar)MapRunner.Output(map, "Sum", "Sum")).Value);
		}

		[Fact]
		public void ProgramLinesSetTheModulesBeforeEachRun()
		{
			var map = MapRunner.Load("<map>" + SourceAndProbe +
				"<program><line><set module='S' setting='number' value='1.5'/></line><line><set module='S' setting='number' value='8'/></line></program></map>");
			var runtime = new Runtime { Map = map };
			Assert.Equal(2, map.Program.Count);
			map.gotoLine(1);
			runtime.Execute(map.NRuns);
			Assert.Equal(8.0, ((Scalar)MapRunner.Output(map, "P", "Out")).Value);
			map.gotoLine(0);
			runtime.Execute(map.NRuns);
			Assert.Equal(1.5, ((Scalar)MapRunner.Output(map, "P", "Out")).Value);
		}

		[Fact]
		public void CancelExecuteStopsARun()
		{
			var map = MapRunner.Load("<map>" + SourceAndProbe + "</map>");
			var probe = (Probe)map.GetModule("P");
			probe.Delay = 20;
			var runtime = new Runtime { Map = map };
			// The runs go on another thread so this one can cancel them. 1000 runs at 20 ms each
			// would take about 20 s, against a 200 ms wait and a 5 s join.
			var thread = new Thread(() => runtime.Execute(1000));
			thread.Start();
			Thread.Sleep(200);
			runtime.CancelExecute(false);
			Assert.True(thread.Join(5000));
			// At least one run finished and fewer than all of them did, which shows the cancel cut
			// the series short.
			Assert.InRange(probe.Executions, 1, 999);
		}

		[Fact]
		public void PortVetoAndWrongTypeRefuseAConnection()
		{
			var map = MapRunner.Load("<map>" + SourceAndProbe + "<module type='Jaldefen.Fennonia.Numerics.FileCount' name='F'/>" +
				"<module type='Jaldefen.Fennonia.Numerics.ScalarAbsoluteValue' name='Abs'/></map>");
			var probe = map.GetModule("P");
			var number = map.GetModule("S").GetOutPort("Number");
			Assert.Throws<FennoniaException>(() => map.AddConnection(number, probe.GetInPort("Optional")));
			Assert.Null(probe.GetInPort("Optional").Link);
			var files = map.GetModule("F").GetOutPort("FileCount");
			var arg = map.GetModule("Abs").GetInPort("Arg");
			// FileCount's output type is not accepted by Arg, so both the check and the attempt to
			// connect refuse it.
			Assert.False(map.IsConnectable(files, arg));
			Assert.Throws<FennoniaException>(() => map.AddConnection(files, arg));
			// In already carries the link from S's Number, and the same pair is reported as not
			// connectable.
			Assert.False(map.IsConnectable(number, probe.GetInPort("In")));
		}

		[Fact]
		public void ACopyOfAModuleHandlesItsOwnEvents()
		{
			var original = new Starts();
			var copy = (Starts)original.DeepCopy();
			var map = new ModuleMap();
			map.AddModule(copy);
			new Runtime { Map = map }.Execute(1);
			Assert.Equal(1, copy.Started);
			Assert.Equal(0, original.Started);
		}

		[Fact]
		public void AModuleAtANegativePositionLoads()
		{
			var map = MapRunner.Load("<map><module type='Jaldefen.Fennonia.Tests.Starts' name='A' x='-20' y='-5'/></map>");
			Assert.Equal(new System.Drawing.Point(-20, -5), map.GetModule("A").Position);
		}

		[Fact]
		public void AFailingModuleOfAParallelLevelFailsWithAFennoniaException()
		{
			var map = MapRunner.Load("<map><module type='Jaldefen.Fennonia.Tests.Starts' name='A'/><module type='Jaldefen.Fennonia.Tests.Starts' name='B'>" +
				"<config><Properties><Fail type='System.Boolean'>True</Fail></Properties></config></module></map>");
			// With parallel updates on, A and B run in the same pass. B's exception surfaces as a
			// FennoniaException whose message names the module before the original message.
			var e = Assert.Throws<FennoniaException>(() => new Runtime { Map = map, PerformParallelUpdates = true }.Execute(1));
			Assert.Contains("B: failed", e.Message);
		}

		[Fact]
		public void AMapNamingAMissingModuleTypeFailsWithAFennoniaException()
		{
			// The unknown type name is expected to appear in the message.
			var e = Assert.Throws<FennoniaException>(() => MapRunner.Load("<map><module type='No.Such.Module' name='X'/></map>"));
			Assert.Contains("No.Such.Module", e.Message);
		}
	}
}
