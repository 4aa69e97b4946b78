// Stand-in for Jaldefen.Graphics.D3DUT: Vector3, Matrix (computed by the Microsoft.DirectX stand-in, row vectors, left-handed) and Color.
using DX = Microsoft.DirectX;

namespace Jaldefen.Graphics.D3DUT
{
	/// <summary>3-component vector with public fields.</summary>
	public struct Vector3
	{
		public float X, Y, Z;

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>Scales a vector.</summary>
		public static Vector3 operator *(float scale, Vector3 v)
		{
			return new Vector3(scale * v.X, scale * v.Y, scale * v.Z);
		}

		internal DX.Vector3 ToDX()
		{
			return new DX.Vector3(X, Y, Z);
		}
	}

	/// <summary>4x4 matrix for row vectors (v' = v * M), as Microsoft.DirectX.Matrix. <c>new Matrix()</c> is all zero.</summary>
	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static Matrix Identity
		{
			get
			{
				return Of(DX.Matrix.Identity);
			}
		}

		/// <summary>Translation by (x, y, z).</summary>
		public static Matrix Translation(float x, float y, float z)
		{
			return Of(DX.Matrix.Translation(x, y, z));
		}

		/// <summary>Left-handed view matrix from eye towards target.</summary>
		public static Matrix LookAtLH(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
		{
			return Of(DX.Matrix.LookAtLH(cameraPosition.ToDX(), cameraTarget.ToDX(), cameraUpVector.ToDX()));
		}

		/// <summary>Left-handed perspective projection from a vertical field of view; depth maps to 0..1.</summary>
		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
		{
			return Of(DX.Matrix.PerspectiveFovLH(fieldOfViewY, aspectRatio, znearPlane, zfarPlane));
		}

		/// <summary>Left-handed orthographic projection of a w x h view volume; depth maps to 0..1.</summary>
		public static Matrix OrthoLH(float width, float height, float znearPlane, float zfarPlane)
		{
			return Of(DX.Matrix.OrthoLH(width, height, znearPlane, zfarPlane));
		}

		/// <summary>Matrix product: a is applied first, then b.</summary>
		public static Matrix operator *(Matrix a, Matrix b)
		{
			return Of(a.ToDX() * b.ToDX());
		}

		private static Matrix Of(DX.Matrix m)
		{
			return new Matrix
			{
				M11 = m.M11, M12 = m.M12, M13 = m.M13, M14 = m.M14, M21 = m.M21, M22 = m.M22, M23 = m.M23, M24 = m.M24,
				M31 = m.M31, M32 = m.M32, M33 = m.M33, M34 = m.M34, M41 = m.M41, M42 = m.M42, M43 = m.M43, M44 = m.M44
			};
		}

		private DX.Matrix ToDX()
		{
			return new DX.Matrix
			{
				M11 = M11, M12 = M12, M13 = M13, M14 = M14, M21 = M21, M22 = M22, M23 = M23, M24 = M24,
				M31 = M31, M32 = M32, M33 = M33, M34 = M34, M41 = M41, M42 = M42, M43 = M43, M44 = M44
			};
		}
	}

	/// <summary>ARGB colour (the System.Drawing.Color surface the project uses).</summary>
	public struct Color
	{
		private readonly System.Drawing.Color c;

		private Color(System.Drawing.Color c)
		{
			this.c = c;
		}

		public byte A
		{
			get
			{
				return c.A;
			}
		}

		public byte R
		{
			get
			{
				return c.R;
			}
		}

		public byte G
		{
			get
			{
				return c.G;
			}
		}

		public byte B
		{
			get
			{
				return c.B;
			}
		}

		public static Color Red
		{
			get
			{
				return new Color(System.Drawing.Color.Red);
			}
		}

		public static Color Green
		{
			get
			{
				return new Color(System.Drawing.Color.Green);
			}
		}

		public static Color Blue
		{
			get
			{
				return new Color(System.Drawing.Color.Blue);
			}
		}

		public static Color Gray
		{
			get
			{
				return new Color(System.Drawing.Color.Gray);
			}
		}

		public static Color LightGray
		{
			get
			{
				return new Color(System.Drawing.Color.LightGray);
			}
		}

		public static Color FromArgb(int alpha, int red, int green, int blue)
		{
			return new Color(System.Drawing.Color.FromArgb(alpha, red, green, blue));
		}

		public int ToArgb()
		{
			return c.ToArgb();
		}
	}
}
