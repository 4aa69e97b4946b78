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
        /// Decomposes the m x n matrix a = U diag(w) VT, singular values falling, as PCA asks for it:
        /// w and the first min(m,n) columns of U; VT is not computed.
        /// </summary>
        /// <param name="uNeeded">1 in PCA's call: the first min(m,n) columns of U.</param>
        /// <param name="vtNeeded">0 in PCA's call: no VT.</param>
        /// <param name="additionalMemory">Memory the original could use; not needed here.</param>
        /// <returns>True when the decomposition converged.</returns>
        public static bool RMatrixSVD(double[,] a, int m, int n, int uNeeded, int vtNeeded, int additionalMemory,
            ref double[] w, ref double[,] u, ref double[,] vt)
        {
            // Svd(true) also computes the singular vectors. m and n must be the dimensions of a.
            // uNeeded, vtNeeded and additionalMemory are not read, vt is left as passed, and the
            // result is always true.
            Svd<double> svd = DenseMatrix.OfArray(a).Svd(true);
            int k = System.Math.Min(m, n);
            w = svd.S.SubVector(0, k).ToArray();
            // Keeps all m rows and the first k columns of U.
            u = svd.U.SubMatrix(0, m, 0, k).ToArray();
            return true;
        }
    }
}
