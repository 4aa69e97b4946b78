using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
	/// <summary>
	/// An unstructured grid: an array of points, named arrays of cells (each of one cell type)
	/// with their named attributes, named point attributes (one value per point) and a transform.
	/// </summary>
	[DataObject("An unstructured grid: points, named cell arrays and attributes.")]
	public class UnstrGrid : DataObject
	{
		/// <summary>
		/// Null until set or read; CheckConsistence fails while it is null.
		/// </summary>
		private UniformDataArray points;
		private Transform3D transform = new Transform3D();
		private Dictionary<string, UniformDataArray> cells = new Dictionary<string, UniformDataArray>();
		/// <summary>
		/// Keyed by cell-array id, then by attribute name. The id is not checked against the cell
		/// arrays.
		/// </summary>
		private Dictionary<string, Dictionary<string, UniformDataArray>> cellAttrs = new Dictionary<string, Dictionary<string, UniformDataArray>>();
		private Dictionary<string, UniformDataArray> pointAttrs = new Dictionary<string, UniformDataArray>();

		/// <summary>The points; any IPoint type.</summary>
		public UniformDataArray Points
		{
			get { return points; }
			set
			{
				points = value;
				UpdateModificationTime();
			}
		}

		/// <summary>The transform of the grid into the scene; the identity by default.</summary>
		public Transform3D Transform
		{
			get { return transform; }
		}

		/// <summary>The bounding box of the points as they are now.</summary>
		public BoundingBox BoundingBox
		{
			// A new box is built on every call by scanning all points. With no points, its corners
			// are null.
			get { return new BoundingBox(points); }
		}

		#region Cells

		/// <summary>Adds (or replaces) the cell array of the id.</summary>
		public void AddCells(string id, UniformDataArray cellArray)
		{
			cells[id] = cellArray;
			UpdateModificationTime();
		}

		/// <summary>The cell array of the id, or null.</summary>
		public UniformDataArray GetCells(string id)
		{
			UniformDataArray a;
			return cells.TryGetValue(id, out a) ? a : null;
		}

		/// <summary>The cell arrays whose elements are of the type, in the order they were added.</summary>
		public UniformDataArray[] GetCells(Type cellType)
		{
			// Element types must match exactly; arrays of a derived type are not returned.
			return new List<UniformDataArray>(cells.Values).FindAll(a => a.ElemType == cellType).ToArray();
		}

		/// <summary>The ids of the cell arrays.</summary>
		public ICollection<string> GetCellIds()
		{
			// The live key collection, which follows later additions.
			return cells.Keys;
		}

		/// <summary>Adds (or replaces) an attribute of the cells of the id, one value per cell.</summary>
		public void AddCellAttrs(string cellsId, string name, UniformDataArray attrs)
		{
			Dictionary<string, UniformDataArray> d;
			if (!cellAttrs.TryGetValue(cellsId, out d))
				cellAttrs[cellsId] = d = new Dictionary<string, UniformDataArray>();
			d[name] = attrs;
			UpdateModificationTime();
		}

		/// <summary>The attribute of the cells of the id, or null.</summary>
		public UniformDataArray GetCellAttrs(string cellsId, string name)
		{
			Dictionary<string, UniformDataArray> d;
			UniformDataArray a;
			return cellAttrs.TryGetValue(cellsId, out d) && d.TryGetValue(name, out a) ? a : null;
		}

		/// <summary>The names of the attributes of the cells of the id.</summary>
		public IEnumerable<string> GetCellAttrsIds(string cellsId)
		{
			Dictionary<string, UniformDataArray> d;
			// Never null; an id without attributes gives an empty sequence.
			return cellAttrs.TryGetValue(cellsId, out d) ? (IEnumerable<string>)d.Keys : new string[0];
		}

		#endregion

		#region Point attributes

		/// <summary>Adds (or replaces) a point attribute, one value per point.</summary>
		public void AddPointAttrs(string name, UniformDataArray attrs)
		{
			pointAttrs[name] = attrs;
			UpdateModificationTime();
		}

		public bool ContainsPointAttrs(string name)
		{
			return pointAttrs.ContainsKey(name);
		}

		/// <summary>The point attribute of the name, or null.</summary>
		public UniformDataArray GetPointAttrs(string name)
		{
			UniformDataArray a;
			return pointAttrs.TryGetValue(name, out a) ? a : null;
		}

		/// <summary>The point attributes whose values are of the type, in the order they were added.</summary>
		public UniformDataArray[] GetPointAttrs(Type elemType)
		{
			return new List<UniformDataArray>(pointAttrs.Values).FindAll(a => a.ElemType == elemType).ToArray();
		}

		/// <summary>The names of the point attributes.</summary>
		public IEnumerable<string> GetPointAttrsIds()
		{
			return pointAttrs.Keys;
		}

		#endregion

		#region Copies

		/// <summary>A grid of the same type that shares the arrays and the transform; adding to it or replacing its points leaves this grid as it is.</summary>
		public UnstrGrid ShallowCopy()
		{
			return Copy(false);
		}

		/// <summary>A grid of the same type with copies of all arrays.</summary>
		public override IDataObject DeepCopy()
		{
			return Copy(true);
		}

		private UnstrGrid Copy(bool deep)
		{
			// The copy gets its own dictionaries in either case. In a shallow copy the arrays
			// themselves are shared, so editing an array's contents shows in both grids.
			UnstrGrid g = (UnstrGrid)base.DeepCopy();
			// Null points stay null in both kinds of copy.
			g.points = deep && points != null ? (UniformDataArray)points.DeepCopy() : points;
			g.transform = deep ? (Transform3D)transform.DeepCopy() : transform;
			g.cells = CopyArrays(cells, deep);
			g.pointAttrs = CopyArrays(pointAttrs, deep);
			g.cellAttrs = new Dictionary<string, Dictionary<string, UniformDataArray>>();
			foreach (KeyValuePair<string, Dictionary<string, UniformDataArray>> kv in cellAttrs)
				g.cellAttrs[kv.Key] = CopyArrays(kv.Value, deep);
			// The copy gets a modification time of its own.
			g.UpdateModificationTime();
			return g;
		}

		private static Dictionary<string, UniformDataArray> CopyArrays(Dictionary<string, UniformDataArray> d, bool deep)
		{
			Dictionary<string, UniformDataArray> copy = new Dictionary<string, UniformDataArray>();
			foreach (KeyValuePair<string, UniformDataArray> kv in d)
				copy[kv.Key] = deep ? (UniformDataArray)kv.Value.DeepCopy() : kv.Value;
			return copy;
		}

		#endregion

		#region Data object

		/// <summary>
		/// Writes &lt;unstrgrid&gt; holding &lt;transform&gt;, &lt;points&gt;, &lt;cells id&gt;,
		/// &lt;cellattrs cells name&gt; and &lt;pointattrs name&gt;, each array as the array writes itself.
		/// </summary>
		public override void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("unstrgrid");
			// The transform is always written, even when it is the identity. The points are
			// written only when present.
			xmlTextWriter.WriteStartElement("transform");
			transform.WriteData(xmlTextWriter);
			xmlTextWriter.WriteEndElement();
			if (points != null)
				WriteArray(xmlTextWriter, "points", null, null, points);
			foreach (KeyValuePair<string, UniformDataArray> kv in cells)
				WriteArray(xmlTextWriter, "cells", "id", kv.Key, kv.Value);
			foreach (KeyValuePair<string, Dictionary<string, UniformDataArray>> c in cellAttrs)
				foreach (KeyValuePair<string, UniformDataArray> kv in c.Value)
				{
					xmlTextWriter.WriteStartElement("cellattrs");
					xmlTextWriter.WriteAttributeString("cells", c.Key);
					xmlTextWriter.WriteAttributeString("name", kv.Key);
					kv.Value.WriteData(xmlTextWriter);
					xmlTextWriter.WriteEndElement();
				}
			foreach (KeyValuePair<string, UniformDataArray> kv in pointAttrs)
				WriteArray(xmlTextWriter, "pointattrs", "name", kv.Key, kv.Value);
			xmlTextWriter.WriteEndElement();
		}

		private static void WriteArray(XmlTextWriter writer, string element, string attr, string value, UniformDataArray array)
		{
			writer.WriteStartElement(element);
			if (attr != null)
				writer.WriteAttributeString(attr, value);
			array.WriteData(writer);
			writer.WriteEndElement();
		}

		/// <summary>Reads what <see cref="WriteData"/> wrote, from the next &lt;unstrgrid&gt; element on.</summary>
		public override void ReadData(XmlTextReader xmlTextReader)
		{
			if (!XmlData.MoveTo(xmlTextReader, "unstrgrid"))
				return;
			// The transform is not reset. Without a <transform> child, it keeps its current
			// values.
			cells.Clear();
			cellAttrs.Clear();
			pointAttrs.Clear();
			points = null;
			int depth = xmlTextReader.Depth;
			bool empty = xmlTextReader.IsEmptyElement;
			while (!empty && xmlTextReader.Read() && !(xmlTextReader.NodeType == XmlNodeType.EndElement && xmlTextReader.Depth == depth))
			{
				if (xmlTextReader.NodeType != XmlNodeType.Element || xmlTextReader.Depth != depth + 1)
					continue;
				// The name and the attributes are read before ReadData moves the reader away from
				// the element.
				string name = xmlTextReader.Name;
				if (name == "transform")
				{
					transform.ReadData(xmlTextReader);
					continue;
				}
				string cellsId = xmlTextReader.GetAttribute("cells");
				// <cells> carries "id" and the other elements carry "name". <points> has neither,
				// so id is null there.
				string id = xmlTextReader.GetAttribute(name == "cells" ? "id" : "name");
				UniformDataArray array = new UniformDataArray();
				array.ReadData(xmlTextReader);
				// An element with another name is still read as an array, then dropped.
				switch (name)
				{
					case "points":
						points = array;
						break;
					case "cells":
						// A missing id makes the dictionary throw ArgumentNullException.
						cells[id] = array;
						break;
					case "cellattrs":
						// AddCellAttrs also creates the inner dictionary. A missing "cells"
						// attribute makes it throw ArgumentNullException.
						AddCellAttrs(cellsId, id, array);
						break;
					case "pointattrs":
						pointAttrs[id] = array;
						break;
				}
			}
			UpdateModificationTime();
		}

		/// <summary>True when there are points, each attribute has one value per point or cell, and all arrays are consistent.</summary>
		public override bool CheckConsistence()
		{
			// A grid without points is never consistent, even if it has no cells.
			if (points == null || !points.CheckConsistence())
				return false;
			foreach (UniformDataArray a in pointAttrs.Values)
				if (a.Count != points.Count || !a.CheckConsistence())
					return false;
			foreach (KeyValuePair<string, UniformDataArray> kv in cells)
			{
				if (!kv.Value.CheckConsistence())
					return false;
				// Attributes are checked only for ids that have a cell array, each against that
				// array's count.
				foreach (UniformDataArray a in GetCellAttrsArrays(kv.Key))
					if (a.Count != kv.Value.Count || !a.CheckConsistence())
						return false;
			}
			return true;
		}

		private IEnumerable<UniformDataArray> GetCellAttrsArrays(string cellsId)
		{
			Dictionary<string, UniformDataArray> d;
			return cellAttrs.TryGetValue(cellsId, out d) ? (IEnumerable<UniformDataArray>)d.Values : new UniformDataArray[0];
		}

		/// <summary>The libraries of the grid and of the types in its arrays.</summary>
		public override string[] LibNames
		{
			get
			{
				// The libraries of every array are added, including the points when present.
				List<UniformDataArray> arrays = new List<UniformDataArray>(cells.Values);
				arrays.AddRange(pointAttrs.Values);
				foreach (Dictionary<string, UniformDataArray> d in cellAttrs.Values)
					arrays.AddRange(d.Values);
				if (points != null)
					arrays.Add(points);
				foreach (UniformDataArray a in arrays)
					foreach (string lib in a.LibNames)
						AddLibName(lib);
				return libNames.ToArray();
			}
		}

		/// <summary>e.g. "TriangleMesh: 4 points (Point3D); cells triangles: 2 Triangle; point attributes: normals".</summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(GetType().Name + ": ");
			sb.Append(points == null ? "no points" : points.Count + " points (" + points.ElemType.Name + ")");
			foreach (KeyValuePair<string, UniformDataArray> kv in cells)
			{
				sb.Append("; cells " + kv.Key + ": " + kv.Value.Count + " " + kv.Value.ElemType.Name);
				foreach (string attr in GetCellAttrsIds(kv.Key))
					sb.Append(" [" + attr + "]");
			}
			if (pointAttrs.Count > 0)
				sb.Append("; point attributes: " + string.Join(", ", new List<string>(pointAttrs.Keys).ToArray()));
			return sb.ToString();
		}

		#endregion
	}

	/// <summary>
	/// An unstructured grid whose cells are triangles.
	/// </summary>
	[DataObject("An unstructured grid of triangles.")]
	public class TriangleMesh : UnstrGrid
	{
	}

	/// <summary>
	/// An unstructured grid, under the name the volume cutter uses.
	/// </summary>
	[DataObject("A mesh: an unstructured grid.")]
	public class Mesh : UnstrGrid
	{
	}

	/// <summary>
	/// The axis-aligned box around the points of a grid.
	/// </summary>
	public class BoundingBox
	{
		private IPoint minPoint, maxPoint, midPoint;
		private double maxDiag;

		/// <summary>The box of the points; without points the corners are null and the diagonal 0.</summary>
		public BoundingBox(UniformDataArray points)
		{
			// An empty or null array leaves the corners null and MaxDiag 0.
			if (points == null || points.Count == 0)
				return;
			// Three separate copies, so the corners and centre alias neither each other nor the
			// first point.
			minPoint = (IPoint)points[0].DeepCopy();
			maxPoint = (IPoint)points[0].DeepCopy();
			midPoint = (IPoint)points[0].DeepCopy();
			// Every element must be an IPoint. The dimension is taken from the first point, and a
			// point with fewer coordinates throws.
			foreach (IPoint p in points)
				for (int j = 0; j < minPoint.Length; j++)
				{
					minPoint[j] = Math.Min(minPoint[j], p[j]);
					maxPoint[j] = Math.Max(maxPoint[j], p[j]);
				}
			double sqr = 0;
			for (int j = 0; j < minPoint.Length; j++)
			{
				// Min (0, 0, 0) and max (3, 4, 0) give the centre (1.5, 2, 0) and the diagonal 5.
				midPoint[j] = (minPoint[j] + maxPoint[j]) / 2;
				sqr += (maxPoint[j] - minPoint[j]) * (maxPoint[j] - minPoint[j]);
			}
			maxDiag = Math.Sqrt(sqr);
		}

		/// <summary>The corner with the smallest coordinates.</summary>
		public IPoint MinPoint
		{
			get { return minPoint; }
		}

		/// <summary>The corner with the largest coordinates.</summary>
		public IPoint MaxPoint
		{
			get { return maxPoint; }
		}

		/// <summary>The centre of the box.</summary>
		public IPoint MidPoint
		{
			get { return midPoint; }
		}

		/// <summary>The length of the diagonal of the box.</summary>
		public double MaxDiag
		{
			get { return maxDiag; }
		}
	}
}
