/*
 * Defines point types: an interface that exposes coordinates by index, a point in the plane, a
 * three-number base shared by space points, normals and texture coordinates, and a point of any
 * dimension. Each type writes its coordinates as one string through XmlData, reads them back in
 * the same order, and counts any NaN coordinate as inconsistent. Point3D adds vector maths in
 * which each operator returns a new point and leaves its operands unchanged. The IPoint indexer
 * lets code such as BoundingBox walk coordinates without knowing the concrete type.
 */
using System;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
	/// <summary>
	/// A point of any dimension, its coordinates by index.
	/// </summary>
	public interface IPoint : IDataObject
	{
		/// <summary>
		/// Valid indices run from 0 to Length - 1. Point2D and Point3D throw
		/// IndexOutOfRangeException for any other index; PointND leaves the check to its array.
		/// </summary>
		double this[int i] { get; set; }

		/// <summary>Number of coordinates.</summary>
		int Length { get; }
	}

	/// <summary>
	/// A point in the plane.
	/// </summary>
	[DataObject("A point in the plane.")]
	public class Point2D : IPoint
	{
		private double x, y;

		public Point2D()
		{
		}

		public Point2D(double x, double y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// Index 0 maps to x and 1 to y; any other index, negative ones included, falls through the
		/// switch and throws.
		/// </summary>
		public double this[int i]
		{
			get
			{
				switch (i)
				{
					case 0: return x;
					case 1: return y;
				}
				throw new IndexOutOfRangeException();
			}
			set
			{
				switch (i)
				{
					case 0: x = value; return;
					case 1: y = value; return;
				}
				throw new IndexOutOfRangeException();
			}
		}

		public int Length
		{
			get { return 2; }
		}

		public void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteString(XmlData.Join(x, y));
		}

		public void ReadData(XmlTextReader xmlTextReader)
		{
			// Only the first two values are used. Fewer than two throws IndexOutOfRangeException,
			// and any extra values are ignored.
			double[] v = XmlData.Doubles(xmlTextReader);
			x = v[0];
			y = v[1];
		}

		public IDataObject DeepCopy()
		{
			return new Point2D(x, y);
		}

		public bool CheckConsistence()
		{
			// Only NaN fails this check; infinities pass.
			return !double.IsNaN(x) && !double.IsNaN(y);
		}

		public string[] LibNames
		{
			get { return new string[] { Globals.GetLibraryName(typeof(Point2D)) }; }
		}

		public override string ToString()
		{
			return "(" + x.ToString(Globals.nfi) + ", " + y.ToString(Globals.nfi) + ")";
		}
	}

	/// <summary>
	/// Three numbers, written as "x y z": the base of <see cref="Point3D"/>, <see cref="Normal3D"/> and <see cref="TextureCoord"/>.
	/// </summary>
	public abstract class Coords3 : IDataObject
	{
		/// <summary>
		/// These fields are protected so each subclass can expose them under its own names: X/Y/Z,
		/// Nx/Ny/Nz or U/V.
		/// </summary>
		protected double x, y, z;

		protected Coords3()
		{
		}

		protected Coords3(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteString(XmlData.Join(x, y, z));
		}

		public void ReadData(XmlTextReader xmlTextReader)
		{
			// Needs at least three values, or the array access throws; any values after the third
			// are ignored.
			double[] v = XmlData.Doubles(xmlTextReader);
			x = v[0];
			y = v[1];
			z = v[2];
		}

		public IDataObject DeepCopy()
		{
			// MemberwiseClone keeps the runtime type, so a Normal3D is copied as a Normal3D. The
			// fields are plain doubles, so the copy does not share them.
			return (IDataObject)MemberwiseClone();
		}

		public bool CheckConsistence()
		{
			return !double.IsNaN(x) && !double.IsNaN(y) && !double.IsNaN(z);
		}

		public string[] LibNames
		{
			// GetType() returns the concrete subclass, so each derived type reports its own
			// library.
			get { return new string[] { Globals.GetLibraryName(GetType()) }; }
		}

		public override string ToString()
		{
			return "(" + x.ToString(Globals.nfi) + ", " + y.ToString(Globals.nfi) + ", " + z.ToString(Globals.nfi) + ")";
		}
	}

	/// <summary>
	/// A point (or a vector) in space, with the vector maths.
	/// </summary>
	[DataObject("A point in space.")]
	public class Point3D : Coords3, IPoint
	{
		public Point3D()
		{
		}

		public Point3D(double x, double y, double z)
			: base(x, y, z)
		{
		}

		public double X
		{
			get { return x; }
			set { x = value; }
		}

		public double Y
		{
			get { return y; }
			set { y = value; }
		}

		public double Z
		{
			get { return z; }
			set { z = value; }
		}

		public double this[int i]
		{
			get
			{
				switch (i)
				{
					case 0: return x;
					case 1: return y;
					case 2: return z;
				}
				throw new IndexOutOfRangeException();
			}
			set
			{
				switch (i)
				{
					case 0: x = value; return;
					case 1: y = value; return;
					case 2: z = value; return;
				}
				throw new IndexOutOfRangeException();
			}
		}

		public int Length
		{
			get { return 3; }
		}

		/// <summary>The Euclidean length of the vector.</summary>
		public double Abs()
		{
			return Math.Sqrt(Sqr());
		}

		/// <summary>The squared length of the vector.</summary>
		public double Sqr()
		{
			// Returns the squared length without taking a square root. For example, (1, 2, 2)
			// gives 9, and Abs then gives 3.
			return x * x + y * y + z * z;
		}

		public double DistanceTo(Point3D p)
		{
			return Math.Sqrt(SquareDistanceTo(p));
		}

		public double SquareDistanceTo(Point3D p)
		{
			double dx = x - p.x, dy = y - p.y, dz = z - p.z;
			return dx * dx + dy * dy + dz * dz;
		}

		public double DotProduct(Point3D p)
		{
			return x * p.x + y * p.y + z * p.z;
		}

		public Point3D CrossProduct(Point3D p)
		{
			// The standard cross product. For example, (1, 0, 0) × (0, 1, 0) gives (0, 0, 1).
			return new Point3D(y * p.z - z * p.y, z * p.x - x * p.z, x * p.y - y * p.x);
		}

		public static Point3D operator +(Point3D a, Point3D b)
		{
			return new Point3D(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Point3D operator -(Point3D a, Point3D b)
		{
			return new Point3D(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Point3D operator -(Point3D a)
		{
			return new Point3D(-a.x, -a.y, -a.z);
		}

		public static Point3D operator *(Point3D a, double d)
		{
			return new Point3D(a.x * d, a.y * d, a.z * d);
		}

		public static Point3D operator /(Point3D a, double d)
		{
			// Division by zero follows double arithmetic and gives infinities or NaN rather than
			// an exception.
			return new Point3D(a.x / d, a.y / d, a.z / d);
		}
	}

	/// <summary>
	/// A point of any dimension.
	/// </summary>
	[DataObject("A point of any dimension.")]
	public class PointND : IPoint
	{
		private double[] coords;

		public PointND()
			: this(new double[0])
		{
		}

		public PointND(double[] coords)
		{
			// Stores the array reference itself, so the caller's array and this point share their
			// coordinates.
			this.coords = coords;
		}

		public double this[int i]
		{
			get { return coords[i]; }
			set { coords[i] = value; }
		}

		public int Length
		{
			get { return coords.Length; }
		}

		public void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteString(XmlData.Join(coords));
		}

		public void ReadData(XmlTextReader xmlTextReader)
		{
			// Replaces the whole array with however many values were read, so Length can change
			// after a read.
			coords = XmlData.Doubles(xmlTextReader);
		}

		public IDataObject DeepCopy()
		{
			// Clones the array so that the copy and the original do not share coordinates.
			return new PointND((double[])coords.Clone());
		}

		public bool CheckConsistence()
		{
			return !Array.Exists(coords, double.IsNaN);
		}

		public string[] LibNames
		{
			get { return new string[] { Globals.GetLibraryName(typeof(PointND)) }; }
		}

		public override string ToString()
		{
			return "(" + string.Join(", ", Array.ConvertAll(coords, c => c.ToString(Globals.nfi))) + ")";
		}
	}

	/// <summary>
	/// The normal of a surface at a point.
	/// </summary>
	[DataObject("The normal of a surface at a point.")]
	public class Normal3D : Coords3
	{
		public Normal3D()
		{
		}

		public Normal3D(double nx, double ny, double nz)
			: base(nx, ny, nz)
		{
		}

		public double Nx
		{
			get { return x; }
		}

		public double Ny
		{
			get { return y; }
		}

		public double Nz
		{
			get { return z; }
		}
	}

	/// <summary>
	/// Texture coordinates of a point.
	/// </summary>
	[DataObject("Texture coordinates of a point.")]
	public class TextureCoord : Coords3
	{
		public TextureCoord()
		{
		}

		public TextureCoord(double u, double v, double w)
			: base(u, v, w)
		{
		}

		public double U
		{
			get { return x; }
		}

		public double V
		{
			get { return y; }
		}
	}
}
