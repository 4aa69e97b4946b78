using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// A map: the modules, the connections of their ports, the number of runs and the program
	/// lines of a parameter sweep. It is loaded from and saved into an XML file:
	/// <code>
	/// &lt;map nruns="10" windowState="Normal" width="800" height="600"&gt;
	///   &lt;module type="Jaldefen.Fennonia.Numerics.ScalarSum" name="Sum" x="100" y="40" [group="G"]&gt;
	///     &lt;port name="A" position="0"/&gt;  &lt;config&gt;(what WriteConfig writes)&lt;/config&gt;
	///   &lt;/module&gt;
	///   &lt;connection from="Source" out="Number" to="Sum" in="A"&gt;&lt;point x="60" y="50"/&gt;&lt;/connection&gt;
	///   &lt;program&gt;&lt;line&gt;&lt;set module="Source" setting="number" value="2"/&gt;&lt;/line&gt;&lt;/program&gt;
	/// &lt;/map&gt;
	/// </code>
	/// </summary>
	public class ModuleMap
	{
		/// <summary>Asks the program what to do when a module type of a map is in no library.</summary>
		public delegate void ModuleNotFoundEventHandler(ModuleMap map, string moduleType);

		/// <summary>
		/// Raised while loading when a module type is in no library; the handler sets
		/// <see cref="moduleNotFoundResult"/> (and <see cref="foundModule"/>). Without a handler the load fails.
		/// </summary>
		public static event ModuleNotFoundEventHandler ModuleTypeNotFound;

		private List<Module> modules = new List<Module>();
		private List<XmlElement> program = new List<XmlElement>();
		private int nRuns = 1;

		/// <summary>State of the editor window of the map.</summary>
		public FormWindowState mapWindowState = FormWindowState.Normal;
		/// <summary>Size of the editor window of the map.</summary>
		public Size mapSize = new Size(640, 480);
		/// <summary>The answer of the program to a missing module type.</summary>
		public ModuleNotFoundResult moduleNotFoundResult = ModuleNotFoundResult.Cancel;
		/// <summary>The library file that holds the missing module type.</summary>
		public string foundModule = "";

		/// <summary>The modules of the map, those in groups included.</summary>
		public List<Module> Modules
		{
			get { return modules; }
		}

		/// <summary>How many times a run executes the map.</summary>
		public int NRuns
		{
			get { return nRuns; }
			set { nRuns = value; }
		}

		/// <summary>The program lines: each sets module settings before a run.</summary>
		public List<XmlElement> Program
		{
			get { return program; }
		}

		/// <summary>Applies program line <paramref name="index"/>: sets the settings it names.</summary>
		public void gotoLine(int index)
		{
			foreach (XmlNode node in program[index].ChildNodes)
			{
				XmlElement set = node as XmlElement;
				if (set == null)
					continue;
				Module module = GetModule(set.GetAttribute("module"));
				// The message counts lines from 1.
				if (module == null)
					throw new FennoniaException(this, "Program line " + (index + 1) + " names no module of the map: " + set.GetAttribute("module"));
				module.SetSetting(set.GetAttribute("setting"), set.GetAttribute("value"));
			}
		}

		/// <summary>The module of the name, or null.</summary>
		public Module GetModule(string name)
		{
			return modules.Find(m => m.Name == name);
		}

		#region Modules and connections

		/// <summary>Creates a module of the type and adds it under a name unique in the map.</summary>
		public Module AddModule(string name, Type type)
		{
			Module module = (Module)Activator.CreateInstance(type);
			module.Name = UniqueName(name);
			AddModule(module);
			return module;
		}

		/// <summary>Adds a module; a group brings its modules along.</summary>
		public void AddModule(Module module)
		{
			if (modules.Contains(module))
				return;
			// A clashing name is renamed rather than rejected; the same instance added twice is
			// ignored.
			if (GetModule(module.Name) != null)
				module.Name = UniqueName(module.Name);
			modules.Add(module);
			if (module is ModuleGroup)
				foreach (Module m in ((ModuleGroup)module).Modules)
					AddModule(m);
		}

		private string UniqueName(string name)
		{
			if (GetModule(name) == null)
				return name;
			// "Sum" taken gives "Sum1", then "Sum2". The base "Sum1" taken gives "Sum11".
			int i = 1;
			while (GetModule(name + i) != null)
				i++;
			return name + i;
		}

		/// <summary>Removes a module with its connections (a group with its modules).</summary>
		public void RemoveModule(Module module)
		{
			// Connections are removed first, so a refused disconnection throws while the module is
			// still in the map.
			foreach (InPort inPort in module.InPorts)
				if (inPort.Link != null)
					RemoveConnection(inPort.Link, inPort);
			foreach (OutPort outPort in module.OutPorts)
				foreach (InPort inPort in outPort.LinkList.ToArray())
					RemoveConnection(outPort, inPort);
			modules.Remove(module);
			if (module is ModuleGroup)
				foreach (Module m in ((ModuleGroup)module).Modules.ToArray())
					RemoveModule(m);
			if (module.group != null)
				module.group.Modules.Remove(module);
		}

		/// <summary>
		/// True when the output may feed the input: the input is free and takes the output's type,
		/// or its module decides in its PortConnecting handler.
		/// </summary>
		public bool IsConnectable(OutPort from, InPort to)
		{
			if (from == null || to == null || to.Link != null)
				return false;
			// A PortConnecting handler overrides the type check. AddConnection asks the handler,
			// which gives the final answer.
			return to.PortType.IsAssignableFrom(from.PortType) || to.Owner.HasPortConnecting;
		}

		/// <summary>Connects the output to the input; throws a FennoniaException when the input refuses it.</summary>
		public void AddConnection(OutPort from, InPort to)
		{
			if (to.Link != null)
				throw new FennoniaException(to.Owner, "The input " + to.Name + " of " + to.Owner.Name + " is already connected.");
			bool allowed = to.Owner.HasPortConnecting ? to.Owner.OnPortConnecting(from, to) : to.PortType.IsAssignableFrom(from.PortType);
			if (!allowed)
				throw new FennoniaException(to.Owner, "The input " + to.Name + " of " + to.Owner.Name + " does not take " + from.PortTypeName + " from " + from.Owner.Name + "." + from.Name + ".");
			// Both ends are linked before Refresh, so the input takes the output's current data
			// before PortConnected fires.
			to.Link = from;
			from.LinkList.Add(to);
			to.Refresh();
			to.Owner.OnPortConnected(from, to);
		}

		/// <summary>Removes the connection; throws a FennoniaException when the input refuses it.</summary>
		public void RemoveConnection(OutPort from, InPort to)
		{
			if (to.Link != from)
				throw new FennoniaException(this, "The ports " + from.Name + " and " + to.Name + " are not connected.");
			if (!to.Owner.OnPortDisconnecting(from, to))
				throw new FennoniaException(to.Owner, "The input " + to.Name + " of " + to.Owner.Name + " refuses to be disconnected.");
			from.LinkList.Remove(to);
			to.Link = null;
			// The bend points belong to the connection and go with it.
			to.Path.Clear();
			to.Refresh();
			to.Owner.OnPortDisconnected(from, to);
		}

		#endregion

		#region XML

		/// <summary>Loads the map file in place of what the map holds.</summary>
		public void LoadFromXML(string file)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			// The old content is cleared only after the file has parsed as XML. Any error after
			// this point leaves a partly loaded map.
			modules.Clear();
			program.Clear();
			XmlElement root = doc.DocumentElement;
			if (root.HasAttribute("nruns"))
				nRuns = int.Parse(root.GetAttribute("nruns"), Globals.nfi);
			if (root.HasAttribute("windowState"))
				mapWindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), root.GetAttribute("windowState"));
			if (root.HasAttribute("width"))
				mapSize = new Size(int.Parse(root.GetAttribute("width"), Globals.nfi), int.Parse(root.GetAttribute("height"), Globals.nfi));

			Dictionary<string, Module> byName = new Dictionary<string, Module>();
			foreach (XmlElement e in root.SelectNodes("module"))
			{
				Module module = LoadModule(e);
				// Keys are the names written in the file. AddModule may have renamed a module
				// whose name clashed, but connections still resolve by the file's name.
				if (module != null)
					byName[e.GetAttribute("name")] = module;
			}
			// Membership is set in a second pass because a group's element may follow its members
			// in the file.
			foreach (XmlElement e in root.SelectNodes("module[@group]"))
			{
				Module group, module;
				if (byName.TryGetValue(e.GetAttribute("group"), out group) && byName.TryGetValue(e.GetAttribute("name"), out module))
				{
					((ModuleGroup)group).Modules.Add(module);
					module.group = (ModuleGroup)group;
				}
			}
			foreach (XmlElement e in root.SelectNodes("connection"))
			{
				Module from, to;
				// Connections touching a module that was loaded without its type, or not at all,
				// are dropped silently. An unknown port of a known module throws instead.
				if (!byName.TryGetValue(e.GetAttribute("from"), out from) || !byName.TryGetValue(e.GetAttribute("to"), out to))
					continue;
				OutPort outPort = from.GetOutPort(e.GetAttribute("out"));
				InPort inPort = to.GetInPort(e.GetAttribute("in"));
				if (outPort == null || inPort == null)
					throw new FennoniaException(this, "Connection " + e.GetAttribute("from") + "." + e.GetAttribute("out") + " -> " + e.GetAttribute("to") + "." + e.GetAttribute("in") + " names a port that does not exist.");
				// May throw when the input is already connected, or when its type or its
				// PortConnecting handler refuses the link.
				AddConnection(outPort, inPort);
				foreach (XmlElement p in e.SelectNodes("point"))
					inPort.Path.Add(new ControlPoint(new Point(int.Parse(p.GetAttribute("x"), Globals.nfi), int.Parse(p.GetAttribute("y"), Globals.nfi))));
			}
			foreach (XmlElement line in root.SelectNodes("program/line"))
				program.Add(line);
		}

		private Module LoadModule(XmlElement e)
		{
			string typeName = e.GetAttribute("type");
			Type type = Globals.FindType(typeName);
			if (type == null)
			{
				if (ModuleTypeNotFound == null)
					throw new FennoniaException(this, "Module type " + typeName + " (module " + e.GetAttribute("name") + ") was not found in any library.");
				// The defaults are reset before asking, so a handler that sets nothing cancels the
				// load.
				moduleNotFoundResult = ModuleNotFoundResult.Cancel;
				foundModule = "";
				ModuleTypeNotFound(this, typeName);
				if (moduleNotFoundResult == ModuleNotFoundResult.LoadWithout)
					return null;
				if (moduleNotFoundResult == ModuleNotFoundResult.ModuleFound)
					type = Globals.FindType(foundModule, typeName);
				// Reached on Cancel, or on ModuleFound when the chosen library lacks the type.
				if (type == null)
					throw new FennoniaException(this, "Loading of the map stopped: module type " + typeName + " was not found.");
			}
			Module module = (Module)Activator.CreateInstance(type);
			module.Name = e.GetAttribute("name");
			// PadLeft turns a missing coordinate ("") into "0".
			module.Position = new Point(int.Parse(e.GetAttribute("x").PadLeft(1, '0'), Globals.nfi), int.Parse(e.GetAttribute("y").PadLeft(1, '0'), Globals.nfi));
			XmlElement config = (XmlElement)e.SelectSingleNode("config");
			if (config != null)
			{
				// Comments are removed so that ReadConfig overrides walking ChildNodes meet only
				// content.
				foreach (XmlNode comment in config.SelectNodes(".//comment()"))
					comment.ParentNode.RemoveChild(comment);
				// Configuration is read before port positions, so ports that ReadConfig creates
				// can receive their positions too.
				module.ReadConfig(config);
			}
			foreach (XmlElement p in e.SelectNodes("port"))
			{
				// An input port wins over an output port of the same name.
				Port port = (Port)module.GetInPort(p.GetAttribute("name")) ?? module.GetOutPort(p.GetAttribute("name"));
				if (port != null)
					port.Position = int.Parse(p.GetAttribute("position"), Globals.nfi);
			}
			AddModule(module);
			return module;
		}

		/// <summary>Saves the map into a file that <see cref="LoadFromXML"/> reads.</summary>
		public void SaveIntoXML(string file)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("map");
			doc.AppendChild(root);
			root.SetAttribute("nruns", nRuns.ToString(Globals.nfi));
			root.SetAttribute("windowState", mapWindowState.ToString());
			root.SetAttribute("width", mapSize.Width.ToString(Globals.nfi));
			root.SetAttribute("height", mapSize.Height.ToString(Globals.nfi));
			foreach (Module module in modules)
			{
				XmlElement e = doc.CreateElement("module");
				e.SetAttribute("type", module.GetType().FullName);
				e.SetAttribute("name", module.Name);
				e.SetAttribute("x", module.Position.X.ToString(Globals.nfi));
				e.SetAttribute("y", module.Position.Y.ToString(Globals.nfi));
				if (module.group != null)
					e.SetAttribute("group", module.group.Name);
				List<Port> ports = new List<Port>(module.InPorts);
				ports.AddRange(module.OutPorts);
				foreach (Port port in ports)
					if (port.Position != -1)
					{
						XmlElement p = doc.CreateElement("port");
						p.SetAttribute("name", port.Name);
						p.SetAttribute("position", port.Position.ToString(Globals.nfi));
						e.AppendChild(p);
					}
				XmlElement config = doc.CreateElement("config");
				module.WriteConfig(config);
				e.AppendChild(config);
				root.AppendChild(e);
			}
			// Connections follow all modules so the loader can resolve them by name. They are
			// written from the input side, which holds at most one link.
			foreach (Module module in modules)
				foreach (InPort inPort in module.InPorts)
				{
					if (inPort.Link == null)
						continue;
					XmlElement c = doc.CreateElement("connection");
					c.SetAttribute("from", inPort.Link.Owner.Name);
					c.SetAttribute("out", inPort.Link.Name);
					c.SetAttribute("to", module.Name);
					c.SetAttribute("in", inPort.Name);
					foreach (ControlPoint cp in inPort.Path)
					{
						XmlElement p = doc.CreateElement("point");
						p.SetAttribute("x", cp.X.ToString(Globals.nfi));
						p.SetAttribute("y", cp.Y.ToString(Globals.nfi));
						c.AppendChild(p);
					}
					root.AppendChild(c);
				}
			if (program.Count > 0)
			{
				XmlElement p = doc.CreateElement("program");
				foreach (XmlElement line in program)
					p.AppendChild(doc.ImportNode(line, true));
				root.AppendChild(p);
			}
			doc.Save(file);
		}

		#endregion

		/// <summary>
		/// Lets the user pick a library file; when it holds <paramref name="moduleType"/>, its path is handed
		/// to the asking dialog (its <c>foundModule</c> field).
		/// </summary>
		public void StartFindModule(Form owner, string moduleType)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "Module libraries (*.dll)|*.dll";
			dialog.Title = "Find the library of " + moduleType;
			if (dialog.ShowDialog(owner) != DialogResult.OK)
				return;
			if (Globals.FindType(dialog.FileName, moduleType) == null)
			{
				MessageBox.Show(owner, "The library " + dialog.FileName + " does not hold " + moduleType + ".", "Module not found");
				return;
			}
			// The path is handed over only when the owner has a field named foundModule.
			FieldInfo field = owner.GetType().GetField("foundModule", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			if (field != null)
				field.SetValue(owner, dialog.FileName);
		}
	}

	/// <summary>
	/// A group of modules loaded from a map file of its own; its modules run as part of the map.
	/// </summary>
	public class ModuleGroup : Module
	{
		private List<Module> modules = new List<Module>();

		/// <summary>The modules of the group.</summary>
		public List<Module> Modules
		{
			get { return modules; }
		}

		/// <summary>Loads the modules and connections of the group file; the group is then added to <paramref name="map"/>.</summary>
		public static ModuleGroup LoadFromXML(string file, ModuleMap map)
		{
			ModuleMap groupMap = new ModuleMap();
			groupMap.LoadFromXML(file);
			ModuleGroup group = new ModuleGroup();
			// The name comes from the file: "Filter.xml" gives "Filter".
			group.Name = Path.GetFileNameWithoutExtension(file);
			foreach (Module module in groupMap.Modules)
			{
				// The modules keep the connections made by the group file's loader.
				group.modules.Add(module);
				module.group = group;
			}
			return group;
		}

		/// <summary>Does nothing: the modules of the group run as modules of the map.</summary>
		public override void Execute()
		{
		}
	}
}
