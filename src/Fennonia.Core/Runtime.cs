using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Executes a <see cref="ModuleMap"/>: the modules run in the order of their levels,
	/// each input taking the data its source has set.
	/// </summary>
	public class Runtime
	{
		/// <summary>
		/// Static, so versions and stamps are unique across all runtimes in the process. A stamp
		/// left on a module by an earlier run never matches a new one.
		/// </summary>
		private static long lastVersion;
		private static int lastStamp;

		private ModuleMap map;
		private int step;
		private int stamp;
		private volatile bool cancelled;
		private bool displayModuleRunningTime;
		private bool performParallelUpdates;
		private bool autoExperimentIncrement;

		/// <summary>Raised when a new run of the map starts.</summary>
		public event EventHandler StepChanged;

		/// <summary>The map to execute.</summary>
		public ModuleMap Map
		{
			get { return map; }
			set { map = value; }
		}

		/// <summary>The index of the run in progress.</summary>
		public int Step
		{
			get { return step; }
		}

		/// <summary>When set, the running time of each module is written to the console.</summary>
		public bool DisplayModuleRunningTime
		{
			get { return displayModuleRunningTime; }
			set { displayModuleRunningTime = value; }
		}

		/// <summary>When set, the modules of one level run in parallel.</summary>
		public bool PerformParallelUpdates
		{
			set { performParallelUpdates = value; }
		}

		/// <summary>When set, a new experiment of the log starts after each run.</summary>
		public bool AutoExperimentIncrement
		{
			set { autoExperimentIncrement = value; }
		}

		internal static long NextVersion()
		{
			// Thread-safe; the first value is 1.
			return Interlocked.Increment(ref lastVersion);
		}

		/// <summary>
		/// Runs the map <paramref name="nRuns"/> times, between the SimulationStarted and SimulationEnding events.
		/// </summary>
		public void Execute(int nRuns)
		{
			if (map == null)
				throw new FennoniaException(this, "No map to execute.");
			// Reset before the checks, so a cancel of an earlier call does not stop this one.
			cancelled = false;
			MarkModulesLvl();
			// This is a copy, so the sort and the loops do not depend on later changes to
			// map.Modules.
			List<Module> modules = new List<Module>(map.Modules);
			foreach (Module module in modules)
			{
				module.runtime = this;
				foreach (InPort port in module.InPorts)
					if (port.required && port.Link == null)
						throw new FennoniaException(module, "The input port " + port.Name + " of " + module.Name + " is not connected.");
			}
			// List.Sort is not stable: only the level order is kept, and modules of one level may
			// run in any order.
			modules.Sort((a, b) => a.mapLvl.CompareTo(b.mapLvl));
			OnForms(() => modules.ForEach(m => m.OnSimulationStarted()));
			try
			{
				for (step = 0; step < nRuns && !cancelled; step++)
				{
					// A new stamp for each run. Modules already run under it, e.g. through
					// ExecuteUpstream, are skipped below.
					stamp = Interlocked.Increment(ref lastStamp);
					if (StepChanged != null)
						StepChanged(this, EventArgs.Empty);
					int i = 0;
					while (i < modules.Count && !cancelled)
					{
						int j = i;
						// After the sort the modules of one level are contiguous; [i, j) is that
						// block.
						while (j < modules.Count && modules[j].mapLvl == modules[i].mapLvl)
							j++;
						// Drops modules already executed in this run.
						List<Module> level = modules.GetRange(i, j - i).FindAll(m => m.executedStamp != stamp);
						if (performParallelUpdates && level.Count > 1)
						{
							try
							{
								Parallel.ForEach(level, Run);
							}
							catch (AggregateException e)
							{
								// Rethrows the first inner exception with its stack trace, so
								// callers get the same exception type as in a sequential run. The
								// other inner exceptions are not passed on.
								ExceptionDispatchInfo.Capture(e.InnerException).Throw();
							}
						}
						else
							level.ForEach(Run);
						i = j;
					}
					if (autoExperimentIncrement)
						Globals.experimentLog.NewExperiment();
				}
			}
			finally
			{
				// Inside finally, so modules get SimulationEnding after an exception or a cancel
				// too.
				OnForms(() => modules.ForEach(m => m.OnSimulationEnding()));
			}
			// Not reached when a run throws.
			OnForms(() => WriteResults(modules));
		}

		/// <summary>
		/// Writes the results of the map, the data of the outputs that feed nothing, to the console and the experiment log.
		/// </summary>
		private static void WriteResults(List<Module> modules)
		{
			// Only outputs that feed nothing and hold data count as results.
			foreach (Module module in modules)
				foreach (OutPort port in module.OutPorts)
					if (port.LinkList.Count == 0 && port.data != null)
					{
						Console.WriteLine(module.Name + "." + port.Name + " = " + port.data);
						Globals.experimentLog.Write(module.Name, port.Name, port.data.ToString());
					}
		}

		/// <summary>
		/// Stops the run in progress after the module that is executing; with <paramref name="immediately"/>
		/// the threads the modules registered are aborted too.
		/// </summary>
		public void CancelExecute(bool immediately)
		{
			// Set first, so Execute stops before its next module while the modules handle the
			// abort.
			cancelled = true;
			if (map == null)
				return;
			foreach (Module module in map.Modules)
				module.OnModuleExecutionAborted(immediately);
		}

		/// <summary>
		/// Sets <see cref="Module.MapLvl"/>: a module's level is one more than the highest level
		/// of the modules feeding its automatically updated inputs; links that close a loop are left out.
		/// </summary>
		public void MarkModulesLvl()
		{
			Dictionary<Module, int> state = new Dictionary<Module, int>();
			foreach (Module module in map.Modules)
				Mark(module, state);
		}

		private static int Mark(Module module, Dictionary<Module, int> state)
		{
			int s;
			// State 1 means the module is on the current path, so the link closes a loop.
			// Returning -1 makes it add 0 to the level (-1 + 1). State 2 returns the level already
			// computed.
			if (state.TryGetValue(module, out s))
				return s == 1 ? -1 : module.mapLvl;
			state[module] = 1;
			// A module without linked auto-updated inputs gets level 0.
			int lvl = 0;
			foreach (InPort port in module.InPorts)
				if (port.Link != null && port.autoUpdate)
					lvl = Math.Max(lvl, Mark(port.Link.Owner, state) + 1);
			module.mapLvl = lvl;
			state[module] = 2;
			return lvl;
		}

		/// <summary>
		/// Executes now the modules upstream of <paramref name="port"/>, up to the module <paramref name="requester"/>.
		/// </summary>
		internal void ExecuteUpstream(Module requester, InPort port)
		{
			List<Module> upstream = new List<Module>();
			Stack<Module> todo = new Stack<Module>();
			// port.Link must be set.
			todo.Push(port.Link.Owner);
			while (todo.Count > 0)
			{
				Module m = todo.Pop();
				// The walk stops at the requester, so a loop through it does not run it again.
				// Each module is taken once.
				if (m == requester || upstream.Contains(m))
					continue;
				upstream.Add(m);
				foreach (InPort p in m.InPorts)
					if (p.Link != null && p.autoUpdate)
						todo.Push(p.Link.Owner);
			}
			// Sources first, in level order.
			upstream.Sort((a, b) => a.mapLvl.CompareTo(b.mapLvl));
			foreach (Module m in upstream)
				if (!cancelled)
					Run(m);
		}

		private void Run(Module module)
		{
			Stopwatch watch = Stopwatch.StartNew();
			// Stamped before executing, so the level loop of this run skips a module that
			// ExecuteUpstream already ran.
			module.executedStamp = stamp;
			try
			{
				module.ExecuteModule();
			}
			catch (FennoniaException)
			{
				// FennoniaException and ThreadAbortException pass unchanged; every other exception
				// is wrapped with the module's name.
				throw;
			}
			catch (ThreadAbortException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new FennoniaException(module, module.Name + ": " + e.Message, e);
			}
			// Only reached when the module returned normally.
			if (displayModuleRunningTime)
				Console.WriteLine(module.Name + ": " + watch.ElapsedMilliseconds + " ms");
		}

		/// <summary>
		/// Runs an action on the thread of the forms host, where module windows live; after a cancel the action
		/// is only queued there, since that thread may be waiting for the run to end.
		/// </summary>
		private void OnForms(MethodInvoker action)
		{
			Form host = Globals.FormsHost;
			if (host != null && host.IsHandleCreated && !host.IsDisposed && host.InvokeRequired)
			{
				if (cancelled)
					host.BeginInvoke(action);
				else
					host.Invoke(action);
			}
			else
				action();
		}
	}
}
