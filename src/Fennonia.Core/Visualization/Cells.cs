using System;
using System.Collections.Generic;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
	/// <summary>
	/// An edge between two points, given by their indices. Two lines are equal when their indices are.
	/// </summary>
	[DataObject("An edge between two points.")]
	public struct Line : IDataObject
	{
		public int V1;
		public int V2;

		public Line(int v1, int v2)
		{
			V1 = v1;
			V2 = v2;
		}

		/// <param name="oriented">False for an undirected edge: the smaller index comes first, so (a, b) equals (b, a).</param>
		public Line(int v1, int v2, bool oriented)
		{
			// Only an undirected edge whose indices are out of order is swapped. Equal indices and
			// oriented edges are kept as given.
			if (!oriented && v2 < v1)
			{
				V1 = v2;
				V2 = v1;
			}
			else
			{
				V1 = v1;
				V2 = v2;
			}
		}

		public override bool Equals(object obj)
		{
			return obj is Line && ((Line)obj).V1 == V1 && ((Line)obj).V2 == V2;
		}

		public override int GetHashCode()
		{
			// Equal lines hash alike, but the hash is not symmetric: (1, 2) gives 397 ^ 2 = 399
			// and (2, 1) gives 794 ^ 1 = 795. An undirected edge must therefore be built with
			// oriented false before it will match its reverse in a set or dictionary.
			return V1 * 397 ^ V2;
		}

		public void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteString(V1.ToString(Globals.nfi) + " " + V2.ToString(Globals.nfi));
		}

		public void ReadData(XmlTextReader xmlTextReader)
		{
			// Only the first two integers are used. With fewer than two, the indexing throws
			// IndexOutOfRangeException.
			int[] v = XmlData.Ints(xmlTextReader.ReadString());
			V1 = v[0];
			V2 = v[1];
		}

		public IDataObject DeepCopy()
		{
			// Returning the struct boxes a copy of it. Since it holds only two ints, that copy is
			// fully independent.
			return this;
		}

		public bool CheckConsistence()
		{
			return V1 >= 0 && V2 >= 0;
		}

		public string[] LibNames
		{
			get { return new string[] { Globals.GetLibraryName(typeof(Line)) }; }
		}

		public override string ToString()
		{
			return "Line(" + V1 + ", " + V2 + ")";
		}
	}

	/// <summary>
	/// A cell given by a list of point indices; the base of the cell types.
	/// </summary>
	public abstract class IndexCell : IDataObject
	{
		/// <summary>The point indices.</summary>
		protected int[] v;

		protected IndexCell(int[] v)
		{
			// The array is kept, not copied, and Points hands back the same array. Changing the
			// caller's array changes the cell.
			this.v = v;
		}

		/// <summary>Number of points.</summary>
		public int PointCount
		{
			get { return v.Length; }
		}

		public int[] Points
		{
			get { return v; }
		}

		public void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteString(XmlData.Join(v));
		}

		public virtual void ReadData(XmlTextReader xmlTextReader)
		{
			v = XmlData.Ints(xmlTextReader.ReadString());
		}

		public IDataObject DeepCopy()
		{
			// MemberwiseClone would share the index array, so the copy is given its own clone of
			// it.
			IndexCell copy = (IndexCell)MemberwiseClone();
			copy.v = (int[])v.Clone();
			return copy;
		}

		public bool CheckConsistence()
		{
			// Only negative indices are rejected. Indices are not compared with any point count
			// here.
			return !Array.Exists(v, i => i < 0);
		}

		public string[] LibNames
		{
			get { return new string[] { Globals.GetLibraryName(GetType()) }; }
		}

		public override string ToString()
		{
			return GetType().Name + "(" + string.Join(", ", Array.ConvertAll(v, i => i.ToString(Globals.nfi))) + ")";
		}
	}

	/// <summary>
	/// A triangle given by the indices of its three points.
	/// </summary>
	[DataObject("A triangle cell.")]
	public class Triangle : IndexCell
	{
		/// <summary>
		/// A new triangle has all three indices 0.
		/// </summary>
		public Triangle()
			: base(new int[3])
		{
		}

		public Triangle(int v1, int v2, int v3)
			: base(new int[] { v1, v2, v3 })
		{
		}

		public int V1
		{
			get { return v[0]; }
			set { v[0] = value; }
		}

		public int V2
		{
			get { return v[1]; }
			set { v[1] = value; }
		}

		public int V3
		{
			get { return v[2]; }
			set { v[2] = value; }
		}

		/// <summary>The index of the i-th point, 0..2.</summary>
		public int this[int i]
		{
			// Setter only. An index outside 0..2 throws IndexOutOfRangeException.
			set { v[i] = value; }
		}
	}

	/// <summary>
	/// A tetrahedron given by the indices of its four points.
	/// </summary>
	[DataObject("A tetrahedron cell.")]
	public class Tetrahedron : IndexCell
	{
		public Tetrahedron()
			: base(new int[4])
		{
		}

		/// <summary>
		/// The array is used as given and its length is not checked. With fewer than four elements,
		/// the missing V1..V4 getters throw.
		/// </summary>
		public Tetrahedron(int[] v)
			: base(v)
		{
		}

		public Tetrahedron(int v1, int v2, int v3, int v4)
			: base(new int[] { v1, v2, v3, v4 })
		{
		}

		public int V1
		{
			get { return v[0]; }
		}

		public int V2
		{
			get { return v[1]; }
		}

		public int V3
		{
			get { return v[2]; }
		}

		public int V4
		{
			get { return v[3]; }
		}
	}

	/// <summary>
	/// A broken line through a list of points.
	/// </summary>
	[DataObject("A broken line cell.")]
	public class PolyLine : IndexCell
	{
		public PolyLine()
			: base(new int[0])
		{
		}

		public PolyLine(int[] pointIndices)
			: base(pointIndices)
		{
		}

		public int this[int i]
		{
			get { return v[i]; }
		}
	}

	/// <summary>
	/// A strip of triangles: each point after the second makes a triangle with the two before it.
	/// </summary>
	[DataObject("A triangle strip cell.")]
	public class TriangleStrip : IndexCell
	{
		public TriangleStrip()
			: base(new int[0])
		{
		}

		public TriangleStrip(int[] pointIndices)
			: base(pointIndices)
		{
		}
	}

	/// <summary>
	/// A fan of triangles around its first point.
	/// </summary>
	[DataObject("A triangle fan cell.")]
	public class TriangleFan : IndexCell
	{
		public TriangleFan()
			: base(new int[0])
		{
		}

		public TriangleFan(int[] pointIndices)
			: base(pointIndices)
		{
		}
	}

	/// <summary>
	/// A slice: a set of closed broken lines.
	/// </summary>
	[DataObject("A slice cell: a set of broken lines.")]
	public class Slice : IDataObject
	{
		private List<PolyLine> polyLines = new List<PolyLine>();

		public void AddPolyLine(PolyLine polyLine)
		{
			polyLines.Add(polyLine);
		}

		public int PolyLineCount
		{
			get { return polyLines.Count; }
		}

		public PolyLine GetPolyLine(int i)
		{
			return polyLines[i];
		}

		/// <summary>Writes the broken lines separated by ';'.</summary>
		public void WriteData(XmlTextWriter xmlTextWriter)
		{
			string[] parts = new string[polyLines.Count];
			for (int i = 0; i < parts.Length; i++)
				parts[i] = XmlData.Join(polyLines[i].Points);
			// An empty slice writes an empty string, which reads back as zero lines.
			xmlTextWriter.WriteString(string.Join(";", parts));
		}

		public void ReadData(XmlTextReader xmlTextReader)
		{
			// Clearing first makes reading replace the lines rather than append to them.
			polyLines.Clear();
			// Empty parts are skipped, so "1 2;;3 4" reads as two lines.
			foreach (string part in xmlTextReader.ReadString().Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				polyLines.Add(new PolyLine(XmlData.Ints(part)));
		}

		public IDataObject DeepCopy()
		{
			Slice copy = new Slice();
			foreach (PolyLine p in polyLines)
				copy.polyLines.Add((PolyLine)p.DeepCopy());
			return copy;
		}

		public bool CheckConsistence()
		{
			return polyLines.TrueForAll(p => p.CheckConsistence());
		}

		public string[] LibNames
		{
			get { return new string[] { Globals.GetLibraryName(typeof(Slice)) }; }
		}

		public override string ToString()
		{
			return "Slice of " + polyLines.Count + " polylines";
		}
	}
}
