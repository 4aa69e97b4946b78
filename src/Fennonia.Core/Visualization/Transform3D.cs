using System;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
	/// <summary>How a new transform combines with the one in place.</summary>
	public enum TransformOperation
	{
		Multiply,
		Replace
	}

	/// <summary>A coordinate axis.</summary>
	public enum Axis
	{
		X,
		Y,
		Z
	}

	/// <summary>The unit of an angle.</summary>
	public enum AngleUnits
	{
		Degrees,
		Radians
	}

	/// <summary>
	/// A homogeneous transform of space: a 4×4 matrix applied to column vectors,
	/// the translation in [0..2, 3]. A new transform is the identity.
	/// </summary>
	[DataObject("A homogeneous transform of space (4x4 matrix).")]
	public class Transform3D : DataObject
	{
		private double[,] m = new double[4, 4];

		public Transform3D()
		{
			// Ones on the diagonal make the new transform the identity.
			for (int i = 0; i < 4; i++)
				m[i, i] = 1;
		}

		/// <summary>The matrix element at a row and a column.</summary>
		public float this[int row, int col]
		{
			// Stored as double but returned as float, so precision is lost.
			get { return (float)m[row, col]; }
		}

		/// <summary>Applies the transform to a point (dividing by w when it is not 1).</summary>
		public Point3D Transform(Point3D p)
		{
			double[] r = new double[4];
			for (int i = 0; i < 4; i++)
				r[i] = m[i, 0] * p.X + m[i, 1] * p.Y + m[i, 2] * p.Z + m[i, 3];
			// When w is 1, dividing would change nothing. When w is 0, the result is returned
			// undivided. (2, 4, 6, w = 2) gives (1, 2, 3).
			if (r[3] != 1 && r[3] != 0)
				return new Point3D(r[0] / r[3], r[1] / r[3], r[2] / r[3]);
			return new Point3D(r[0], r[1], r[2]);
		}

		/// <summary>Writes the 16 elements row by row.</summary>
		public override void WriteData(XmlTextWriter xmlTextWriter)
		{
			double[] v = new double[16];
			for (int i = 0; i < 16; i++)
				v[i] = m[i / 4, i % 4];
			xmlTextWriter.WriteString(XmlData.Join(v));
		}

		public override void ReadData(XmlTextReader xmlTextReader)
		{
			// Fewer than 16 values throws partway, after the earlier elements have already been
			// overwritten.
			double[] v = XmlData.Doubles(xmlTextReader);
			for (int i = 0; i < 16; i++)
				m[i / 4, i % 4] = v[i];
			UpdateModificationTime();
		}

		public override IDataObject DeepCopy()
		{
			Transform3D copy = (Transform3D)base.DeepCopy();
			copy.m = (double[,])m.Clone();
			return copy;
		}

		public override bool CheckConsistence()
		{
			foreach (double d in m)
				if (double.IsNaN(d))
					return false;
			return true;
		}

		public override string ToString()
		{
			string[] rows = new string[4];
			for (int i = 0; i < 4; i++)
				rows[i] = XmlData.Join(m[i, 0], m[i, 1], m[i, 2], m[i, 3]);
			return "[" + string.Join("; ", rows) + "]";
		}
	}
}
