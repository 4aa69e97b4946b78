using System;
using System.Collections.Generic;
using System.Drawing;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// A typed port of a module; the base of <see cref="InPort"/> and <see cref="OutPort"/>.
	/// </summary>
	public abstract class Port
	{
		private string name;
		private Type portType;
		private Module owner;
		/// <summary>
		/// -1 until set, meaning the editor picks the side.
		/// </summary>
		private int position = -1;

		internal Port(Module owner, string name, Type portType)
		{
			this.owner = owner;
			this.name = name;
			this.portType = portType;
		}

		/// <summary>Name of the port, unique among the module's ports of one direction.</summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>Type of the data that the port carries.</summary>
		public Type PortType
		{
			get { return portType; }
			set { portType = value; }
		}

		/// <summary>Short name of the data type, shown by the editor.</summary>
		public string PortTypeName
		{
			get { return portType == null ? "" : portType.Name; }
		}

		/// <summary>Side of the module box the port is drawn on: -1 = default, 0-3 = left, top, right, bottom.</summary>
		public int Position
		{
			get { return position; }
			set { position = value; }
		}

		/// <summary>The module that owns the port.</summary>
		public Module Owner
		{
			get { return owner; }
		}
	}

	/// <summary>
	/// Input port: linked to at most one output port.
	/// </summary>
	public class InPort : Port
	{
		private OutPort link;
		private List<ControlPoint> path = new List<ControlPoint>();
		internal bool required;
		internal bool autoUpdate;
		internal IDataObject data;
		/// <summary>
		/// 0 while unlinked; otherwise the version of the linked output at the last Refresh.
		/// </summary>
		internal long version;
		/// <summary>
		/// Starts at -1, so it differs from every version an input can take, including the 0 of an
		/// unlinked port.
		/// </summary>
		internal long seenVersion = -1;

		internal InPort(Module owner, string name, Type portType, bool required, bool autoUpdate)
			: base(owner, name, portType)
		{
			this.required = required;
			this.autoUpdate = autoUpdate;
		}

		/// <summary>The output port this input is connected to, or null.</summary>
		public OutPort Link
		{
			get { return link; }
			// Sets only this side. The output's LinkList is not touched here, so both sides must
			// be changed together.
			internal set { link = value; }
		}

		/// <summary>Bend points of the connection that ends in this port, in map coordinates.</summary>
		public List<ControlPoint> Path
		{
			get { return path; }
		}

		/// <summary>Returns the data the port holds now (see <see cref="Module.GetInput"/>).</summary>
		public IDataObject GetInput()
		{
			return Owner.GetInput(Name);
		}

		/// <summary>Takes the current data of the linked output port.</summary>
		internal void Refresh()
		{
			// An unlinked port holds no data and version 0, the same version as a linked output
			// that was never set.
			if (link == null)
			{
				data = null;
				version = 0;
				return;
			}
			// The reference is shared, not copied. Changing the object changes what every input
			// linked to that output sees.
			data = link.data;
			version = link.version;
		}
	}

	/// <summary>
	/// Output port: linked to any number of input ports.
	/// </summary>
	public class OutPort : Port
	{
		private List<InPort> linkList = new List<InPort>();
		private bool evokeUpdate;
		internal IDataObject data;
		internal long version;

		internal OutPort(Module owner, string name, Type portType, bool evokeUpdate)
			: base(owner, name, portType)
		{
			this.evokeUpdate = evokeUpdate;
		}

		/// <summary>The input ports fed by this port.</summary>
		public List<InPort> LinkList
		{
			// This is the list itself. Adding an input here does not set that input's Link.
			get { return linkList; }
		}

		/// <summary>True for an active output that drives updates of its own (a timer, an animation).</summary>
		public bool EvokeUpdate
		{
			get { return evokeUpdate; }
		}

		/// <summary>The data set last by the owner.</summary>
		public IDataObject Data
		{
			get { return data; }
		}
	}

	/// <summary>
	/// A bend point of a connection, in map coordinates.
	/// </summary>
	public class ControlPoint
	{
		private Point point;

		public ControlPoint(Point point)
		{
			this.point = point;
		}

		public int X
		{
			get { return point.X; }
			// Point is a struct, so this changes the field in place. Setting X on the value
			// returned by Point would only change a copy.
			set { point.X = value; }
		}

		public int Y
		{
			get { return point.Y; }
			set { point.Y = value; }
		}

		public Point Point
		{
			get { return point; }
			set { point = value; }
		}
	}
}
