using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Base of every module of a map: named typed ports, the data flow between them,
	/// the configuration stored in the map and the events of a simulation.
	/// </summary>
	public abstract class Module
	{
		public delegate void SimulationStartedEventHandler(object source);
		public delegate void SimulationEndingEventHandler(object source);
		public delegate void DataReadyEventHandler(object source, InPort inPort);
		public delegate void PortConnectingEventHandler(object source, OutPort portFrom, InPort portTo, out bool allowed);
		public delegate void PortConnectedEventHandler(object source, OutPort portFrom, InPort portTo);
		public delegate void PortDisconnectingEventHandler(object source, OutPort portFrom, InPort portTo, out bool allowed);
		public delegate void PortDisconnectedEventHandler(object source, OutPort portFrom, InPort portTo);
		public delegate void ModuleExecutionAbortedEventHandler(object source, bool abortImmediately);
		public delegate void SetupDialogClosedEventHandler(object source, bool cancelled);
		public delegate void ProgressInfoChangedEventHandler(object sender, ProgressInfoChangedEventArgs e);

		/// <summary>Raised on the forms thread before the first run of a simulation.</summary>
		public event SimulationStartedEventHandler SimulationStarted;
		/// <summary>Raised on the forms thread after the last run of a simulation.</summary>
		public event SimulationEndingEventHandler SimulationEnding;
		/// <summary>Raised when new data arrives at an input port.</summary>
		public event DataReadyEventHandler DataReady;
		/// <summary>Raised before a connection to an input port of this module is made; may veto it.</summary>
		public event PortConnectingEventHandler PortConnecting;
		public event PortConnectedEventHandler PortConnected;
		/// <summary>Raised before a connection to an input port of this module is removed; may veto it.</summary>
		public event PortDisconnectingEventHandler PortDisconnecting;
		public event PortDisconnectedEventHandler PortDisconnected;
		/// <summary>Raised when the run of the map is cancelled.</summary>
		public event ModuleExecutionAbortedEventHandler ModuleExecutionAborted;
		/// <summary>Raised when the setup dialog of the module is closed.</summary>
		public event SetupDialogClosedEventHandler SetupDialogClosed;
		public event ProgressInfoChangedEventHandler ProgressInfoChanged;

		private List<InPort> inPorts = new List<InPort>();
		private List<OutPort> outPorts = new List<OutPort>();
		private List<string> hiddenProperties = new List<string>();
		private List<Thread> runningThreads = new List<Thread>();
		private string settingsSeen;
		private string name;
		private Point position;
		internal int mapLvl;
		internal int executedStamp = -1;
		internal ModuleGroup group;
		internal Runtime runtime;

		protected Module()
		{
			// The default name is the type name, such as "ScalarSum". The map makes it unique when
			// the module is added.
			name = GetType().Name;
		}

		/// <summary>The module's behaviour: reads its inputs and sets its outputs.</summary>
		public abstract void Execute();

		#region Names and placement

		/// <summary>Instance name, unique in the map.</summary>
		public string Name
		{
			get { return name; }
			internal set { name = value; }
		}

		/// <summary>Position of the module box in map coordinates.</summary>
		public Point Position
		{
			get { return position; }
			set { position = value; }
		}

		/// <summary>Level of the module in the map's execution order (see <see cref="Runtime.MarkModulesLvl"/>).</summary>
		public int MapLvl
		{
			get { return mapLvl; }
		}

		/// <summary>True for a <see cref="ModuleGroup"/>.</summary>
		public bool isGroup
		{
			get { return this is ModuleGroup; }
		}

		/// <summary>True when the module belongs to a group.</summary>
		public bool IsInGroup
		{
			get { return group != null; }
		}

		#endregion

		#region Ports

		public ReadOnlyCollection<InPort> InPorts
		{
			get { return inPorts.AsReadOnly(); }
		}

		public ReadOnlyCollection<OutPort> OutPorts
		{
			get { return outPorts.AsReadOnly(); }
		}

		protected void AddInPort(string name, Type type)
		{
			AddInPort(name, type, true, true);
		}

		/// <param name="required">False for an optional port that may stay unconnected.</param>
		protected void AddInPort(string name, Type type, bool required)
		{
			AddInPort(name, type, required, true);
		}

		/// <param name="autoUpdate">False when the module pulls the port itself with <see cref="UpdateInput(string)"/>.</param>
		protected void AddInPort(string name, Type type, bool required, bool autoUpdate)
		{
			// Input and output names are checked separately, so an input and an output may share a
			// name.
			if (GetInPort(name) != null)
				throw new FennoniaException(this, "Input port " + name + " already exists.");
			inPorts.Add(new InPort(this, name, type, required, autoUpdate));
		}

		protected void AddOutPort(string name, Type type)
		{
			AddOutPort(name, type, false);
		}

		/// <param name="evokeUpdate">True for an active output that drives updates of its own.</param>
		protected void AddOutPort(string name, Type type, bool evokeUpdate)
		{
			if (GetOutPort(name) != null)
				throw new FennoniaException(this, "Output port " + name + " already exists.");
			outPorts.Add(new OutPort(this, name, type, evokeUpdate));
		}

		/// <summary>Removes an input port together with its connection.</summary>
		protected void RemoveInPort(string name)
		{
			InPort port = GetInPort(name);
			if (port == null)
				return;
			// The link is dropped directly; no PortDisconnecting or PortDisconnected event is
			// raised.
			if (port.Link != null)
				port.Link.LinkList.Remove(port);
			inPorts.Remove(port);
		}

		/// <summary>Removes an output port together with its connections.</summary>
		protected void RemoveOutPort(string name)
		{
			OutPort port = GetOutPort(name);
			if (port == null)
				return;
			foreach (InPort inPort in port.LinkList)
			{
				// Former inputs are unlinked and refreshed so they drop the data of the removed
				// output.
				inPort.Link = null;
				inPort.Refresh();
			}
			outPorts.Remove(port);
		}

		protected bool ContainsOutPort(string name)
		{
			return GetOutPort(name) != null;
		}

		/// <summary>Returns the input port of the name, or null.</summary>
		public InPort GetInPort(string name)
		{
			return inPorts.Find(p => p.Name == name);
		}

		/// <summary>Returns the output port of the name, or null.</summary>
		public OutPort GetOutPort(string name)
		{
			return outPorts.Find(p => p.Name == name);
		}

		/// <summary>Identifier of a port of this module, e.g. "ScalarSum1.in.A".</summary>
		public string GetInternalPortID(Port port)
		{
			return name + (port is InPort ? ".in." : ".out.") + port.Name;
		}

		#endregion

		#region Data flow

		/// <summary>
		/// Returns the data at an input port: null when the port is not connected; the default
		/// value of a value type while the source has not produced data (the first run of a loop).
		/// </summary>
		public IDataObject GetInput(string portName)
		{
			InPort port = GetInPort(portName);
			if (port == null)
				throw new FennoniaException(this, "Unknown input port " + portName + ".");
			if (port.Link == null)
				return null;
			// Until the source has produced data, a value-typed port yields a fresh default
			// instance rather than null, so a module in a loop can read its input on the first
			// run. Reference types still give null there.
			if (port.data == null && port.PortType.IsValueType)
				return (IDataObject)Activator.CreateInstance(port.PortType);
			return port.data;
		}

		protected void SetOutput(string name, IDataObject data)
		{
			SetOutput(name, data, false);
		}

		/// <summary>
		/// Sets the data of an output port and hands it on to the connected inputs.
		/// </summary>
		/// <param name="dataSame">True when the data is the same as the last time, so the modules downstream may skip their work.</param>
		protected void SetOutput(string name, IDataObject data, bool dataSame)
		{
			OutPort port = GetOutPort(name);
			if (port == null)
				throw new FennoniaException(this, "Unknown output port " + name + ".");
			port.data = data;
			// An unchanged output keeps its version, so downstream inputs see no change. The first
			// call still gets a version because zero means the port has never produced data.
			if (!dataSame || port.version == 0)
				port.version = Runtime.NextVersion();
			// Iterates over a copy because DataReady handlers may connect or disconnect ports and
			// change LinkList meanwhile.
			foreach (InPort inPort in port.LinkList.ToArray())
			{
				// Inputs added with autoUpdate false are skipped here; their module pulls them
				// itself through UpdateInput.
				if (!inPort.autoUpdate)
					continue;
				long old = inPort.version;
				inPort.Refresh();
				// DataReady fires only when Refresh changed the input's version, so re-sending the
				// same data with dataSame wakes nothing downstream.
				if (old != inPort.version)
					inPort.Owner.OnDataReady(inPort);
			}
		}

		internal void OnDataReady(InPort inPort)
		{
			if (DataReady != null)
				DataReady(this, inPort);
		}

		/// <summary>True when the data at the input has not changed since the last execution of the module.</summary>
		protected bool IsDataSame(string inPort)
		{
			InPort port = GetInPort(inPort);
			// The name must be that of an existing input port; there is no null check.
			return port.version == port.seenVersion;
		}

		/// <summary>True when no input has changed since the last execution of the module.</summary>
		protected bool IsAllDataSame()
		{
			return inPorts.TrueForAll(p => p.version == p.seenVersion);
		}

		/// <summary>True when no setting of the module has changed since its last execution.</summary>
		protected bool IsAllUserSettingsSame()
		{
			// settingsSeen is null until the first ExecuteModule, so this is always false before
			// the module has run once.
			return settingsSeen != null && settingsSeen == SettingsText();
		}

		/// <summary>Executes the modules that feed the input now and takes their new data.</summary>
		protected void UpdateInput(string inPort)
		{
			UpdateInput(GetInPort(inPort));
		}

		/// <summary>Executes the modules that feed the input now and takes their new data.</summary>
		protected void UpdateInput(InPort port)
		{
			if (port.Link == null)
				return;
			(runtime ?? new Runtime()).ExecuteUpstream(this, port);
			long old = port.version;
			port.Refresh();
			if (old != port.version)
				OnDataReady(port);
		}

		/// <summary>
		/// Runs <see cref="Execute"/> and remembers the inputs and settings it has seen: the data its inputs held
		/// when it started (a module that feeds its own input sees that data next time), and what it pulled.
		/// </summary>
		internal void ExecuteModule()
		{
			// Versions are recorded before Execute runs. Data that reaches an auto-updated input
			// during Execute, such as the module's own output fed back, therefore counts as new on
			// the next execution.
			List<InPort> ports = new List<InPort>(inPorts);
			long[] versions = ports.ConvertAll(p => p.version).ToArray();
			// Settings are captured before Execute as well, so a setting that Execute itself
			// changes reads as changed next time.
			string settings = SettingsText();
			Execute();
			for (int i = 0; i < ports.Count; i++)
				ports[i].seenVersion = ports[i].autoUpdate ? versions[i] : ports[i].version;
			settingsSeen = settings;
		}

		#endregion

		#region Events raised by the map and the runtime

		internal void OnSimulationStarted()
		{
			if (SimulationStarted != null)
				SimulationStarted(this);
		}

		internal void OnSimulationEnding()
		{
			if (SimulationEnding != null)
				SimulationEnding(this);
		}

		/// <summary>True when the module decides itself which outputs its inputs take.</summary>
		internal bool HasPortConnecting
		{
			get { return PortConnecting != null; }
		}

		internal bool OnPortConnecting(OutPort from, InPort to)
		{
			bool allowed = true;
			if (PortConnecting != null)
				PortConnecting(this, from, to, out allowed);
			return allowed;
		}

		internal void OnPortConnected(OutPort from, InPort to)
		{
			if (PortConnected != null)
				PortConnected(this, from, to);
		}

		internal bool OnPortDisconnecting(OutPort from, InPort to)
		{
			bool allowed = true;
			if (PortDisconnecting != null)
				PortDisconnecting(this, from, to, out allowed);
			return allowed;
		}

		internal void OnPortDisconnected(OutPort from, InPort to)
		{
			if (PortDisconnected != null)
				PortDisconnected(this, from, to);
		}

		internal void OnModuleExecutionAborted(bool immediately)
		{
			if (ModuleExecutionAborted != null)
				ModuleExecutionAborted(this, immediately);
			// Only an immediate abort stops the registered threads; a non-immediate one just
			// raises the event.
			if (!immediately)
				return;
			lock (runningThreads)
			{
				foreach (Thread thread in runningThreads)
					if (thread.IsAlive)
						thread.Abort();
				// The list is emptied even for threads that had already ended, so none is aborted
				// twice.
				runningThreads.Clear();
			}
		}

		#endregion

		#region Progress and messages

		/// <summary>Reports the progress of the current execution, 0 to 1.</summary>
		protected void ProgressInfo(double fraction)
		{
			if (ProgressInfoChanged != null)
				ProgressInfoChanged(this, new ProgressInfoChangedEventArgs(fraction));
		}

		/// <summary>Reports the progress <paramref name="fraction"/> of step <paramref name="step"/> of <paramref name="stepCount"/>.</summary>
		protected void ProgressInfo(double fraction, int step, int stepCount, string text)
		{
			// Step is zero-based. For example, fraction 0.5 of step 2 of 4 reports (2 + 0.5) / 4 =
			// 0.625. A stepCount of zero divides by zero.
			ProgressInfo((step + fraction) / stepCount);
		}

		/// <summary>Writes a value into the current experiment of the experiment log.</summary>
		protected void WriteLog(string identifier, object value)
		{
			Globals.experimentLog.Write(name, identifier, value);
		}

		protected void WriteDebug(string msg)
		{
			Write(Globals.WriteTarget.Debug, null, msg);
		}

		protected void WriteDebug(string title, string msg)
		{
			Write(Globals.WriteTarget.Debug, title, msg);
		}

		protected void WriteConsole(string msg)
		{
			Write(Globals.WriteTarget.Console, null, msg);
		}

		protected void WriteConsole(string title, string msg)
		{
			Write(Globals.WriteTarget.Console, title, msg);
		}

		/// <summary>Writes a message to the console window, the debug window or the experiment log.</summary>
		protected void Write(Globals.WriteTarget target, string title, string msg)
		{
			// A null title adds no prefix: "ScalarSum1: msg" rather than "ScalarSum1: : msg".
			string text = (title == null ? "" : title + ": ") + msg;
			switch (target)
			{
				case Globals.WriteTarget.Console:
					Console.WriteLine(name + ": " + text);
					break;
				case Globals.WriteTarget.Debug:
					System.Diagnostics.Trace.WriteLine(name + ": " + text);
					break;
				case Globals.WriteTarget.Logging:
					// The log gets the bare message, keyed by the title or by "Message" when there
					// is none.
					WriteLog(title ?? "Message", msg);
					break;
			}
		}

		[Obsolete("Threads of a module are aborted by the runtime when a run is cancelled.")]
		protected void AddRunningThread(Thread thread)
		{
			lock (runningThreads)
				runningThreads.Add(thread);
		}

		[Obsolete("Threads of a module are aborted by the runtime when a run is cancelled.")]
		protected void RemoveRunningThread(Thread thread)
		{
			lock (runningThreads)
				runningThreads.Remove(thread);
		}

		#endregion

		#region Configuration and setup

		/// <summary>
		/// Stores the module state into the xml tree: one element per public property
		/// of the module, <c>&lt;Name type="System.Int32"&gt;value&lt;/Name&gt;</c> inside <c>&lt;Properties&gt;</c>.
		/// </summary>
		public virtual void WriteConfig(XmlElement config)
		{
			XmlElement properties = config.OwnerDocument.CreateElement("Properties");
			foreach (PropertyInfo property in SettingProperties())
			{
				string value = PropertyText(property);
				// Properties without a text form are left out: a throwing getter, a null value, or
				// a type with no string converter. On load they keep whatever the constructor set.
				if (value == null)
					continue;
				XmlElement element = config.OwnerDocument.CreateElement(property.Name);
				element.SetAttribute("type", property.PropertyType.FullName);
				element.InnerText = value;
				properties.AppendChild(element);
			}
			config.AppendChild(properties);
		}

		/// <summary>
		/// Initialization from a xml tree written by <see cref="WriteConfig"/>.
		/// </summary>
		public virtual void ReadConfig(XmlElement config)
		{
			foreach (XmlNode node in config.ChildNodes)
			{
				if (node.Name != "Properties")
					continue;
				foreach (XmlNode element in node.ChildNodes)
					if (element is XmlElement)
						SetSetting(element.Name, element.InnerText);
			}
		}

		/// <summary>Sets a public property or field of the module from its text form.</summary>
		internal void SetSetting(string settingName, string text)
		{
			foreach (PropertyInfo property in SettingProperties())
				if (property.Name == settingName)
				{
					property.SetValue(this, FromText(property.PropertyType, text), null);
					return;
				}
			// Properties take precedence. The field lookup covers the runtime type only, so
			// private fields declared in a base class are not found. An unknown name throws.
			FieldInfo field = GetType().GetField(settingName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (field == null)
				throw new FennoniaException(this, "Module " + name + " has no setting " + settingName + ".");
			field.SetValue(this, FromText(field.FieldType, text));
		}

		/// <summary>Returns a copy of the module: a new instance of its type with the same fields.</summary>
		public virtual Module DeepCopy()
		{
			// MemberwiseClone shares every reference field. The lists below are replaced so the
			// copy does not edit the original's ports, threads or hidden properties; other
			// reference fields of subclasses stay shared.
			Module copy = (Module)MemberwiseClone();
			copy.inPorts = new List<InPort>();
			copy.outPorts = new List<OutPort>();
			// The ports are rebuilt without links or data, so the copy starts unconnected.
			foreach (InPort p in inPorts)
				copy.inPorts.Add(new InPort(copy, p.Name, p.PortType, p.required, p.autoUpdate));
			foreach (OutPort p in outPorts)
				copy.outPorts.Add(new OutPort(copy, p.Name, p.PortType, p.EvokeUpdate));
			copy.hiddenProperties = new List<string>(hiddenProperties);
			copy.runningThreads = new List<Thread>();
			copy.group = null;
			copy.runtime = null;
			// This covers only the event fields that Module itself declares. Handlers bound to the
			// original are rebound to the copy; handlers on other objects are shared.
			foreach (FieldInfo field in typeof(Module).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
				if (typeof(Delegate).IsAssignableFrom(field.FieldType) && field.GetValue(this) != null)
				{
					Delegate handlers = null;
					foreach (Delegate handler in ((Delegate)field.GetValue(this)).GetInvocationList())
						handlers = Delegate.Combine(handlers, handler.Target == this ? Delegate.CreateDelegate(field.FieldType, copy, handler.Method) : handler);
					field.SetValue(copy, handlers);
				}
			return copy;
		}

		/// <summary>
		/// Returns the setup dialog of the module: by default a property grid over its public properties.
		/// </summary>
		public virtual ModuleSetup InvokeSetup()
		{
			ModuleSetup setup = new ModuleSetup();
			PropertyGrid grid = new PropertyGrid();
			grid.Dock = DockStyle.Fill;
			// Properties marked [Browsable(false)] do not show in the grid.
			grid.BrowsableAttributes = new AttributeCollection(new BrowsableAttribute(true));
			grid.SelectedObject = new ModuleSetup.PropertyView(this, hiddenProperties);
			setup.Controls.Add(grid);
			setup.Size = new Size(320, 400);
			return setup;
		}

		/// <summary>Shows a property in the default setup dialog again.</summary>
		protected void ShowPropertySetup(string propertyName)
		{
			hiddenProperties.Remove(propertyName);
		}

		/// <summary>Hides a property from the default setup dialog.</summary>
		protected void HidePropertySetup(string propertyName)
		{
			if (!hiddenProperties.Contains(propertyName))
				hiddenProperties.Add(propertyName);
		}

		/// <summary>Raises <see cref="SetupDialogClosed"/>; called by the program that showed the dialog.</summary>
		public void OnSetupDialogClosed(bool cancelled)
		{
			if (SetupDialogClosed != null)
				SetupDialogClosed(this, cancelled);
		}

		/// <summary>The public read-write properties that subclasses declare: the module's settings.</summary>
		internal List<PropertyInfo> SettingProperties()
		{
			List<PropertyInfo> result = new List<PropertyInfo>();
			// The walk goes from the runtime type up to, but not including, Module, so Name and
			// Position never become settings. When a property is redeclared with new, the most
			// derived one wins through the Exists check.
			for (Type t = GetType(); t != typeof(Module) && t != null; t = t.BaseType)
				foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
					if (p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0
						&& p.GetSetMethod() != null && !result.Exists(q => q.Name == p.Name))
						result.Add(p);
			return result;
		}

		private string PropertyText(PropertyInfo property)
		{
			object value;
			try
			{
				value = property.GetValue(this, null);
			}
			catch (TargetInvocationException)
			{
				return null;
			}
			if (value == null)
				return null;
			if (value is string)
				return (string)value;
			if (value is Array)
			{
				StringBuilder sb = new StringBuilder();
				foreach (object o in (Array)value)
					sb.Append(Convert.ToString(o, CultureInfo.InvariantCulture)).Append(';');
				return sb.ToString();
			}
			TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
			// Types that cannot go both to and from string are skipped, so whatever is written can
			// be read back.
			if (!converter.CanConvertFrom(typeof(string)) || !converter.CanConvertTo(typeof(string)))
				return null;
			return converter.ConvertToInvariantString(value);
		}

		private static object FromText(Type type, string text)
		{
			if (type == typeof(string))
				return text;
			if (type.IsArray)
			{
				string[] parts = text.Split(';');
				// The trailing ';' leaves an empty last part that is dropped: "1;2;" gives 2
				// elements, "" gives 0, and "1;2" gives 2.
				Array array = Array.CreateInstance(type.GetElementType(), text.Length == 0 || text.EndsWith(";") ? parts.Length - 1 : parts.Length);
				for (int i = 0; i < array.Length; i++)
					array.SetValue(FromText(type.GetElementType(), parts[i]), i);
				return array;
			}
			// Culture-invariant, matching PropertyText, so a map reads the same whatever the
			// user's locale.
			return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
		}

		/// <summary>The text of all settings, compared by <see cref="IsAllUserSettingsSame"/>.</summary>
		private string SettingsText()
		{
			StringBuilder sb = new StringBuilder();
			foreach (PropertyInfo property in SettingProperties())
				sb.Append(property.Name).Append('=').Append(PropertyText(property)).Append('\n');
			return sb.ToString();
		}

		#endregion
	}
}
