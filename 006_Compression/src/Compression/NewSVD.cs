using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Numerics.LinearAlgebra.Factorization;

namespace Jaldefen.Fennonia.SVD
{
    /// <summary>
    /// Singular value decomposition of a real matrix in the form of ALGLIB's rmatrixsvd, handing on to MathNet.Numerics.
    /// </summary>
    public static class NewSVD
    {
        /// <summary>
        /// Decomposes the m x n matrix a = U diag(w) VT, singular values falling.
        /// </summary>
        /// <param name="uNeeded">0: no U; 1: the first min(m,n) columns of U; 2: all m columns.</param>
        /// <param name="vtNeeded">0: no VT; 1: the first min(m,n) rows of VT; 2: all n rows.</param>
        /// <param name="additionalMemory">Memory the original could use; not needed here.</param>
        /// <returns>True when the decomposition converged.</returns>
        public static bool RMatrixSVD(double[,] a, int m, int n, int uNeeded, int vtNeeded, int additionalMemory,
            ref double[] w, ref double[,] u, ref double[,] vt)
        {
            Svd<double> svd = DenseMatrix.OfArray(a).SubMatrix(0, m, 0, n).Svd(uNeeded != 0 || vtNeeded != 0);
            int k = System.Math.Min(m, n);
            w = svd.S.SubVector(0, k).ToArray();
            if (uNeeded != 0)
                u = svd.U.SubMatrix(0, m, 0, uNeeded == 1 ? k : m).ToArray();
            if (vtNeeded != 0)
                vt = svd.VT.SubMatrix(0, vtNeeded == 1 ? k : n, 0, n).ToArray();
            return true;
        }
    }
}
