// Stand-in for the Bluebit .NET Matrix Library (Bluebit.MatrixLibrary: Matrix, Vector, Eigen, SVD, sparse solver), handing on to MathNet.Numerics 5.0.0.
using System;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Factorization;
using MN = MathNet.Numerics.LinearAlgebra.Double;

namespace Bluebit.MatrixLibrary
{
	/// <summary>Dense real matrix.</summary>
	public class Matrix : IDisposable
	{
		internal Matrix<double> m;

		internal Matrix(Matrix<double> inner)
		{
			m = inner;
		}

		/// <summary>Zero matrix of the given size.</summary>
		public Matrix(int rows, int cols)
		{
			m = new MN.DenseMatrix(rows, cols);
		}

		/// <summary>Element at row r, column c.</summary>
		public double this[int r, int c]
		{
			get { return m[r, c]; }
			set { m[r, c] = value; }
		}

		/// <summary>Number of rows.</summary>
		public int Rows
		{
			get { return m.RowCount; }
		}

		/// <summary>New transposed matrix.</summary>
		public Matrix Transpose()
		{
			return new Matrix(m.Transpose());
		}

		/// <summary>Matrix product.</summary>
		public static Matrix operator *(Matrix a, Matrix b)
		{
			return new Matrix(a.m * b.m);
		}

		/// <summary>Does nothing (managed memory).</summary>
		public void Dispose()
		{
		}
	}

	/// <summary>Real vector.</summary>
	public class Vector : IDisposable
	{
		internal Vector<double> v;

		internal Vector(Vector<double> inner)
		{
			v = inner;
		}

		/// <summary>Number of components.</summary>
		public int Length
		{
			get { return v.Count; }
		}

		/// <summary>Component i.</summary>
		public double this[int i]
		{
			get { return v[i]; }
			set { v[i] = value; }
		}

		/// <summary>Vector copied from an array.</summary>
		public static implicit operator Vector(double[] a)
		{
			return new Vector(MN.DenseVector.OfArray(a));
		}

		/// <summary>Does nothing (managed memory).</summary>
		public void Dispose()
		{
		}
	}

	/// <summary>Complex matrix; only its real part is used.</summary>
	public class CMatrix
	{
		Matrix<double> re;

		internal CMatrix(Matrix<double> real)
		{
			re = real;
		}

		/// <summary>Real part.</summary>
		public Matrix Real()
		{
			return new Matrix(re.Clone());
		}
	}

	/// <summary>Complex vector; only its real part is used.</summary>
	public class CVector
	{
		Vector<System.Numerics.Complex> c;

		internal CVector(Vector<System.Numerics.Complex> values)
		{
			c = values;
		}

		/// <summary>Real part.</summary>
		public Vector Real()
		{
			return new Vector(c.Real());
		}
	}

	/// <summary>Eigenvalue decomposition of a general square matrix; eigenpair i is column i.</summary>
	public class Eigen : IDisposable
	{
		Evd<double> evd;

		/// <summary>Decomposes a.</summary>
		public Eigen(Matrix a)
		{
			evd = a.m.Evd();
		}

		/// <summary>Eigenvectors as columns.</summary>
		public CMatrix Eigenvectors
		{
			get { return new CMatrix(evd.EigenVectors); }
		}

		/// <summary>Eigenvalues.</summary>
		public CVector Eigenvalues
		{
			get { return new CVector(evd.EigenValues); }
		}

		/// <summary>Does nothing (managed memory).</summary>
		public void Dispose()
		{
		}
	}

	/// <summary>Singular value decomposition A = U S V^T.</summary>
	public class SVD : IDisposable
	{
		Svd<double> svd;

		/// <summary>Decomposes a with full U and V.</summary>
		public SVD(Matrix a)
		{
			svd = a.m.Svd(true);
		}

		/// <summary>V: cols x cols, right singular vectors in the columns.</summary>
		public Matrix V
		{
			get { return new Matrix(svd.VT.Transpose()); }
		}

		/// <summary>Does nothing (managed memory).</summary>
		public void Dispose()
		{
		}
	}

	/// <summary>Sparse real matrix.</summary>
	public class SparseMatrix
	{
		internal Matrix<double> m;

		SparseMatrix(Matrix<double> inner)
		{
			m = inner;
		}

		/// <summary>Zero sparse matrix of the given size.</summary>
		public SparseMatrix(int rows, int cols)
		{
			m = new MN.SparseMatrix(rows, cols);
		}

		/// <summary>Element at row r, column c.</summary>
		public double this[int r, int c]
		{
			set { m[r, c] = value; }
		}

		/// <summary>Sparse matrix product.</summary>
		public static SparseMatrix operator *(SparseMatrix a, SparseMatrix b)
		{
			return new SparseMatrix(a.m * b.m);
		}

		/// <summary>Sparse matrix times vector.</summary>
		public static Vector operator *(SparseMatrix a, Vector x)
		{
			return new Vector(a.m * x.v);
		}
	}

	/// <summary>Direct solver for a square sparse system (LU, factored once).</summary>
	public class SparseSolver
	{
		LU<double> lu;

		/// <summary>Factors a.</summary>
		public SparseSolver(SparseMatrix a)
		{
			lu = MN.DenseMatrix.OfMatrix(a.m).LU();
		}

		/// <summary>Solves A x = b.</summary>
		public Vector Solve(Vector b)
		{
			return new Vector(lu.Solve(b.v));
		}
	}
}
