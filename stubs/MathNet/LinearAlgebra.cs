// Stand-in for the old non-generic MathNet.Numerics.LinearAlgebra API (Matrix, Vector, decompositions), handing on to MathNet.Numerics 5.0.0.
using System.Linq;
using MathNet.Numerics.LinearAlgebra.Double;

namespace MathNet.Numerics.LinearAlgebra
{
	/// <summary>Dense real matrix (old non-generic API) over a MathNet 5 <see cref="Matrix{T}"/>.</summary>
	public class Matrix
	{
		internal Matrix<double> m;

		internal Matrix(Matrix<double> inner)
		{
			m = inner;
		}

		/// <summary>Zero matrix of the given size.</summary>
		public Matrix(int rows, int columns)
		{
			m = new DenseMatrix(rows, columns);
		}

		/// <summary>Matrix copied from a jagged array of rows.</summary>
		public Matrix(double[][] rows)
		{
			m = DenseMatrix.OfRowArrays(rows);
		}

		/// <summary>Element at row i, column j.</summary>
		public double this[int i, int j]
		{
			get { return m[i, j]; }
			set { m[i, j] = value; }
		}

		/// <summary>Solves A X = B: LU if square, least squares (QR) otherwise.</summary>
		public Matrix Solve(Matrix b)
		{
			return new Matrix(m.Solve(b.m));
		}

		/// <summary>Solves A X = B; for a square A as <see cref="Solve"/> (LU).</summary>
		public Matrix SolveRobust(Matrix b)
		{
			return Solve(b);
		}

		/// <summary>Copy of column j.</summary>
		public Vector GetColumnVector(int j)
		{
			return new Vector(m.Column(j).ToArray());
		}

		/// <summary>Deep copy.</summary>
		public Matrix Clone()
		{
			return new Matrix(m.Clone());
		}

		/// <summary>Replaces this matrix by its transpose.</summary>
		public void TransposeInplace()
		{
			m = m.Transpose();
		}

		/// <summary>Inverse of a square matrix.</summary>
		public Matrix Inverse()
		{
			return new Matrix(m.Inverse());
		}

		/// <summary>Matrix product.</summary>
		public static Matrix operator *(Matrix a, Matrix b)
		{
			return new Matrix(a.m * b.m);
		}

		/// <summary>Matrix times column vector.</summary>
		public static Vector operator *(Matrix a, Vector v)
		{
			return new Vector((a.m * Vector<double>.Build.DenseOfArray(v.d)).ToArray());
		}
	}

	/// <summary>Real vector (old non-generic API).</summary>
	public class Vector
	{
		internal double[] d;

		/// <summary>Zero vector of length n.</summary>
		public Vector(int n)
		{
			d = new double[n];
		}

		/// <summary>Vector over the given components (not copied).</summary>
		public Vector(double[] components)
		{
			d = components;
		}

		/// <summary>Component i.</summary>
		public double this[int i]
		{
			get { return d[i]; }
			set { d[i] = value; }
		}

		/// <summary>Copy of the components.</summary>
		public double[] CopyToArray()
		{
			return (double[])d.Clone();
		}

		/// <summary>n x 1 matrix of the components.</summary>
		public Matrix ToColumnMatrix()
		{
			return new Matrix(DenseMatrix.OfColumnArrays(d));
		}

		/// <summary>The components (not copied).</summary>
		public static implicit operator double[](Vector v)
		{
			return v.d;
		}
	}

	/// <summary>Eigenvalue decomposition: ascending eigenvalues, eigenvectors in the columns.</summary>
	public class EigenvalueDecomposition
	{
		Factorization.Evd<double> evd;

		/// <summary>Decomposes a; <paramref name="symmetric"/> says a is symmetric (tridiagonal QL path).</summary>
		public EigenvalueDecomposition(Matrix a, bool symmetric)
		{
			evd = a.m.Evd(symmetric ? Symmetricity.Symmetric : Symmetricity.Unknown);
		}

		/// <summary>Eigenvectors as columns, in the order of <see cref="RealEigenvalues"/>.</summary>
		public Matrix EigenVectors
		{
			get { return new Matrix(evd.EigenVectors); }
		}

		/// <summary>Real parts of the eigenvalues.</summary>
		public Vector RealEigenvalues
		{
			get { return new Vector(evd.EigenValues.Select(c => c.Real).ToArray()); }
		}
	}

	/// <summary>Singular value decomposition A = U S V^T.</summary>
	public class SingularValueDecomposition
	{
		Factorization.Svd<double> svd;

		/// <summary>Decomposes a with full U and V.</summary>
		public SingularValueDecomposition(Matrix a)
		{
			svd = a.m.Svd(true);
		}

		/// <summary>U: rows x rows, left singular vectors in the columns, by falling singular value.</summary>
		public Matrix LeftSingularVectors
		{
			get { return new Matrix(svd.U); }
		}
	}
}
