// Stand-in for Managed DirectX (Microsoft.DirectX): the math types, computing for real in Direct3D's row-vector, left-handed conventions.
using System;

namespace Microsoft.DirectX
{
	/// <summary>4x4 matrix for row vectors (v' = v * M), as in D3DX. <c>new Matrix()</c> is all zero.</summary>
	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		/// <summary>The identity matrix.</summary>
		public static Matrix Identity
		{
			get
			{
				return new Matrix { M11 = 1, M22 = 1, M33 = 1, M44 = 1 };
			}
		}

		/// <summary>Translation by (x, y, z): the identity with M41..M43 set.</summary>
		public static Matrix Translation(float x, float y, float z)
		{
			Matrix m = Identity;
			m.M41 = x;
			m.M42 = y;
			m.M43 = z;
			return m;
		}

		/// <summary>Left-handed view matrix from eye towards target (D3DXMatrixLookAtLH).</summary>
		public static Matrix LookAtLH(Vector3 eye, Vector3 target, Vector3 up)
		{
			Vector3 z = Normalize(new Vector3(target.X - eye.X, target.Y - eye.Y, target.Z - eye.Z));
			Vector3 x = Normalize(Cross(up, z));
			Vector3 y = Cross(z, x);
			return new Matrix
			{
				M11 = x.X, M12 = y.X, M13 = z.X,
				M21 = x.Y, M22 = y.Y, M23 = z.Y,
				M31 = x.Z, M32 = y.Z, M33 = z.Z,
				M41 = -Dot(x, eye), M42 = -Dot(y, eye), M43 = -Dot(z, eye), M44 = 1
			};
		}

		/// <summary>Left-handed perspective projection from a vertical field of view (D3DXMatrixPerspectiveFovLH); depth maps to 0..1.</summary>
		public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
		{
			float ys = (float)(1.0 / Math.Tan(fieldOfViewY / 2.0));
			float q = zfarPlane / (zfarPlane - znearPlane);
			return new Matrix { M11 = ys / aspectRatio, M22 = ys, M33 = q, M34 = 1, M43 = -znearPlane * q };
		}

		/// <summary>Left-handed orthographic projection of a w x h view volume (D3DXMatrixOrthoLH); depth maps to 0..1.</summary>
		public static Matrix OrthoLH(float width, float height, float znearPlane, float zfarPlane)
		{
			return new Matrix
			{
				M11 = 2 / width, M22 = 2 / height,
				M33 = 1 / (zfarPlane - znearPlane), M43 = znearPlane / (znearPlane - zfarPlane), M44 = 1
			};
		}

		/// <summary>Matrix product: a is applied first, then b.</summary>
		public static Matrix operator *(Matrix a, Matrix b)
		{
			float[] x = a.ToArray(), y = b.ToArray(), r = new float[16];
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 4; j++)
				{
					r[i * 4 + j] = x[i * 4] * y[j] + x[i * 4 + 1] * y[4 + j] + x[i * 4 + 2] * y[8 + j] + x[i * 4 + 3] * y[12 + j];
				}
			}
			return FromArray(r);
		}

		/// <summary>Inverts this matrix in place (Gauss-Jordan); a singular matrix is left unchanged.</summary>
		public void Invert()
		{
			float[] s = ToArray();
			double[] a = new double[16], b = new double[16];
			for (int i = 0; i < 16; i++)
			{
				a[i] = s[i];
				b[i] = i % 5 == 0 ? 1 : 0;
			}
			for (int c = 0; c < 4; c++)
			{
				int p = c;
				for (int r = c + 1; r < 4; r++)
				{
					if (Math.Abs(a[r * 4 + c]) > Math.Abs(a[p * 4 + c]))
					{
						p = r;
					}
				}
				if (a[p * 4 + c] == 0)
				{
					return;
				}
				for (int k = 0; k < 4; k++)
				{
					double t = a[c * 4 + k]; a[c * 4 + k] = a[p * 4 + k]; a[p * 4 + k] = t;
					t = b[c * 4 + k]; b[c * 4 + k] = b[p * 4 + k]; b[p * 4 + k] = t;
				}
				double d = a[c * 4 + c];
				for (int k = 0; k < 4; k++)
				{
					a[c * 4 + k] /= d;
					b[c * 4 + k] /= d;
				}
				for (int r = 0; r < 4; r++)
				{
					double f = a[r * 4 + c];
					if (r == c || f == 0)
					{
						continue;
					}
					for (int k = 0; k < 4; k++)
					{
						a[r * 4 + k] -= f * a[c * 4 + k];
						b[r * 4 + k] -= f * b[c * 4 + k];
					}
				}
			}
			for (int i = 0; i < 16; i++)
			{
				s[i] = (float)b[i];
			}
			this = FromArray(s);
		}

		private float[] ToArray()
		{
			return new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
		}

		private static Matrix FromArray(float[] a)
		{
			return new Matrix
			{
				M11 = a[0], M12 = a[1], M13 = a[2], M14 = a[3], M21 = a[4], M22 = a[5], M23 = a[6], M24 = a[7],
				M31 = a[8], M32 = a[9], M33 = a[10], M34 = a[11], M41 = a[12], M42 = a[13], M43 = a[14], M44 = a[15]
			};
		}

		private static float Dot(Vector3 a, Vector3 b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		private static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		/// <summary>Unit vector; the zero vector stays zero (as D3DXVec3Normalize).</summary>
		private static Vector3 Normalize(Vector3 v)
		{
			float l = (float)Math.Sqrt(Dot(v, v));
			return l == 0 ? v : new Vector3(v.X / l, v.Y / l, v.Z / l);
		}
	}

	/// <summary>3-component vector with public fields.</summary>
	public struct Vector3
	{
		public float X, Y, Z;

		public Vector3(float valueX, float valueY, float valueZ)
		{
			X = valueX;
			Y = valueY;
			Z = valueZ;
		}

		/// <summary>Scales a vector.</summary>
		public static Vector3 operator *(float scale, Vector3 v)
		{
			return new Vector3(scale * v.X, scale * v.Y, scale * v.Z);
		}
	}

	/// <summary>4-component (homogeneous) vector with public fields.</summary>
	public struct Vector4
	{
		public float X, Y, Z, W;

		public Vector4(float valueX, float valueY, float valueZ, float valueW)
		{
			X = valueX;
			Y = valueY;
			Z = valueZ;
			W = valueW;
		}

		/// <summary>Transforms this vector in place as a row vector: v = v * m.</summary>
		public void Transform(Matrix m)
		{
			this = new Vector4(
				X * m.M11 + Y * m.M21 + Z * m.M31 + W * m.M41,
				X * m.M12 + Y * m.M22 + Z * m.M32 + W * m.M42,
				X * m.M13 + Y * m.M23 + Z * m.M33 + W * m.M43,
				X * m.M14 + Y * m.M24 + Z * m.M34 + W * m.M44);
		}
	}
}
