using System;
using System.Xml;
using Jaldefen.Fennonia.Core;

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
			xmlTextWriter.WriteString(X.ToString("R", Globals.nfi) + " " + Y.ToString("R", Globals.nfi));
		}

		public void ReadData(XmlTextReader xmlTextReader)
		{
			string[] parts = xmlTextReader.ReadString().Trim().Split(' ');
			X = double.Parse(parts[0], Globals.nfi);
			Y = double.Parse(parts[1], Globals.nfi);
		}

		public IDataObject DeepCopy()
		{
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
			xmlTextWriter.WriteString(x.ToString("R", Globals.nfi) + " " + y.ToString("R", Globals.nfi) + " " + z.ToString("R", Globals.nfi));
		}

		public override void ReadData(XmlTextReader xmlTextReader)
		{
			string[] parts = xmlTextReader.ReadString().Trim().Split(' ');
			x = double.Parse(parts[0], Globals.nfi);
			y = double.Parse(parts[1], Globals.nfi);
			z = double.Parse(parts[2], Globals.nfi);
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
			return (object)v != null && v.x == x && v.y == y && v.z == z;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ y.GetHashCode() ^ z.GetHashCode();
		}

		public static bool operator ==(Vector3D a, Vector3D b)
		{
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
			this.values = values;
		}

		public double this[int i]
		{
			get { return values[i]; }
			set
			{
				values[i] = value;
				UpdateModificationTime();
			}
		}

		public override void WriteData(XmlTextWriter xmlTextWriter)
		{
			string[] parts = new string[values.Length];
			for (int i = 0; i < values.Length; i++)
				parts[i] = values[i].ToString("R", Globals.nfi);
			xmlTextWriter.WriteString(string.Join(" ", parts));
		}

		public override void ReadData(XmlTextReader xmlTextReader)
		{
			string[] parts = xmlTextReader.ReadString().Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			values = new double[parts.Length];
			for (int i = 0; i < parts.Length; i++)
				values[i] = double.Parse(parts[i], Globals.nfi);
			UpdateModificationTime();
		}

		public override IDataObject DeepCopy()
		{
			return new VectorND((double[])values.Clone());
		}

		public override string ToString()
		{
			string[] parts = new string[values.Length];
			for (int i = 0; i < values.Length; i++)
				parts[i] = values[i].ToString(Globals.nfi);
			return "(" + string.Join(", ", parts) + ")";
		}
	}
}
