/*
 * Holds vectors of two, three and any number of coordinates as data objects. All three write their
 * coordinates as one space-separated list of round-trip numbers through XmlData.Join and read them
 * back through XmlData.Doubles. Vector2D is a mutable struct; Vector3D and VectorND are DataObject
 * classes that call UpdateModificationTime when their coordinates change.
 */
using System;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Numerics
{
	/// <summary>
	/// A vector in the plane.
	/// </summary>
	[DataObject("A vector in the plane.")]
	public struct Vector2D : IDataObject
	{
		public double X;
		public double Y;

		public void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteString(XmlData.Join(X, Y));
		}

		public void ReadData(XmlTextReader xmlTextReader)
		{
			// Only the first two numbers are used; an element with fewer than two makes the
			// indexing throw.
			double[] v = XmlData.Doubles(xmlTextReader);
			X = v[0];
			Y = v[1];
		}

		public IDataObject DeepCopy()
		{
			// Returning the struct boxes a copy, so the result shares no storage with this value.
			return this;
		}

		public bool CheckConsistence()
		{
			return !double.IsNaN(X) && !double.IsNaN(Y);
		}

		public string[] LibNames
		{
			get { return new string[] { Globals.GetLibraryName(typeof(Vector2D)) }; }
		}

		public override string ToString()
		{
			return "(" + X.ToString(Globals.nfi) + ", " + Y.ToString(Globals.nfi) + ")";
		}
	}

	/// <summary>
	/// A vector in space; two vectors are equal when their coordinates are.
	/// </summary>
	[DataObject("A vector in space.")]
	public class Vector3D : DataObject
	{
		private double x, y, z;

		public Vector3D()
		{
		}

		public Vector3D(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public double X
		{
			get { return x; }
		}

		public double Y
		{
			get { return y; }
		}

		public double Z
		{
			get { return z; }
		}

		public override void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteString(XmlData.Join(x, y, z));
		}

		public override void ReadData(XmlTextReader xmlTextReader)
		{
			double[] v = XmlData.Doubles(xmlTextReader);
			x = v[0];
			y = v[1];
			z = v[2];
			UpdateModificationTime();
		}

		public override IDataObject DeepCopy()
		{
			return new Vector3D(x, y, z);
		}

		public override bool CheckConsistence()
		{
			return !double.IsNaN(x) && !double.IsNaN(y) && !double.IsNaN(z);
		}

		public override bool Equals(object obj)
		{
			Vector3D v = obj as Vector3D;
			// Casting to object compares with null by reference, without calling the overloaded ==
			// below, which itself calls Equals.
			return (object)v != null && v.x == x && v.y == y && v.z == z;
		}

		public override int GetHashCode()
		{
			// XOR ignores coordinate order, so (1, 2, 3) and (3, 2, 1) get the same hash; equal
			// vectors still always share one.
			return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
		}

		public static bool operator ==(Vector3D a, Vector3D b)
		{
			// Two nulls are equal and a null left side against a vector is not; otherwise Equals
			// handles a null right side.
			return (object)a == null ? (object)b == null : a.Equals(b);
		}

		public static bool operator !=(Vector3D a, Vector3D b)
		{
			return !(a == b);
		}

		public override string ToString()
		{
			return x.ToString(Globals.nfi) + " " + y.ToString(Globals.nfi) + " " + z.ToString(Globals.nfi);
		}
	}

	/// <summary>
	/// A vector of any dimension.
	/// </summary>
	[DataObject("A vector of any dimension.")]
	public class VectorND : DataObject
	{
		private double[] values;

		public VectorND()
			: this(new double[0])
		{
		}

		public VectorND(double[] values)
		{
			// The array is kept, not copied, so changes the caller makes through it show in this
			// vector.
			this.values = values;
		}

		public double this[int i]
		{
			set
			{
				values[i] = value;
				UpdateModificationTime();
			}
		}

		public override void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteString(XmlData.Join(values));
		}

		public override void ReadData(XmlTextReader xmlTextReader)
		{
			// The length follows the data read and replaces the length the vector had before.
			values = XmlData.Doubles(xmlTextReader);
			UpdateModificationTime();
		}

		public override IDataObject DeepCopy()
		{
			return new VectorND((double[])values.Clone());
		}

		public override string ToString()
		{
			return "(" + string.Join(", ", Array.ConvertAll(values, v => v.ToString(Globals.nfi))) + ")";
		}
	}
}
