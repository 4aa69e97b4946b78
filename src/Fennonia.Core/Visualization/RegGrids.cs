/*
 * Holds two regular-grid data objects that keep named attribute arrays in dictionaries and write
 * them as child XML elements. RegGrid2D also stores a width and a height, and it counts as
 * consistent only when each cell attribute has those dimensions. RegGridND stores only point
 * attributes. Both read the same way: find their element, clear the old attributes, read each
 * direct child as one named array until their own end tag, then update the modification time.
 * DeepCopy rebuilds the dictionary with a copy of each array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
	/// <summary>
	/// A regular two-dimensional grid of Width × Height cells (an image) with named cell attributes.
	/// </summary>
	[DataObject("A regular two-dimensional grid (an image) with named cell attributes.")]
	public class RegGrid2D : DataObject
	{
		private int width, height;
		/// <summary>
		/// Keyed by attribute name; adding under a name that already exists replaces the array.
		/// </summary>
		private Dictionary<string, UniformDataArray2D> cellAttrs = new Dictionary<string, UniformDataArray2D>();

		public RegGrid2D()
		{
		}

		public RegGrid2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public int Width
		{
			get { return width; }
		}

		public int Height
		{
			get { return height; }
		}

		/// <summary>Adds (or replaces) a cell attribute, indexed [x, y].</summary>
		public void AddCellAttrs(string name, UniformDataArray2D attrs)
		{
			// The indexer both adds and overwrites, so a duplicate name replaces the old array.
			// The modification time is updated in both cases.
			cellAttrs[name] = attrs;
			UpdateModificationTime();
		}

		/// <summary>The cell attribute of the name, or null.</summary>
		public UniformDataArray2D GetCellAttrs(string name)
		{
			UniformDataArray2D a;
			return cellAttrs.TryGetValue(name, out a) ? a : null;
		}

		/// <summary>Writes &lt;reggrid2d width height&gt; with one &lt;cellattrs name&gt; per attribute.</summary>
		public override void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("reggrid2d");
			// Written with Globals.nfi so that ReadData, which parses with the same format, reads
			// the same numbers back.
			xmlTextWriter.WriteAttributeString("width", width.ToString(Globals.nfi));
			xmlTextWriter.WriteAttributeString("height", height.ToString(Globals.nfi));
			foreach (KeyValuePair<string, UniformDataArray2D> kv in cellAttrs)
			{
				xmlTextWriter.WriteStartElement("cellattrs");
				xmlTextWriter.WriteAttributeString("name", kv.Key);
				kv.Value.WriteData(xmlTextWriter);
				xmlTextWriter.WriteEndElement();
			}
			xmlTextWriter.WriteEndElement();
		}

		public override void ReadData(XmlTextReader xmlTextReader)
		{
			// When no reggrid2d element is found, the method returns and the grid keeps its
			// current state.
			if (!XmlData.MoveTo(xmlTextReader, "reggrid2d"))
				return;
			// A missing attribute passes null to int.Parse, which throws ArgumentNullException.
			width = int.Parse(xmlTextReader.GetAttribute("width"), Globals.nfi);
			height = int.Parse(xmlTextReader.GetAttribute("height"), Globals.nfi);
			cellAttrs.Clear();
			// Remembers the element's depth so the loop stops at this element's own end tag, not
			// at the end tag of a nested element.
			int depth = xmlTextReader.Depth;
			// A self-closing element has no end tag, so the loop must not run; otherwise Read
			// would walk on into sibling content.
			bool empty = xmlTextReader.IsEmptyElement;
			// Only direct children, at depth + 1, are read as attributes. Their element name is
			// not checked, and each one is handed to a new array's ReadData.
			while (!empty && xmlTextReader.Read() && !(xmlTextReader.NodeType == XmlNodeType.EndElement && xmlTextReader.Depth == depth))
				if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.Depth == depth + 1)
				{
					string name = xmlTextReader.GetAttribute("name");
					UniformDataArray2D a = new UniformDataArray2D();
					a.ReadData(xmlTextReader);
					// If the input repeats an attribute name, the last array read under that name
					// wins.
					cellAttrs[name] = a;
				}
			UpdateModificationTime();
		}

		public override IDataObject DeepCopy()
		{
			RegGrid2D copy = (RegGrid2D)base.DeepCopy();
			// A fresh dictionary of copied arrays keeps later changes to the copy's attributes
			// from reaching this grid.
			copy.cellAttrs = new Dictionary<string, UniformDataArray2D>();
			foreach (KeyValuePair<string, UniformDataArray2D> kv in cellAttrs)
				copy.cellAttrs[kv.Key] = (UniformDataArray2D)kv.Value.DeepCopy();
			return copy;
		}

		/// <summary>True when every attribute has Width × Height consistent values.</summary>
		public override bool CheckConsistence()
		{
			// For example, on a 4×3 grid a 4×2 attribute makes the check fail. A grid with no
			// attributes is consistent.
			foreach (UniformDataArray2D a in cellAttrs.Values)
				if (a.Width != width || a.Height != height || !a.CheckConsistence())
					return false;
			return true;
		}

		public override string ToString()
		{
			string text = "RegGrid2D " + width + "x" + height;
			foreach (KeyValuePair<string, UniformDataArray2D> kv in cellAttrs)
				text += "; " + kv.Key + ": " + kv.Value;
			return text;
		}
	}

	/// <summary>
	/// A regular grid of any dimension with named point attributes (e.g. a volume of Scalar).
	/// </summary>
	[DataObject("A regular grid of any dimension with named point attributes.")]
	public class RegGridND : DataObject
	{
		private Dictionary<string, FennoniaArray> pointAttrs = new Dictionary<string, FennoniaArray>();

		/// <summary>Adds (or replaces) a point attribute, one value per grid point.</summary>
		public void AddPointAttrs(string name, FennoniaArray attrs)
		{
			pointAttrs[name] = attrs;
			UpdateModificationTime();
		}

		/// <summary>The names of the point attributes.</summary>
		public ICollection GetPointAttrIds()
		{
			// Returns the dictionary's live key collection. It shows later additions, and it
			// throws if enumerated while the dictionary is changed.
			return pointAttrs.Keys;
		}

		/// <summary>The point attribute of the name, or null.</summary>
		public FennoniaArray GetPointAttrs(string name)
		{
			FennoniaArray a;
			return pointAttrs.TryGetValue(name, out a) ? a : null;
		}

		/// <summary>Writes &lt;reggridnd&gt; with one &lt;pointattrs name&gt; per attribute.</summary>
		public override void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("reggridnd");
			foreach (KeyValuePair<string, FennoniaArray> kv in pointAttrs)
			{
				xmlTextWriter.WriteStartElement("pointattrs");
				xmlTextWriter.WriteAttributeString("name", kv.Key);
				kv.Value.WriteData(xmlTextWriter);
				xmlTextWriter.WriteEndElement();
			}
			xmlTextWriter.WriteEndElement();
		}

		public override void ReadData(XmlTextReader xmlTextReader)
		{
			if (!XmlData.MoveTo(xmlTextReader, "reggridnd"))
				return;
			// Follows the same read pattern as RegGrid2D: clear, then read each direct child until
			// this element's end tag.
			pointAttrs.Clear();
			int depth = xmlTextReader.Depth;
			bool empty = xmlTextReader.IsEmptyElement;
			while (!empty && xmlTextReader.Read() && !(xmlTextReader.NodeType == XmlNodeType.EndElement && xmlTextReader.Depth == depth))
				if (xmlTextReader.NodeType == XmlNodeType.Element && xmlTextReader.Depth == depth + 1)
				{
					string name = xmlTextReader.GetAttribute("name");
					FennoniaArray a = new FennoniaArray();
					a.ReadData(xmlTextReader);
					pointAttrs[name] = a;
				}
			UpdateModificationTime();
		}

		public override IDataObject DeepCopy()
		{
			RegGridND copy = (RegGridND)base.DeepCopy();
			copy.pointAttrs = new Dictionary<string, FennoniaArray>();
			foreach (KeyValuePair<string, FennoniaArray> kv in pointAttrs)
				copy.pointAttrs[kv.Key] = (FennoniaArray)kv.Value.DeepCopy();
			return copy;
		}

		public override string ToString()
		{
			return "RegGridND (" + string.Join(", ", new List<string>(pointAttrs.Keys).ToArray()) + ")";
		}
	}
}
