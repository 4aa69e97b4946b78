using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
	/// <summary>
	/// An array of any dimension whose elements are data objects of one type, kept in a typed
	/// backing array (the first index runs fastest).
	/// </summary>
	[DataObject("An array of any dimension of data objects of one type.")]
	public class FennoniaArray : DataObject, IEnumerable
	{
		private Type elemType;
		private int[] lengths;
		private Array array;

		/// <summary>An empty array, filled by <see cref="ReadData"/>.</summary>
		public FennoniaArray()
			: this(typeof(IDataObject), 0)
		{
		}

		public FennoniaArray(Type elemType, params int[] lengths)
		{
			// The element count is the product of the lengths: [3, 4] gives 12, and a zero length
			// gives 0.
			int count = 1;
			foreach (int length in lengths)
				count *= length;
			Init(elemType, lengths, Array.CreateInstance(elemType, count));
		}

		private void Init(Type elemType, int[] lengths, Array array)
		{
			this.elemType = elemType;
			this.lengths = lengths;
			this.array = array;
			AddLibName(elemType);
		}

		/// <summary>Wraps a typed one-dimensional array.</summary>
		protected FennoniaArray(Array typedArray)
		{
			// The given array itself is wrapped, not a copy, and its element type becomes
			// ElemType.
			Init(typedArray.GetType().GetElementType(), new int[] { typedArray.Length }, typedArray);
		}

		/// <summary>Type of the elements.</summary>
		public Type ElemType
		{
			get { return elemType; }
		}

		/// <summary>The length of each dimension (a copy).</summary>
		public int[] Lengths
		{
			// Cloned so callers cannot change the shape.
			get { return (int[])lengths.Clone(); }
		}

		/// <summary>The length of one dimension.</summary>
		protected int GetLength(int dimension)
		{
			return lengths[dimension];
		}

		/// <summary>The typed backing array, e.g. Point3D[], in the order of the elements.</summary>
		public Array Array
		{
			get { return array; }
		}

		/// <summary>Number of elements.</summary>
		public int Count
		{
			get { return array.Length; }
		}

		/// <summary>The element at the given indices, one per dimension.</summary>
		public IDataObject this[params int[] idx]
		{
			get { return (IDataObject)array.GetValue(Offset(idx)); }
			set
			{
				// A value that is not of ElemType makes SetValue throw InvalidCastException.
				array.SetValue(value, Offset(idx));
				UpdateModificationTime();
			}
		}

		private int Offset(int[] idx)
		{
			if (idx.Length != lengths.Length)
				throw new IndexOutOfRangeException("The array has " + lengths.Length + " dimensions, not " + idx.Length + ".");
			int offset = 0;
			// Walks from the last dimension down so the first index runs fastest. For lengths [3,
			// 4], index [2, 1] gives 1 * 3 + 2 = 5.
			for (int d = lengths.Length - 1; d >= 0; d--)
			{
				if (idx[d] < 0 || idx[d] >= lengths[d])
					throw new IndexOutOfRangeException("Index " + idx[d] + " out of 0.." + (lengths[d] - 1) + ".");
				offset = offset * lengths[d] + idx[d];
			}
			return offset;
		}

		public IEnumerator GetEnumerator()
		{
			// Goes in storage order. For a struct element type such as Scalar, every element is
			// present and starts as its default value.
			return array.GetEnumerator();
		}

		/// <summary>
		/// Writes &lt;array elemtype="..." lengths="..."&gt; with one &lt;e type="..."&gt; per element
		/// holding what the element writes (an empty &lt;e/&gt; for a missing element).
		/// </summary>
		public override void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("array");
			xmlTextWriter.WriteAttributeString("elemtype", elemType.FullName);
			xmlTextWriter.WriteAttributeString("lengths", XmlData.Join(lengths));
			// Storage order, so ReadData fills the same offsets.
			foreach (object o in array)
			{
				xmlTextWriter.WriteStartElement("e");
				if (o != null)
				{
					// The element's own type is written because it may be a subtype of ElemType.
					xmlTextWriter.WriteAttributeString("type", o.GetType().FullName);
					((IDataObject)o).WriteData(xmlTextWriter);
				}
				xmlTextWriter.WriteEndElement();
			}
			xmlTextWriter.WriteEndElement();
		}

		/// <summary>Reads what <see cref="WriteData"/> wrote, from the next &lt;array&gt; element on.</summary>
		public override void ReadData(XmlTextReader xmlTextReader)
		{
			// Without an <array> element, the array, its shape and its modification time stay as
			// they were.
			if (!XmlData.MoveTo(xmlTextReader, "array"))
				return;
			// The element type and the shape come from the text and replace the old ones.
			Type t = Globals.FindType(xmlTextReader.GetAttribute("elemtype"));
			int[] lens = XmlData.Ints(xmlTextReader.GetAttribute("lengths"));
			int count = 1;
			foreach (int length in lens)
				count *= length;
			Init(t, lens, Array.CreateInstance(t, count));
			if (!xmlTextReader.IsEmptyElement)
			{
				Dictionary<string, Type> types = new Dictionary<string, Type>();
				int depth = xmlTextReader.Depth;
				int i = 0;
				while (xmlTextReader.Read() && !(xmlTextReader.NodeType == XmlNodeType.EndElement && xmlTextReader.Depth == depth))
				{
					// The depth test counts only direct <e> children, not elements inside an
					// element's own data.
					if (xmlTextReader.NodeType != XmlNodeType.Element || xmlTextReader.Depth != depth + 1)
						continue;
					string typeName = xmlTextReader.GetAttribute("type");
					if (typeName != null)
					{
						Type et;
						// Types are cached by name, so FindType runs once per distinct type.
						if (!types.TryGetValue(typeName, out et))
							types[typeName] = et = Globals.FindType(typeName);
						// Each element type needs a parameterless constructor.
						IDataObject o = (IDataObject)Activator.CreateInstance(et);
						if (!xmlTextReader.IsEmptyElement)
							o.ReadData(xmlTextReader);
						array.SetValue(o, i);
					}
					// Empty <e/> elements are counted too, so a missing element keeps its offset.
					// More <e> elements than the lengths allow make SetValue throw.
					i++;
				}
			}
			UpdateModificationTime();
		}

		/// <summary>A copy of the same type and shape holding copies of the elements.</summary>
		public override IDataObject DeepCopy()
		{
			FennoniaArray copy = (FennoniaArray)base.DeepCopy();
			// A new backing array, so the copy shares no elements with this array.
			copy.array = Array.CreateInstance(elemType, array.Length);
			for (int i = 0; i < array.Length; i++)
			{
				IDataObject o = (IDataObject)array.GetValue(i);
				// Missing elements stay null in the copy.
				if (o != null)
					copy.array.SetValue(o.DeepCopy(), i);
			}
			copy.UpdateModificationTime();
			return copy;
		}

		/// <summary>True when every element present is consistent.</summary>
		public override bool CheckConsistence()
		{
			foreach (object o in array)
				if (o != null && !((IDataObject)o).CheckConsistence())
					return false;
			return true;
		}

		/// <summary>e.g. "UniformDataArray of Scalar [3]: 1; 2; 3", the first index running fastest; at most 16 elements, then "...".</summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder(GetType().Name + " of " + elemType.Name + " [" + XmlData.Join(lengths) + "]");
			// The first 16 elements in storage order. A null element appends nothing.
			for (int i = 0; i < array.Length && i < 16; i++)
				sb.Append(i == 0 ? ": " : "; ").Append(array.GetValue(i));
			if (array.Length > 16)
				sb.Append("; ...");
			return sb.ToString();
		}
	}

	/// <summary>
	/// A one-dimensional array of data objects of one type: the points, cells and attributes of grids,
	/// the frames of animations.
	/// </summary>
	[DataObject("A one-dimensional array of data objects of one type.")]
	public class UniformDataArray : FennoniaArray
	{
		/// <summary>An empty array, filled by <see cref="FennoniaArray.ReadData"/>.</summary>
		public UniformDataArray()
		{
		}

		public UniformDataArray(Type elemType, int count)
			: base(elemType, count)
		{
		}

		private UniformDataArray(Array typedArray)
			: base(typedArray)
		{
		}

		/// <summary>An array over a typed one-dimensional array, e.g. Point3D[]; the array is not copied.</summary>
		public static UniformDataArray FromArray(Array typedArray)
		{
			return new UniformDataArray(typedArray);
		}

		public IDataObject this[int i]
		{
			get { return (IDataObject)Array.GetValue(i); }
			set
			{
				// Indexes the backing array directly, skipping the checks of Offset. In one
				// dimension the offset is the index itself.
				Array.SetValue(value, i);
				UpdateModificationTime();
			}
		}
	}

	/// <summary>
	/// A two-dimensional array of data objects of one type, indexed [x, y].
	/// </summary>
	[DataObject("A two-dimensional array of data objects of one type.")]
	public class UniformDataArray2D : FennoniaArray
	{
		/// <summary>An empty array, filled by <see cref="FennoniaArray.ReadData"/>.</summary>
		public UniformDataArray2D()
			: base(typeof(IDataObject), 0, 0)
		{
		}

		public UniformDataArray2D(Type elemType, int width, int height)
			: base(elemType, width, height)
		{
		}

		public int Width
		{
			get { return GetLength(0); }
		}

		public int Height
		{
			get { return GetLength(1); }
		}

		public IDataObject this[int x, int y]
		{
			// Goes through Offset with [x, y], so the storage offset is y * Width + x.
			get { return base[x, y]; }
			set { base[x, y] = value; }
		}
	}

	/// <summary>Helpers of the XML form of the data types.</summary>
	internal static class XmlData
	{
		/// <summary>Moves to the next start element of the name unless the reader is on it; false at the end.</summary>
		public static bool MoveTo(XmlTextReader reader, string name)
		{
			// Already on the element: nothing is read, so a reader positioned on <array> keeps its
			// place.
			if (reader.NodeType == XmlNodeType.Element && reader.Name == name)
				return true;
			while (reader.Read())
				if (reader.NodeType == XmlNodeType.Element && reader.Name == name)
					return true;
			return false;
		}

		public static string Join(params double[] values)
		{
			// "R" so that Doubles reads back exactly the same values.
			return string.Join(" ", Array.ConvertAll(values, v => v.ToString("R", Globals.nfi)));
		}

		public static string Join(int[] values)
		{
			return string.Join(" ", Array.ConvertAll(values, v => v.ToString(Globals.nfi)));
		}

		public static double[] Doubles(XmlTextReader reader)
		{
			// Any run of spaces, tabs or line breaks separates values. Empty text gives an empty
			// array.
			string[] parts = reader.ReadString().Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			return Array.ConvertAll(parts, s => double.Parse(s, Globals.nfi));
		}

		public static int[] Ints(string text)
		{
			string[] parts = text.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			return Array.ConvertAll(parts, s => int.Parse(s, Globals.nfi));
		}
	}
}
