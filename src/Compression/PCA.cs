/*
 * Builds a principal-component basis for fixed-length sample vectors and compresses that basis,
 * its means or a covariance matrix into streams. Samples set through Data are optionally centered,
 * and ComputeBasis then runs either an eigen-decomposition of their covariance or an SVD of the
 * centered data, on MathNet or Bluebit, and stores one component per row of _basis. GetCoefs
 * projects a vector onto the leading rows, and Decode maps coefficients back, adding the means
 * when SubtractMean is on. The Encode* methods quantize the basis (with the means) or the
 * covariance, write it to a stream, and replace the in-memory copy with its quantized
 * reconstruction, so later projections use what a decoder would see. The matching Decode* methods
 * and the stream constructors read that data back. Data (or Covariance) must be set before
 * ComputeBasis, and a basis must exist before any projection or basis encoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MathNet.Numerics.LinearAlgebra;
using Bluebit.MatrixLibrary;
using Jaldefen.Fennonia.Core;
using Matrix = Bluebit.MatrixLibrary.Matrix;
using Vector = Bluebit.MatrixLibrary.Vector;

namespace Jaldefen.Fennonia.Compression
{
    public class PCA
    {
        #region Fields
        /// <summary>
        /// Input samples, one per row; every row is indexed up to _sampleLength, so all rows need
        /// the length of the first.
        /// </summary>
        private double[][] _data;
        /// <summary>
        /// Centered (or raw) data stored transposed as [feature][sample]. NormalizeData fills it,
        /// and ComputeCovariance sets it back to null when done, so DataCentered is only non-null
        /// after an SVD run.
        /// </summary>
        private double[][] _dataNorm = null;
        /// <summary>
        /// One principal component per row, each _sampleLength long; the encoders overwrite it in
        /// place with quantized values.
        /// </summary>
        private double[][] _basis;
			
		private double[]	_means = null;
		/// <summary>
		/// Covariance as a Bluebit Matrix held in an object field; it is only filled and read when
		/// _useBlueBit is set.
		/// </summary>
		private object		_covarianceBB = null;
		/// <summary>
		/// Sum of products of centered features, not divided by the sample count; the scale does
		/// not change the eigenvectors.
		/// </summary>
		private double[][]	_covariance = null;

        private bool _subtractMean = true;
        private bool _useBlueBit = false;

        /// <summary>
        /// Only read by EncodeBasisCobra, where it replaces predictive coding of the means with
        /// plain rounding of the first half.
        /// </summary>
        private bool useLaplaceMean = false;
        /// <summary>
        /// Routes EncodeBasisCobra to the stride-1 variant and makes DecodeBasisCobra extrapolate
        /// with stride 1 instead of 3, so encoder and decoder must agree on it.
        /// </summary>
        private bool use1DPrediction = false;

			/// <summary>
			/// Deep copies made by BackupBasis and BackupCovariance; they stay null until those
			/// run.
			/// </summary>
			double[]	_meanBackup;
			double[][]	_covarBackup;
			double[][]	_basisBackup;

        /// <summary>
        /// Derived from whatever was assigned last: Data sets both counts, while the Covariance,
        /// Basis and decode paths set only _sampleLength.
        /// </summary>
        private int _sampleCount;
        private int _sampleLength;

        private double[] _eigenValues;
        #endregion

        #region Properties

		/// <summary>
		/// The setter reads value[0], so an empty array throws; the counts come from the array
		/// shape, and nothing is copied.
		/// </summary>
		public double[][] Data
		{
			get { return _data;}
			set 
            { 
                _data = value;
                _sampleCount = value.Length;
                _sampleLength = value[0].Length;
            }
		}


		public bool UseLaplaceMean
		{
			get { return useLaplaceMean;}
			set { useLaplaceMean = value;}
		}

        public bool Use1DPrediction
        {
            get { return use1DPrediction; }
            set { use1DPrediction = value; }
        }

		public double[] Means
		{
			get { return _means;}
			set { _means = value;}
		}

		public double[][] DataCentered
		{
			get { return _dataNorm;}
		}

        public double[] EigenValues
        {
            get { return _eigenValues; }
        }

        /// <summary>
        /// Assigning a covariance lets ComputeBasisEVD skip ComputeCovariance, so a basis can be
        /// built without any samples.
        /// </summary>
        public double[][] Covariance
		{
			get { return _covariance;}
			set { _covariance = value; _sampleLength = value.Length;}
		}

        /// <summary>
        /// The cast on read fails unless the stored object is a Bluebit Matrix; the setter takes
        /// the size from its row count.
        /// </summary>
        public Matrix CovarianceBlueBit
        {
            get { return (Matrix)_covarianceBB; }
            set { _covarianceBB = value; _sampleLength = value.Rows; }
        }

        public double[][] Basis
        {
            get { return _basis; }
            // _sampleLength comes from the first row, so every basis row is taken to have that
            // length.
            set { _basis = value; _sampleLength = value[0].Length; }
        }

        public bool SubtractMean
        {
            get { return _subtractMean; }
            set { _subtractMean = value; }
        }

        public bool UseBlueBit
        {
            get { return _useBlueBit; }
            set { _useBlueBit = value; }
        }

        public int SampleLength
        {
            get { return _sampleLength; }
        }

        public int SampleCount
        {
            get { return _sampleCount; }
        } 
        #endregion


        #region Constructors
        /// <summary>
        /// EVD decomposes the covariance; SVD and SVD2 both go through ComputeBasisSVD and differ
        /// only in the non-Bluebit solver used.
        /// </summary>
        public enum PCAMethod {EVD, SVD, SVD2}

		public PCAMethod method = PCAMethod.EVD;

        public PCA()
		{
			method = PCAMethod.EVD;
            _subtractMean = true;
		}

		public PCA(PCAMethod method, bool subtractMean)
		{
			this.method = method;
			_subtractMean = subtractMean;
		}

        /// <summary>
        /// Decodes straight from the stream. use1DPrediction is still false at this point, so
        /// DecodeBasisCobra uses stride 3; SampleCount stays 0 because no samples are known.
        /// </summary>
        public PCA(Stream source, bool approximateQuantizations)
        {
            _subtractMean = true;
            method = PCAMethod.EVD;
            DecodeBasisCobra(source, approximateQuantizations);
        }

        public PCA(Stream source)
        {
            _subtractMean = true;
            method = PCAMethod.EVD;
            DecodeBasisCobra(source, false);
        } 
        #endregion


        #region Private methods


        /// <summary>
        /// Mean absolute value of each of the first count coefficients over all samples, e.g.
        /// coefficients 2 and -4 on two samples give 3. EncodeBasisCobra uses these values to size
        /// each component's quantization step, so _basis and, with mean subtraction, _means must
        /// already exist.
        /// </summary>
        private double[] GetSums(int count)
        {
            double[] sums = new double[count];
            for (int i = 0; i < _data.Length; i++)
            {
                double[] coefs = GetCoefs(_data[i], count);
                for (int j = 0; j < count ; j++)
			    {
                    sums[j] += Math.Abs(coefs[j]);
			    }
            }

            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] /= _data.Length;
            }
            return sums;
        }

        /// <summary>
        /// Same averages taken from precomputed coefficients; rows are counted by _data.Length, so
        /// allcoefs must have at least that many rows.
        /// </summary>
        private double[] GetSums(double[][] allcoefs)
        {
            int count = allcoefs[0].Length;
            double[] sums = new double[count];
            for (int datum = 0; datum < _data.Length; datum++)
            {
                double[] coefs = allcoefs[datum];
                for (int i = 0; i < count; i++)
                {
                    sums[i] += Math.Abs(coefs[i]);
                }
            }

            for (int i = 0; i < sums.Length; i++)
            {
                sums[i] /= _data.Length;
            }
            return sums;
        }

        private double DotProduct(double[] v1, double[] v2)
        {
            double result = 0;
            for (int i = 0; i < v1.Length; i++)
                result += v1[i] * v2[i];
            return result;                    
        }

        /// <summary>
        /// Removes from v2 its component along v1. v2 changes in place; the result is a pure
        /// projection only when v1 has unit length.
        /// </summary>
        private void SubtractProjection(double[] v1, double[] v2)
        {
            double dotProduct = DotProduct(v1, v2);
            for (int i = 0; i < v1.Length; i++)
            {
                v2[i] = v2[i] - dotProduct * v1[i];
            }
        }

        /// <summary>
        /// Scales the vector in place to unit Euclidean length.
        /// </summary>
        private void Normalize(double[] vector)
        {
            double sum=0;
            for (int i = 0; i < vector.Length; i++)
                sum += vector[i] * vector[i];
            double length=Math.Sqrt(sum);
            double scale = 1 / length;

            for (int i = 0; i < vector.Length; i++)
            {
                vector[i] *= scale;
            }
        }

        /// <summary>
        /// Basis vectors hold three interleaved channels; this writes a channel back into every
        /// third entry starting at offset.
        /// </summary>
        private void Replace(Vector reconstructed, int index, int offset)
        {
            for (int j = 0; j < reconstructed.Length; j++)
                _basis[index][3 * j + offset] = reconstructed[j];                    
        }

        /// <summary>
        /// Reads channel offset from basis row index, e.g. offset 1 takes entries 1, 4, 7, … into a
        /// vector one third as long.
        /// </summary>
        private Vector GetOriginal(int index, int offset)
        {
            double[] original = new double[_basis[0].Length / 3];
            for (int j = 0; j < original.Length; j++)
                original[j] = _basis[index][3 * j + offset];
            return (Vector)original;           
        }

        /// <summary>
        /// Fills covariance row i from column i onward and mirrors each value into column i of row
        /// j. Each call writes only pairs with j ≥ i and their mirrors, so calls for different rows
        /// never touch the same cell.
        /// </summary>
        private void ComputeRow(int i)
            {
                for (int j = i; j < _sampleLength; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < _sampleCount; k++)
                        sum += _dataNorm[i][k] * _dataNorm[j][k];
                    _covariance[i][j] = sum;
                    _covariance[j][i] = sum;
                }
            }

        /// <summary>
        /// Builds the transposed _dataNorm; with SubtractMean it first computes per-feature means
        /// over all samples and stores them in _means, which GetCoefs, Decode and the encoders
        /// later reuse.
        /// </summary>
        private void NormalizeData()
        {
            _dataNorm = new double[_sampleLength][];
            for (int i = 0; i < _data[0].Length; i++)
			    {
			        _dataNorm[i] = new double[_sampleCount];
			    }
            if (_subtractMean)
            {
                _means = new double[_sampleLength];

                for (int i = 0; i < _sampleLength; i++)
			    {
			        for (int j = 0; j < _sampleCount; j++)
                    {
                        _means[i] += _data[j][i];
                    }
                _means[i] /= _sampleCount;
                }

                for (int i = 0; i < _sampleCount; i++)
                {
                    for (int j = 0; j < _sampleLength; j++)
                    {
                        _dataNorm[j][i] = _data[i][j] - _means[j];
                    }
                }
            }

            else
            {
                for (int i = 0; i < _sampleCount; i++)
                {
                    for (int j = 0; j < _sampleLength; j++)
                    {
                        _dataNorm[j][i] = _data[i][j];
                    }
                }
            }
        }

        /// <summary>
        /// The Bluebit branch returns early with its own covariance; otherwise the MathNet
        /// covariance is computed only if none was set, so a covariance assigned or decoded earlier
        /// is decomposed as-is.
        /// </summary>
        private void ComputeBasisEVD()
        {
            EigenvalueDecomposition eigens;

            if (_useBlueBit)
            {
                ComputeBasisEVDBluebit();
                return;
            }

            if (_covariance == null)
                ComputeCovariance();            
            eigens = new EigenvalueDecomposition(new MathNet.Numerics.LinearAlgebra.Matrix(_covariance), true);
            MathNet.Numerics.LinearAlgebra.Matrix eigenVectors = eigens.EigenVectors;
            MathNet.Numerics.LinearAlgebra.Vector eigenValues = eigens.RealEigenvalues;
            _eigenValues = (double[])eigens.RealEigenvalues;
            eigens = null;

            _eigenValues = new double[_sampleLength];
            _basis = new double[_sampleLength][];
            // Copies eigenvector columns in reverse order: basis row i and eigenvalue i come from
            // column _sampleLength-1-i, so with 4 features row 0 takes column 3.
            for (int i = 0, j = _sampleLength-1; i < _sampleLength; i++, j--)
            {
                _eigenValues[i] = eigenValues[j];
                _basis[i] = new double[_sampleLength];
                for (int k = 0; k < _sampleLength; k++)
                {
                    _basis[i][k] = eigenVectors[k, j];
                }
            }
            eigenValues = null;
            eigenVectors = null;
        }

        /// <summary>
        /// Takes the real parts of the Bluebit eigenvectors and eigenvalues and copies column i
        /// into basis row i in the library's own order, without the reversal of the MathNet path.
        /// </summary>
        private void ComputeBasisEVDBluebit()
        {
            Eigen eigens;
            Matrix eigenVectors;
            Vector eigenValues;


            if (_covarianceBB == null)
                ComputeCovariance();            
            eigens = new Eigen((Matrix)_covarianceBB);
            eigenVectors = eigens.Eigenvectors.Real();
            eigenValues = eigens.Eigenvalues.Real();
            eigens.Dispose();
            eigens = null;

            _eigenValues = new double[_sampleLength];
            _basis = new double[_sampleLength][];
            for (int i = 0; i < _sampleLength; i++)
            {
                _eigenValues[i] = eigenValues[i];
                _basis[i] = new double[_sampleLength];
                for (int k = 0; k < _sampleLength; k++)
                {
                    _basis[i][k] = eigenVectors[k, i];
                }
            }
            eigenValues.Dispose();
            eigenValues = null;
            eigenVectors.Dispose();
            eigenVectors = null;
        }

        /// <summary>
        /// Works on the data directly rather than on a covariance, so Data must be set; neither
        /// branch fills _eigenValues or _covariance.
        /// </summary>
        private void ComputeBasisSVD()
        {
            NormalizeData();

            if (_useBlueBit)            
            {
                // Bluebit needs samples as rows, so the transposed _dataNorm is flipped back; the
                // right singular vectors (columns of V) then become basis rows.
                Matrix M = new Matrix(_sampleCount, _sampleLength);
                for (int i = 0; i < _sampleLength; i++)
			    {
			        for (int j = 0; j < _sampleCount; j++)
	                {
                        M[j, i] = _dataNorm[i][j];
	                }
			    }
                Bluebit.MatrixLibrary.SVD svd = new Bluebit.MatrixLibrary.SVD(M);
                M.Dispose();
                M = null;
                Matrix V = svd.V;
                svd.Dispose();
                svd = null;

                _basis = new double[_sampleLength][];
                for (int i = 0; i < _sampleLength; i++)
                {
                    _basis[i] = new double[_sampleLength];
                    for (int j = 0; j < _sampleLength; j++)
                    {
                        _basis[i][j] = V[j, i];
                    }
                }
                V.Dispose();
                V = null;
            }
            else
            {

            // Here _dataNorm is features × samples, so its left singular vectors span feature
            // space; column i becomes basis row i.
            if (method == PCAMethod.SVD)
            {
                MathNet.Numerics.LinearAlgebra.SingularValueDecomposition svd;
                svd = new MathNet.Numerics.LinearAlgebra.SingularValueDecomposition(
                    new MathNet.Numerics.LinearAlgebra.Matrix(_dataNorm));
                MathNet.Numerics.LinearAlgebra.Matrix eigenVectors = svd.LeftSingularVectors; 

                _basis = new double[_sampleLength][];
                for (int i = 0; i < _basis.Length; i++)
                {
                    _basis[i] = new double[_sampleLength];
                    for (int j = 0; j < _basis[i].Length; j++)
                    {
                        _basis[i][j] = eigenVectors[j, i];
                    }
                }
            }

            else
            {
                // Copies _dataNorm into a rectangular array for the SVD routine and copies column
                // i of the returned ut into basis row i.
                var inRow = new double[_sampleLength, _sampleCount];
                for (int i = 0; i < _sampleCount; i++)
                    for (int j = 0; j < _sampleLength; j++)
                        inRow[j, i] = _dataNorm[j][i];
                int rows = _sampleLength;
                int cols = _sampleCount;
                double[] diag = null;
                double[,] ut = null;
                double[,] v = null;
                Jaldefen.Fennonia.SVD.NewSVD.RMatrixSVD(inRow, rows, cols, 1, 0, 2,
                    ref diag, ref ut, ref v);

                _basis = new double[_sampleLength][];
                for (int i = 0; i < _sampleLength; i++)
                {
                    _basis[i] = new double[_sampleLength];
                    for (int j = 0; j < _basis[i].Length; j++)
                    {
                        _basis[i][j] = ut[j, i];
                    }
                }
            }
            }
        }

        /// <summary>
        /// Runs NormalizeData first, so _means is refreshed whenever the covariance is recomputed.
        /// </summary>
        public void ComputeCovariance()
        {
            NormalizeData();
            if (_useBlueBit)
            {
                ComputeCovarianceBluebit();
            }
            else
            {
                _covariance=new double[_sampleLength][];
                for (int i = 0; i < _sampleLength; i++)
                {
                    _covariance[i] = new double[_sampleLength];
                }

                // Hands ComputeRow and the range 0.._sampleLength to ThreadedExecution; the arrays
                // are allocated beforehand so that the row work only writes into them.
                var executor = new ThreadedExecution(0, _sampleLength, this.ComputeRow);
                executor.Execute();
            }

            // Dropping the centered data frees memory, but DataCentered returns null afterward.
            _dataNorm = null;            
        }

        /// <summary>
        /// Forms A·Aᵀ with A as features × samples, giving the same unscaled sums of products as
        /// the MathNet path, and stores the result in _covarianceBB.
        /// </summary>
        private void ComputeCovarianceBluebit()
        {
            Matrix A = new Matrix(_sampleLength, _sampleCount);
            for (int i = 0; i < _sampleLength; i++)
			{
			    for (int j = 0; j < _sampleCount; j++)
                {
                    A[i, j] = _dataNorm[i][j];
	            }
			}
            Matrix B = A.Transpose();
            _covarianceBB = A * B;
            A.Dispose();
            A = null;
            B.Dispose();
            B = null;
        }


        #endregion


        #region Public methods
        /// <summary>
        /// Any method other than EVD takes the SVD path, including SVD2.
        /// </summary>
        public void ComputeBasis()
        {
            if (method == PCAMethod.EVD)
            {
                ComputeBasisEVD();
            }
            else
            {
                ComputeBasisSVD();
            }

        }

        /// <summary>
        /// Each coefficient is the dot product of a basis row with the sample (minus the means when
        /// SubtractMean is on). For example, basis row (0.6, 0.8), means (1, 1) and vector (2, 3)
        /// give 0.6·1 + 0.8·2 = 2.2. numCoefs must not exceed the number of basis rows.
        /// </summary>
        public double[] GetCoefs(double[] vector, int numCoefs)
        {
            double[] coefs = new double[numCoefs];
            int count = vector.Length;
            if (_subtractMean)
            {
                for (int i = 0; i < numCoefs; i++)
                {
                    for (int j = 0; j < count; j++)
                        coefs[i] += _basis[i][j] * (vector[j] - _means[j]);
                }
            }
            else
            {
                for (int i = 0; i < numCoefs; i++)
                {
                    for (int j = 0; j < count; j++)
                        coefs[i] += _basis[i][j] * vector[j];
                }
            }
            return coefs;
        }

        /// <summary>
        /// Requests as many coefficients as the vector has entries, so the basis needs at least
        /// that many rows.
        /// </summary>
        public double[] GetCoefs(double[] vector)
        {
            return GetCoefs(vector, vector.Length);
        }

        /// <summary>
        /// Same projection as GetCoefs but for one basis row only, without allocating an array.
        /// </summary>
        public double GetCoef(double[] vector, int coefIndex)
        {
            double result = 0;
            if (_subtractMean)
            {
                for (int i = 0; i < vector.Length; i++)
                    result += _basis[coefIndex][i] * (vector[i] - _means[i]);
            }            
            else
            {
                for (int i = 0; i < vector.Length; i++)
                    result += _basis[coefIndex][i] * vector[i];
            }
            return result;
        }

        /// <summary>
        /// Sums encoded[i] times basis row i over the given coefficients, then adds the means back.
        /// Fewer coefficients than features gives the truncated reconstruction, e.g. a single
        /// coefficient 2.2 on row (0.6, 0.8) plus means (1, 1) gives (2.32, 2.76).
        /// </summary>
        public double[] Decode(double[] encoded)
        {
            double[] decoded = new double[_sampleLength];

            for (int i = 0; i < encoded.Length; i++)
            {
                for (int j = 0; j < _sampleLength; j++)
                {
                        decoded[j] += _basis[i][j] * encoded[i];
                }
            }

            if (_subtractMean)
            {
                for (int i = 0; i < _sampleLength; i++)
                {
                    decoded[i] += _means[i];
                }
            }
            return decoded;
        }


        /// <summary>
        /// Deep-copies the basis and means, so later in-place quantization by the encoders can be
        /// undone with RestoreBasis.
        /// </summary>
        public void BackupBasis()
        {
            _basisBackup = new double[_basis.Length][];
            for (int i = 0; i < _basis.Length; i++)
			{
			    _basisBackup[i] = new double[_basis[i].Length];
                for (int j = 0; j < _basis[i].Length; j++)
			    {
			        _basisBackup[i][j] = _basis[i][j];
			    }
			}

            _meanBackup = new double[_means.Length];
            for (int i = 0; i < _means.Length; i ++)
                _meanBackup[i] = _means[i];
        }

        /// <summary>
        /// Allocates new rows only when the backup has more rows than the current basis; otherwise
        /// it copies into the existing arrays, and _means is always overwritten in place, so it
        /// must have the backup's length.
        /// </summary>
        public void RestoreBasis()
        {
            if (_basisBackup.Length > _basis.Length)
            {
                _basis = new double[_basisBackup.Length][];
                for (int i = 0; i < _basis.Length; i++)
                    _basis[i] = new double[_basisBackup[i].Length];                
            }
            for (int i = 0; i < _basis.Length; i++)
            {
                for (int j = 0; j < _basis[i].Length; j++)
                {
                    _basis[i][j] = _basisBackup[i][j];
                }
            }

            for (int i = 0; i < _means.Length; i++)
                _means[i] = _meanBackup[i];
            
        }

        /// <summary>
        /// Deep copy; _covariance must be non-null.
        /// </summary>
        public void BackupCovariance()
        {
            _covarBackup = new double[_covariance.Length][];
            for (int i = 0; i < _covariance.Length; i++)
            {
                _covarBackup[i] = new double[_covariance[i].Length];
                for (int j = 0; j < _covariance[i].Length; j++)
                {
                    _covarBackup[i][j] = _covariance[i][j];
                }
            }
        }

        /// <summary>
        /// Writes back into the existing covariance arrays, so they must still have the backed-up
        /// shape.
        /// </summary>
        public void RestoreCovariance()
        {
            for (int i = 0; i < _covariance.Length; i++)
            {
                for (int j = 0; j < _covariance[i].Length; j++)
                {
                    _covariance[i][j] = _covarBackup[i][j];
                }
            }
        }

        /// <summary>
        /// One matrix row per line with space-separated values (including a trailing space),
        /// formatted with the current culture; an existing file is overwritten.
        /// </summary>
        public void ExportMatrix(double[][] matrix, string fileName)
        {
            using (StreamWriter sw = new StreamWriter(fileName))
            {
                for (int i = 0; i < matrix.Length; i++)
                {
                    string s = "";
                    for (int j = 0; j < matrix[i].Length; j++)
                    {
                        s = s + matrix[i][j].ToString() + " ";
                    }
                    sw.WriteLine(s);
                }
            }
        }

        /// <summary>
        /// Writes the feature count and component count, then one line per feature holding its mean
        /// followed by that feature's entry in each of the first count components, i.e. the basis
        /// transposed.
        /// </summary>
        public void ExportBasis(int count, string fileName)
        {
            using (StreamWriter sw = new StreamWriter(fileName))
            {
                sw.WriteLine(_basis[0].Length);
                sw.WriteLine(count);
                for (int j = 0; j < _basis[0].Length; j++)
                {
                    int c = j;                    
                    string s = _means[c].ToString() + " ";
                    for (int i = 0; i < count; i++)
                    {
                        s = s + _basis[i][c].ToString() + " ";
                    }
                    sw.WriteLine(s);
                }
                sw.WriteLine();
            }
        }

        /// <summary>
        /// Gram–Schmidt over the first count rows. Each earlier, already-normalized row is
        /// projected out of row i one at a time using the partly reduced row, and row i is then
        /// scaled to unit length.
        /// </summary>
        public void RenormalizeBasis(int count)
        {
            Normalize(_basis[0]);
            for (int i = 1; i < count; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    SubtractProjection(_basis[j], _basis[i]);
                }
                Normalize(_basis[i]);
            }
        }

        /// <summary>
        /// Euclidean distance between the vector and its reconstruction from the first numCoefs
        /// coefficients; for example, an error of (0.3, 0.4) gives 0.5.
        /// </summary>
        public double EncodingError(double[] vector, int numCoefs)
        {
            double[] decoded = Decode(GetCoefs(vector, numCoefs));
            double sum=0;
            double x;
            for (int i = 0; i < vector.Length; i++)
            {
                x = vector[i] - decoded[i];
                sum += x * x;
            }
            sum = Math.Sqrt(sum);
            return sum;
        }

		/// <summary>
		/// Fits one linear predictor of the given order shared by the first count components,
		/// writes a header and Huffman-codes the quantized values. Without a target it returns an
		/// estimated size in bits; with one it returns the bytes added.
		/// </summary>
		public double EncodeBasisUni(int count, int order, double delta, Stream target)
		{
			Dictionary<int, int> distr = new Dictionary<int, int>();
			int numx = 0;
			int numcols=_basis[0].Length-order;
			MathNet.Numerics.LinearAlgebra.Matrix M = new MathNet.Numerics.LinearAlgebra.Matrix(numcols * count, order);
			MathNet.Numerics.LinearAlgebra.Matrix B = new MathNet.Numerics.LinearAlgebra.Matrix(numcols * count, 1);
			int[] quantized=new int[count*_basis[0].Length];

            // Each least-squares row predicts _basis[k][i+order] from the order values before it,
            // so S[j] weights the value order-j positions back.
            for (int k = 0; k < count; k++)
            {
				for (int i = 0; i < numcols; i++)
				{
					B[i + numcols * k, 0] = _basis[k][i+order];
					for (int j = 0; j < order; j++)
						M[i + numcols * k, j] = _basis[k][i + j];
				}
            }

            MathNet.Numerics.LinearAlgebra.Matrix S = M.Solve(B);

            int bytes = 0;
			BinaryWriter bw=null;
			// Header: order byte, count and length as UInt16, each mean as a float, delta, then
			// the order predictor coefficients as doubles.
			if(target!=null)
			{
			bytes = (int)target.Length;
			bw = new BinaryWriter(target);
			bw.Write((byte)order);
			bw.Write((UInt16)count);
			bw.Write((UInt16)_basis[0].Length);
			
            for (int k = 0; k < _basis[0].Length; k++)
                bw.Write((float)_means[k]);
			bw.Write(delta);

            for (int i = 0; i < order; i++)
            {
                bw.Write(S[i, 0]);
            }
			}

            // The first order entries of each component are rounded to multiples of delta; the
            // following entries are predicted from the already-reconstructed ones, so prediction
            // uses the values a decoder would have.
            for (int k = 0; k < count; k++) 
			{
				for (int j = 0; j < order; j++)
				{
					quantized[k * _basis[0].Length + j] = (int)Math.Round(_basis[k][j] / delta);
					_basis[k][j] = delta * quantized[k * _basis[0].Length + j];
				}

				for (int i = order; i < _basis[0].Length - 1; i++)
				{
					double pred=0;
					for (int j = 1; j <= order; j++)
						pred += S[order-j, 0] * _basis[k][i - j];

					double err = _basis[k][i] - pred;
					// The cast truncates toward zero: an error of 0.37 with delta 0.1 gives q = 3
					// and a stored value of pred + 0.3; -0.37 gives -3.
					int q = (int)(err / delta);
					quantized[k * _basis[0].Length + i] = q;
					if (distr.ContainsKey(q))
						distr[q]++;
					else distr[q] = 1;
					numx++;
					_basis[k][i] = pred + q * delta;
				}
			}

			// First-order entropy in bits per symbol of the residual histogram; residual 0
			// occurring in half the cases contributes 0.5 bits.
			double entropy = 0;
            foreach (var q in distr.Keys)
            {
				double prob=(double)distr[q]/(double)numx;
				entropy+=prob*Math.Log(prob, 2);
            }
			entropy = -entropy;



			// The estimate counts entropy-coded residual bits plus 64 bits per predictor term for
			// each component and for the shared coefficients.
			double size = numx * entropy + count * order *64 + order * 64;

			if(target!=null)
			{
				HuffmanCoder.encode(quantized, target, 1, true);
				return target.Length - bytes;
			}
			else return size;


        }

        /// <summary>
        /// Uses order 3, predictor 1 and no delta curve, with step sizes taken from the data's own
        /// coefficients.
        /// </summary>
        public double EncodeBasisCobra(Stream target, int count, double delta)
        {
            double[] sums = GetSums(count);
            return EncodeBasisCobra(count, 3, delta, target, sums, _data.Length, 1, false);
        }

		/// <summary>
		/// Same as above, with coefficient magnitudes taken from precomputed coefficients instead
		/// of projecting _data.
		/// </summary>
		public double EncodeBasisCobra(Stream target, int count, double delta, double[][] coefs)
		{
			double[] sums = GetSums(coefs);
			return EncodeBasisCobra(count, 3, delta, target, sums, _data.Length, 1, false);
		}


        /// <summary>
        /// Chooses between the stride-3 and stride-1 coders and uses delta as the step for the
        /// means as well.
        /// </summary>
        public double EncodeBasisCobra(int count, int order, double delta, Stream target, double[] sums, int pointCount, 
            int predictor, bool approximateQuantizations)
        {
            if (use1DPrediction)
                return EncodeBasisCobra1D(count, order, delta, target, sums, pointCount, predictor, delta, approximateQuantizations);
            else
                return EncodeBasisCobra(count, order, delta, target, sums, pointCount, predictor, delta, approximateQuantizations);
        }

        /// <summary>
        /// Always enables the fitted delta curve.
        /// </summary>
        public double EncodeBasisCobra(int count, int order, double delta, Stream target, double[] sums, int pointCount, int predictor)
        {
            return EncodeBasisCobra(count, order, delta, target, sums, pointCount, predictor, delta, true);
        }

        /// <summary>
        /// Stride-3 predictive coder for means and basis. Means and all count components are
        /// quantized with closed-loop prediction along each of three interleaved channels, then
        /// arithmetic-coded. Both _means and _basis are overwritten with the values a decoder
        /// rebuilds. The header layout must match DecodeBasisCobra.
        /// </summary>
        public double EncodeBasisCobra(int count, int order, double delta, Stream target, double[] sums, int pointCount, 
            int predictor, double coefDelta, bool approximateQuantizations)
        {
            double scale=Math.Sqrt(1.0/((double)_basis[0].Length));
            double sumtotal=0;
            for (int i = 0; i < sums.Length; i++)
            {
                sumtotal += sums[i];
            }
            // Components with larger average coefficients get finer steps. With sums {6, 3, 1} and
            // delta 0.01 the steps are 0.01/0.6 ≈ 0.0167, 0.0333 and 0.1; sums must have at least
            // count entries.
            double[] mydeltas = new double[count];
            double des = delta;
            for (int i = 0; i < count; i++)
            {
                mydeltas[i] = des / (sums[i] / sumtotal);
            }

			//approximate quantizations
			double A=0;
			double B=0;
			double C=0;
			// With more than five components, log(step) is fitted against log(i+1) over the first
			// count/2 components, and every step is replaced by A·(i+1)^B + C. Only these three
			// numbers are then written, and the decoder rebuilds the same curve.
			if(approximateQuantizations)
			{
				int fraction = 2;
				if (count > 5)
				{
					MathNet.Numerics.LinearAlgebra.Matrix M = new MathNet.Numerics.LinearAlgebra.Matrix(count / fraction, 2);
					MathNet.Numerics.LinearAlgebra.Matrix Md = new MathNet.Numerics.LinearAlgebra.Matrix(count / fraction, 1);
					for (int i = 0; i < count / fraction; i++)
					{
						M[i, 0] = 1;
						M[i, 1] = Math.Log(i + 1);
						Md[i, 0] = Math.Log(mydeltas[i]);
					}
					MathNet.Numerics.LinearAlgebra.Matrix Sol = M.Solve(Md);
					A = Math.Exp(Sol[0, 0]);
					B = Sol[1, 0];
					// Chosen so that the curve passes through the first step exactly: at i = 0,
					// 1^B·A + C = A + C = mydeltas[0].
					C = mydeltas[0] - A;

					for (int i = 0; i < count; i++)
					{
						if (predictor == 3)
						{
							mydeltas[i] = des / sums[3];
							A = mydeltas[i]; B = 0; C = 0; // so the written fit gives this delta
						}
						else
						{
							mydeltas[i] = Math.Pow(i + 1, B) * A + C;
						}
					}
				}
			}

            // Caps every step at 10000 times the first; DecodeBasisCobra applies the same cap to
            // curve-derived steps.
            double emax = 10000;
            for (int i = 0; i < count; i++)
            {
                if (mydeltas[i] > emax * mydeltas[0])
                    mydeltas[i] = emax * mydeltas[0];
            }

            //lossless coef
            double losslessCoef = (scale*coefDelta + mydeltas[0] * sums[0] + coefDelta*mydeltas[0])/ (1);

            Dictionary<int, int> distr = new Dictionary<int, int>();

            MathNet.Numerics.LinearAlgebra.Matrix S = null;
            // Least-squares predictor over all components in which S[j] weights the same-channel
            // value 3(j+1) positions back; it is fitted on the unquantized basis and is not
            // written to the stream.
            if (predictor == 0)
            {
                int rows = _basis[0].Length - order * 3;
                int total = (_basis[0].Length - order * 3) * count;
                MathNet.Numerics.LinearAlgebra.Matrix M = new MathNet.Numerics.LinearAlgebra.Matrix(total, order);
                MathNet.Numerics.LinearAlgebra.Matrix Mc = new MathNet.Numerics.LinearAlgebra.Matrix(total, 1);
                for (int k = 0; k < count; k++)
                {
                    for (int i = 0; i < rows; i++)
                    {
                        int row = k * rows + i;
                        Mc[row, 0] = _basis[k][i + order * 3];
                        for (int j = 0; j < order; j++)
                            M[row, j] = _basis[k][i + order * 3 - (j + 1) * 3];
                    }
                }
                S = M.Solve(Mc);
            }

            int bytes = 0;
            BinaryWriter bw=null ;

			// Header: order byte, count and length as UInt16, then either B, A, C or every step as
			// a double, then the means step. DecodeBasisCobra reads it in this order.
			if(target!=null)
            {
                bytes = (int)target.Length;
                bw = new BinaryWriter(target);
                bw.Write((byte)order);
                bw.Write((UInt16)count);
                bw.Write((UInt16)_basis[0].Length);
				if(count>5 && approximateQuantizations)
				{
					bw.Write(B);
					bw.Write(A);
					bw.Write(C);
				}
				else
				{
					for (int i = 0; i < mydeltas.Length; i++)
					{
						bw.Write(mydeltas[i]);
					}
				}
                bw.Write(losslessCoef);
            }

            List<int> output = new List<int>();

            // The first order·3 means are rounded outright; each later mean is predicted from
            // means 3, 6, … positions back, which have already been reconstructed.
            if (!useLaplaceMean)
            {
                for (int i = 0; i < order * 3; i++)
                {
                    output.Add((int)Math.Round(_means[i] / losslessCoef));
                    _means[i] = output[output.Count - 1] * losslessCoef;
                }

                for (int i = order * 3; i < _basis[0].Length; i++)
                {
                    double pred = 0;
                    if (predictor == 0)
                    {
                        for (int j = 1; j <= order; j++)
                            pred += S[j - 1, 0] * _means[i - j * 3];
                    }
                    else if (predictor == 1)
                    {
                        // Binomial extrapolation along the channel: order 2 is linear, order 3
                        // quadratic, order 4 cubic. For same-channel values 1, 2, 4 the order-3
                        // prediction is 3·4 − 3·2 + 1 = 7. Other orders leave pred at 0, so the
                        // residual is the raw value.
                        if (order == 2)
                        {
                            pred = _means[i - 3] * 2 - _means[i - 6];

                        }
                        else if (order == 3)
                            pred = _means[i - 3] * 3 - _means[i - 6] * 3 + _means[i - 9];
                        else if (order == 4)
                            pred = _means[i - 3] * 4 - _means[i - 6] * 6 + _means[i - 9] * 4 - _means[i - 12];
                        else if (order == 1)
                            pred = _means[i - 3];
                    }
                    double err = _means[i] - pred;
                    // Residuals are truncated toward zero and the mean is replaced by pred +
                    // q·step, so following predictions use decoded values.
                    int q = (int)(err / losslessCoef);
                    output.Add(q);
                    _means[i] = pred + q * losslessCoef;
                }
            }
            else
            {
                // Rounds only the first half of the means and emits nothing for the rest.
                output.Add((int)Math.Round(_means[0] / losslessCoef));
                _means[0] = output[output.Count - 1] * losslessCoef;
                for (int i = 1; i < _means.Length / 2; i++)
                {
                    output.Add((int)Math.Round(_means[i] / losslessCoef));
                    _means[i] = output[output.Count - 1] * losslessCoef;
                }
            }

            // For each component, the first order·3 values are rounded with that component's step
            // and the rest are coded as residuals, exactly as for the means.
            for (int k = 0; k < count; k++)
            {
                for (int j = 0; j < order * 3; j++)
                {
                    output.Add((int)Math.Round(_basis[k][j] / mydeltas[k]));
                    _basis[k][j] = output[output.Count - 1] * mydeltas[k];
                }
                for (int i = order * 3; i < _basis[0].Length; i++)
                {
                    double pred = 0;

                    if (predictor == 0)
                    {
                        for (int j = 1; j <= order; j++)
                            pred += S[j - 1, 0] * _basis[k][i - j * 3];
                    }
                    else if (predictor == 1)
                    {

                        if (order == 2)
                        {
                            pred = _basis[k][i - 3] * 2 - _basis[k][i - 6];
                        }
                        else if (order == 3)
                        {
                            pred = _basis[k][i - 3] * 3 - _basis[k][i - 6] * 3 + _basis[k][i - 9];
                        }
                        else if (order == 4)
                            pred = _basis[k][i - 3] * 4 - _basis[k][i - 6] * 6 + _basis[k][i - 9] * 4 - _basis[k][i - 12];
                        else if (order == 1)
                        {
                            pred = _basis[k][i - 3];
                        }

                    }
                    else if (predictor == 2)
                    {
                        // Fits a quadratic at x = 0..order-1 through the last order same-channel
                        // values and evaluates it at x = order; with order 3 the fit is exact and
                        // gives the same value as predictor 1's order-3 formula.
                        MathNet.Numerics.LinearAlgebra.Matrix M = new MathNet.Numerics.LinearAlgebra.Matrix(order, 3);
                        MathNet.Numerics.LinearAlgebra.Matrix Mc = new MathNet.Numerics.LinearAlgebra.Matrix(order, 1);
                        for (int j = 0; j < order; j++)
                        {
                            M[j, 0] = Math.Pow((double)j, 2);
                            M[j, 1] = Math.Pow((double)j, 1);
                            M[j, 2] = 1;
                            Mc[j, 0] = _basis[k][i - (order - j) * 3];
                        }
                        MathNet.Numerics.LinearAlgebra.Matrix fit = M.Solve(Mc);
                        pred = Math.Pow(order, 2) * fit[0, 0] + Math.Pow(order, 1) * fit[1, 0] + Math.Pow(order, 0) * fit[2, 0];
                    }

                    double err = _basis[k][i] - pred;
                    int q = (int)(err / mydeltas[k]);
                    output.Add(q);
                    _basis[k][i] = pred + q * mydeltas[k];
                }
			
            }



            // Counts how often each output symbol occurs for the entropy estimate; the arithmetic
            // coder itself is given the raw symbols.
            foreach (var item in output)
            {
                if (distr.ContainsKey(item))
                    distr[item]++;
                else
                {
                    distr[item] = 1;
                }
            }

            int numx = output.Count;

            double entropy = 0;
            foreach (var q in distr.Keys)
            {
                double prob = (double)distr[q] / (double)numx;
                entropy += prob * Math.Log(prob, 2);
            }
            entropy = -entropy;



            // Returns the bytes added to target, or, without a target, the estimated bits (entropy
            // bits plus 64 per predictor term).
            double size = numx * entropy + count * order * 64 + order * 64;
            if (target != null)
            {
                ArithCoder.encode(output.ToArray(), target);
                return target.Length - bytes;
            }
            else
                return size;
        }

        /// <summary>
        /// Stride-1 twin of EncodeBasisCobra: prediction runs along consecutive entries instead of
        /// every third, and the means are always coded predictively.
        /// </summary>
        public double EncodeBasisCobra1D(int count, int order, double delta, Stream target, double[] sums, int pointCount, 
            int predictor, double coefDelta, bool approximateQuantizations)
        {
            double scale = Math.Sqrt(1.0 / ((double)_basis[0].Length));
            double sumtotal = 0;
            for (int i = 0; i < sums.Length; i++)
            {
                sumtotal += sums[i];
            }
            double[] mydeltas = new double[count];
            double des = delta;
            for (int i = 0; i < count; i++)
            {
                mydeltas[i] = des / (sums[i] / sumtotal);
            }

            //approximate quantizations
            double A = 0;
            double B = 0;
            double C = 0;
            if (approximateQuantizations)
            {
                int fraction = 2;
                if (count > 5)
                {
                    MathNet.Numerics.LinearAlgebra.Matrix M = new MathNet.Numerics.LinearAlgebra.Matrix(count / fraction, 2);
                    MathNet.Numerics.LinearAlgebra.Matrix Md = new MathNet.Numerics.LinearAlgebra.Matrix(count / fraction, 1);
                    for (int i = 0; i < count / fraction; i++)
                    {
                        M[i, 0] = 1;
                        M[i, 1] = Math.Log(i + 1);
                        Md[i, 0] = Math.Log(mydeltas[i]);
                    }
                    MathNet.Numerics.LinearAlgebra.Matrix Sol = M.Solve(Md);
                    A = Math.Exp(Sol[0, 0]);
                    B = Sol[1, 0];
                    C = mydeltas[0] - A;

                    for (int i = 0; i < count; i++)
                    {
                        if (predictor == 3)
                        {
                            mydeltas[i] = des / sums[3];
                            A = mydeltas[i]; B = 0; C = 0; // so the written fit gives this delta
                        }
                        else
                        {
                            mydeltas[i] = Math.Pow(i + 1, B) * A + C;
                        }
                    }
                }
            }

            double emax = 10000;
            for (int i = 0; i < count; i++)
            {
                if (mydeltas[i] > emax * mydeltas[0])
                    mydeltas[i] = emax * mydeltas[0];
            }

            // The means step here is the first component step times the number of means, e.g.
            // 0.0167 × 300 ≈ 5.
            double losslessCoef = mydeltas[0] * Means.Length;

            

            Dictionary<int, int> distr = new Dictionary<int, int>();

            MathNet.Numerics.LinearAlgebra.Matrix S = null;
            if (predictor == 0)
            {
                int rows = _basis[0].Length - order * 3;
                int total = (_basis[0].Length - order * 3) * count;
                MathNet.Numerics.LinearAlgebra.Matrix M = new MathNet.Numerics.LinearAlgebra.Matrix(total, order);
                MathNet.Numerics.LinearAlgebra.Matrix Mc = new MathNet.Numerics.LinearAlgebra.Matrix(total, 1);
                for (int k = 0; k < count; k++)
                {
                    for (int i = 0; i < rows; i++)
                    {
                        int row = k * rows + i;
                        Mc[row, 0] = _basis[k][i + order * 3];
                        for (int j = 0; j < order; j++)
                            M[row, j] = _basis[k][i + order * 3 - (j + 1) * 3];
                    }
                }
                S = M.Solve(Mc);
            }

            int bytes = 0;
            BinaryWriter bw = null;

			if(target!=null)
            {
                bytes = (int)target.Length;
                bw = new BinaryWriter(target);
                bw.Write((byte)order);
                bw.Write((UInt16)count);
                bw.Write((UInt16)_basis[0].Length);
				if(count>5 && approximateQuantizations)
				{
					bw.Write(B);
					bw.Write(A);
					bw.Write(C);
				}
				else
				{
					for (int i = 0; i < mydeltas.Length; i++)
					{
						bw.Write(mydeltas[i]);
					}
				}
                bw.Write(losslessCoef);
            }

            List<int> output = new List<int>();

            // The first order means are rounded directly, and each later mean is predicted from
            // the order means just before it.
            for (int i = 0; i < order; i++)
            {
                output.Add((int)Math.Round(_means[i] / losslessCoef));
                _means[i] = output[output.Count - 1] * losslessCoef;
            }

            for (int i = order; i < _basis[0].Length; i++)
            {
                double pred = 0;
                if (predictor == 0)
                {
                    for (int j = 1; j <= order; j++)
                        pred += S[j - 1, 0] * _means[i - j];
                }
                else if (predictor == 1)
                {
                    if (order == 2)
                    {
                        pred = _means[i - 1] * 2 - _means[i - 2];

                    }
                    else if (order == 3)
                        pred = _means[i - 1] * 3 - _means[i - 2] * 3 + _means[i - 3];
                    else if (order == 4)
                        pred = _means[i - 1] * 4 - _means[i - 2] * 6 + _means[i - 3] * 4 - _means[i - 4];
                    else if (order == 1)
                        pred = _means[i - 1];
                }
 
                double err = _means[i] - pred;
                int q = (int)(err / losslessCoef);
                output.Add(q);
                _means[i] = pred + q * losslessCoef;
            }

            for (int k = 0; k < count; k++)
            {
                for (int j = 0; j < order; j++)
                {
                    output.Add((int)Math.Round(_basis[k][j] / mydeltas[k]));
                    _basis[k][j] = output[output.Count - 1] * mydeltas[k];
                }
                for (int i = order; i < _basis[0].Length; i++)
                {
                    double pred = 0;

                    if (predictor == 0)
                    {
                        for (int j = 1; j <= order; j++)
                            pred += S[j - 1, 0] * _basis[k][i - j];
                    }
                    else if (predictor == 1)
                    {

                        if (order == 2)
                        {
                            pred = _basis[k][i - 1] * 2 - _basis[k][i - 2];
                        }
                        else if (order == 3)
                        {
                            pred = _basis[k][i - 1] * 3 - _basis[k][i - 2] * 3 + _basis[k][i - 3];
                        }
                        else if (order == 4)
                            pred = _basis[k][i - 1] * 4 - _basis[k][i - 2] * 6 + _basis[k][i - 3] * 4 - _basis[k][i - 4];
                        else if (order == 1)
                        {
                            pred = _basis[k][i - 1];
                        }

                    }
                    else if (predictor == 2)
                    {
                        MathNet.Numerics.LinearAlgebra.Matrix M = new MathNet.Numerics.LinearAlgebra.Matrix(order, 3);
                        MathNet.Numerics.LinearAlgebra.Matrix Mc = new MathNet.Numerics.LinearAlgebra.Matrix(order, 1);
                        for (int j = 0; j < order; j++)
                        {
                            M[j, 0] = Math.Pow((double)j, 2);
                            M[j, 1] = Math.Pow((double)j, 1);
                            M[j, 2] = 1;
                            Mc[j, 0] = _basis[k][i - (order - j)];
                        }
                        MathNet.Numerics.LinearAlgebra.Matrix fit = M.Solve(Mc);
                        pred = Math.Pow(order, 2) * fit[0, 0] + Math.Pow(order, 1) * fit[1, 0] + Math.Pow(order, 0) * fit[2, 0];
                    }

                    double err = _basis[k][i] - pred;
                    int q = (int)(err / mydeltas[k]);
                    output.Add(q);
                    _basis[k][i] = pred + q * mydeltas[k];
                }
			
            }

            foreach (var item in output)
            {
                if (distr.ContainsKey(item))
                    distr[item]++;
                else
                {
                    distr[item] = 1;
                }
            }

            int numx = output.Count;

            double entropy = 0;
            foreach (var q in distr.Keys)
            {
                double prob = (double)distr[q] / (double)numx;
                entropy += prob * Math.Log(prob, 2);
            }
            entropy = -entropy;



            double size = numx * entropy + count * order * 64 + order * 64;
            if (target != null)
            {
                ArithCoder.encode(output.ToArray(), target);
                return target.Length - bytes;
            }
            else
                return size;
        }

        /// <summary>
        /// Reads the Cobra header, rebuilds the step sizes, then decodes the means and count basis
        /// rows in the order they were emitted. approximateQuantizations and use1DPrediction must
        /// match what the encoder used. _basis, _means and _sampleLength are replaced.
        /// </summary>
        public void DecodeBasisCobra(Stream source, bool approximateQuantizations)
        {
            BinaryReader br = new BinaryReader(source);
            int order = br.ReadByte();
            int count = br.ReadUInt16();
            int features = br.ReadUInt16();
            double[] mydeltas = new double[count];

			// With more than five components and the curve on, the three curve parameters are read
			// in the encoder's B, A, C order and the steps are regenerated.
			if(count>5 && approximateQuantizations)
			{
			double B = br.ReadDouble();
			double A = br.ReadDouble();
			double C = br.ReadDouble();
			for(int i=0;i<count;i++)
			{
			mydeltas[i]=Math.Pow(i + 1, B) * A + C;
			if (mydeltas[i] > 10000 * mydeltas[0]) mydeltas[i] = 10000 * mydeltas[0]; // as the encoder limits them
			}
			}
			else
			{
			for (int i = 0; i < count; i++)
			{
				mydeltas[i] = br.ReadDouble();
			}
			}
            double losslessCoef = br.ReadDouble();

            // Features sets _sampleLength, so Decode and GetCoefs work on the decoded basis
            // without any sample data.
            _sampleLength = features;
            _means = new double[features];
            _basis = new double[count][];
            for (int i = 0; i < count; i++)
            {
                _basis[i] = new double[features];
            }

            int[] quantized = ArithCoder.decode(source);

            int a = 0;
            int residual;
            double extrapolated;
            int s = use1DPrediction ? 1 : 3; // EncodeBasisCobra1D extrapolates along the values, the other one along each coordinate
            // Leading means are plain multiples of the means step, matching the encoder's rounded
            // values.
            for (int i = 0; i < order * s; i++)
            {
                _means[i] = quantized[a] * losslessCoef;
                a++;
            }
            // Extrapolates with the same binomial formulas as predictor 1 of the encoders and adds
            // residual·step; orders outside 1–4 extrapolate 0.
            for (int i = order * s; i < _basis[0].Length; i++)
            {
                extrapolated = 0;
                if (order == 2)
                {
                    extrapolated = _means[i - s] * 2 - _means[i - 2 * s];

                }
                else if (order == 3)
                    extrapolated = _means[i - s] * 3 - _means[i - 2 * s] * 3 + _means[i - 3 * s];
                else if (order == 4)
                    extrapolated = _means[i - s] * 4 - _means[i - 2 * s] * 6 + _means[i - 3 * s] * 4 - _means[i - 4 * s];
                else if (order == 1)
                    extrapolated = _means[i - s];

                residual = quantized[a];
                a++;
                _means[i] = extrapolated + residual * losslessCoef;
            }


            // Each component restarts with order·s directly quantized values and then takes
            // predicted residuals, consuming the symbol stream in the encoder's order.
            for (int k = 0; k < count; k++)
            {
                for (int i = 0; i < order * s; i++)
                {
                    _basis[k][i] = quantized[a] * mydeltas[k];
                    a++;
                }
                for (int i = order * s; i < _basis[0].Length; i++)
                {
                    extrapolated = 0;
                    if (order == 2)
                    {
                        extrapolated = _basis[k][i - s] * 2 - _basis[k][i - 2 * s];

                    }
                    else if (order == 3)
                    {
                        extrapolated = _basis[k][i - s] * 3 - _basis[k][i - 2 * s] * 3 + _basis[k][i - 3 * s];

                    }
                    else if (order == 4)
                        extrapolated = _basis[k][i - s] * 4 - _basis[k][i - 2 * s] * 6 + _basis[k][i - 3 * s] * 4 - _basis[k][i - 4 * s];
                    else if (order == 1)
                        extrapolated = _basis[k][i - s];

                    residual = quantized[a];
                    a++;
                    _basis[k][i] = extrapolated + residual * mydeltas[k];
                }
            }

            
        }

		

		/// <summary>
		/// Codes each channel of each component through a difference operator with anchors,
		/// quantizes the result, and rebuilds the channel by least squares, overwriting _basis with
		/// that reconstruction. Afterwards it writes count and length as Int32 values plus the
		/// steps, then the arithmetic-coded symbols, and returns the bytes added.
		/// </summary>
		public int EncodeBasisLaplacian(int count, double[] sums, double delta, Stream target, int anchorStride)
		{
			if(sums==null)
			{
				sums=GetSums(count);
			}
			
			double scale=Math.Sqrt(1.0/((double)_basis[0].Length));
			double sumtotal=0;
			for (int i = 0; i < sums.Length; i++)
			{
				sumtotal+=sums[i];
			}
			double[] mydeltas = new double[count];
			double des = delta;
			for (int i = 0; i < count; i++)
			{
				mydeltas[i] = des/(sums[i]/sumtotal);
			}

			int coefLength=_basis[0].Length / 3;
			// Every anchorStride-th entry becomes an anchor: 10 entries with stride 4 give 10/4 =
			// 2 anchors at entries 0 and 4. anchorStride must be positive.
			int anchorCount = coefLength / anchorStride;

			SparseMatrix K = new SparseMatrix(coefLength + anchorCount, coefLength);
			SparseMatrix T = new SparseMatrix(coefLength, coefLength + anchorCount);

			// K has one difference row per entry: interior rows [-1, 2, -1], end rows [1, -1].
			// Extra rows pick the anchor entries. T is filled as K transposed, entry by entry.
			for (int j = 1; j < coefLength-1; j++)
			{
				K[j, j] = 2;
				K[j, j - 1] = -1;
				K[j, j + 1] = -1;

				T[j, j] = 2;
				T[j - 1, j] = -1;
				T[j + 1, j] = -1;
			}

			K[0, 0] = 1;
			K[0, 1] = -1;
			K[coefLength - 1, coefLength - 1] = 1;
			K[coefLength - 1, coefLength - 2] = -1;

			T[0, 0] = 1;
			T[1, 0] = -1;
			T[coefLength - 1, coefLength - 1] = 1;
			T[coefLength - 2, coefLength - 1] = -1;                       

			for (int j = 0; j < anchorCount; j++)            
			{
				K[coefLength + j, j * anchorStride] = 1;
				T[j * anchorStride, coefLength + j] = 1;
            }

			// TK is Kᵀ K, so solving it against T times the quantized values gives the
			// least-squares channel. The anchor rows pin the absolute level, which the difference
			// rows alone do not determine.
			SparseMatrix tt = T * K;
            SparseSolver solver = new SparseSolver(tt);

			List<int> encoded = new List<int>();


			// Each channel is quantized and immediately rebuilt into the basis, so the stored
			// basis matches what the symbols describe.
			for (int i = 0; i < count; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					Vector b = GetOriginal(i, j);
					Vector an = K * b;

					IQuantizer uniform = new UniformQuantizer(mydeltas[i]);
					for (int k = 0; k < an.Length; k++)
					{
						int q = uniform.Quantize(an[k]);
						encoded.Add(q);
						an[k] = uniform.Restore(q);
					}

					Vector rx = T * an;
					Vector recon = solver.Solve(rx);
					Replace(recon, i, j);
				}
			}

			// The header is written after all symbols have been produced, so the byte count covers
			// header plus coded data.
			long before = target.Length;

			BinaryWriter bw = new BinaryWriter(target);

			bw.Write(count);
			bw.Write(_basis[0].Length);
			for (int i = 0; i < count; i++)
			{
				bw.Write(mydeltas[i]);
			}

			ArithCoder.encode(encoded.ToArray(), target);
			return (int)(target.Length - before);
		}

		/// <summary>
		/// Encodes the basis, rewinds to the starting position and decodes it back into Basis, so
		/// the in-memory basis equals the decoded one. Returns the bytes the encoding took.
		/// </summary>
		public double EncodeBasisGivens(Stream target, int basisSize, double qBits)
		{
			long before = target.Position;

			Givens.Encode(Basis, basisSize, qBits, target);

			double bytes = target.Position - before;
			target.Position = before;

			Basis = Givens.Decode(target);
			return bytes;
		}

		public void DecodeBasisGivens(Stream source)
		{
			Basis = Givens.Decode(source);
		}
		/// <summary>
		/// Transforms the covariance with DCT.Encode, quantizes the lower triangle with one uniform
		/// step, arithmetic-codes it, then rewinds and decodes so _covariance holds the lossy
		/// version. Returns bytes written.
		/// </summary>
		public double EncodeCovarianceDCT(Stream target, double bits)
		{
			long before = target.Position;
		
			var coefs = DCT.Encode(_covariance);

			//make it symmetric and determine max abs value
			double maxabs = 0, aa;
			// Averages each coefficient with its mirror, so storing only the lower triangle loses
			// nothing further.
			for (int j = 0; j < _sampleLength; j++)
			{
				for (int k = 0; k <= j; k++)
				{
					aa = (coefs[j][k] + coefs[k][j]) * 0.5;
					coefs[j][k] = coefs[k][j] = aa;
					maxabs = Math.Max(maxabs, Math.Abs(aa));
				}
			}

			// Sets the step so the largest magnitude spans 2^bits − 1 steps, e.g. bits 8 and
			// maxabs 51 give delta 0.2.
			double delta = maxabs / (Math.Pow(2, bits) - 1);
			
			BinaryWriter bw = new BinaryWriter(target);
			bw.Write(delta);
		
			IQuantizer q = new UniformQuantizer(delta);

			// The lower triangle is stored row by row, n(n+1)/2 values, e.g. 6 for n = 3.
			int[] coefsInt = new int[_sampleLength * (_sampleLength + 1) / 2];
			for (int j = 0, k = 0; j < _sampleLength; j++)
			{
				for (int l = 0; l <= j; l++, k++)
				{
					coefsInt[k]=q.Quantize(coefs[j][l]);
				}
			}

			ArithCoder.encode(coefsInt, target);
			double bytes = target.Position - before;
			target.Position = before;

			DecodeCovarianceDCT(target);
		
		return bytes;
		}

		/// <summary>
		/// Reads the step, decodes the triangle, recovers its size, mirrors it, applies DCT.Decode
		/// and averages each entry with its transpose.
		/// </summary>
		public void DecodeCovarianceDCT(Stream source)
		{

			BinaryReader br = new BinaryReader(source);
			double delta = br.ReadDouble();

			IQuantizer q = new UniformQuantizer(delta);

			int[] coefs = ArithCoder.decode(source);
			// Inverts m = n(n+1)/2: for m = 6, 0.5·√49 − 0.5 = 3.
			_sampleLength=(int)Math.Round(0.5*Math.Sqrt(8*coefs.Length+1)-0.5); 

			double[][] coefsD = new double[_sampleLength][];
			for (int j = 0; j < _sampleLength; j++)
			{
				coefsD[j] = new double[_sampleLength];
			}

			for (int j = 0, k = 0; j < _sampleLength; j++)
			{
				for (int l = 0; l <= j; l++, k++)
				{
					coefsD[l][j] = coefsD[j][l] = q.Restore(coefs[k]);
				}
			}

			_covariance = DCT.Decode(coefsD);
			for (int j = 0; j < _sampleLength; j++)
			{
				for (int k = 0; k <= j; k++)
				{
					double aa = (_covariance[j][k] + _covariance[k][j]) *0.5;
					_covariance[k][j] = _covariance[j][k] = aa;
				}
			}
		}


		/// <summary>
		/// Splits the covariance into a 3×3 grid of sub-matrices by index mod 3 and transforms the
		/// six blocks on or below the diagonal separately. The result is written in a zigzag over
		/// anti-diagonals, then rewound and decoded into _covariance. _sampleLength should be a
		/// multiple of 3.
		/// </summary>
		public double EncodeCovarianceDCT3x3(Stream target, double bits)
		{
			long before = target.Position;

			int n = _sampleLength / 3;
			double maxabs = 0.0;

			double[][] dummy = new double[n][];
			for (int j = 0; j < n; j++)
			{
				dummy[j] = new double[n];
			}

			double[][] matrix = new double[_sampleLength][];
			for (int i = 0; i < _sampleLength; i++)
			{
				matrix[i] = new double[_sampleLength];
			}

			// Block (l, offset) gathers rows ≡ l and columns ≡ offset mod 3; blocks with l <
			// offset are skipped because they are the transposes of ones already handled.
			for (int k = 0; k < 9; k++)
			{
				int l = k % 3;
				int offset = k / 3;

				if (l < offset)
					continue;

				for (int i = 0,ii=l; i < n; i++,ii+=3)
				{
					for (int j = 0,jj=offset; j < n; j++,jj+=3)
					{
						dummy[i][j] = _covariance[ii][jj];
					}

				}
				dummy = DCT.Encode(dummy);


				// Off-diagonal block results are placed at their interleaved positions and
				// mirrored; diagonal blocks are symmetrized first, because only their lower half
				// is stored.
				if (l != offset)
				{
					for (int i = 0, ii = l; i < n; i++, ii += 3)
					{
						for (int j = 0, jj = offset; j < n; j++, jj += 3)
						{
							matrix[jj][ii] = matrix[ii][jj] = dummy[i][j];
							maxabs = Math.Max(maxabs, Math.Abs(dummy[i][j]));
						}
					}

				}
				else
				{
					for (int i = 0, ii = l; i < n; i++, ii += 3)
					{
						for (int j = 0, jj = offset; j <= i; j++, jj += 3)
						{
							double aa = (dummy[i][j] + dummy[j][i]) * 0.5;
							matrix[ii][jj] = matrix[jj][ii] = aa;
							maxabs = Math.Max(maxabs, Math.Abs(aa));
						}
					}
				}
			}
			double delta = maxabs / (Math.Pow(2, bits) - 1);

			BinaryWriter bw = new BinaryWriter(target);
			bw.Write(delta);
			IQuantizer quantizer = new UniformQuantizer(delta);

			int[] coefsInt = new int[_sampleLength * (_sampleLength + 1) / 2];
			// Walks anti-diagonals i + j = d of the lower triangle, alternating direction: even d
			// starts on the diagonal going down-left, odd d starts at row min(d, n−1) going
			// up-right. For n = 2 the order is (0,0), (1,0), (1,1).
			for (int d = 0, k = 0; d < 2 * _sampleLength; d++)
			{
				if (d % 2 == 0)
				{
					for (int i = d / 2, j = d / 2; i < _sampleLength && j >= 0; i++, j--)
					{
						coefsInt[k++] = quantizer.Quantize(matrix[i][j]);
					}
				}
				else
				{
					for (int i = Math.Min(d, _sampleLength - 1), j = d - i; j <= i; i--, j++)
					{
						coefsInt[k++] = quantizer.Quantize(matrix[i][j]);
					}
				}
			}
			ArithCoder.encode(coefsInt, target);
			double bytes = target.Position - before;
			target.Position = before;

			DecodeCovarianceDCT3x3(target);

			return bytes;
		}

		/// <summary>
		/// Mirror of EncodeCovarianceDCT3x3: it replays the zigzag to fill a symmetric coefficient
		/// matrix, then inverse-transforms each of the six blocks into its interleaved positions in
		/// _covariance.
		/// </summary>
		public void DecodeCovarianceDCT3x3(Stream source)
		{
			BinaryReader br = new BinaryReader(source);
			double delta = br.ReadDouble();

			IQuantizer q = new UniformQuantizer(delta);

			int[] coefsInt = ArithCoder.decode(source);
			_sampleLength = (int)Math.Round(0.5 * Math.Sqrt(8 * coefsInt.Length + 1) - 0.5);

			double[][] matrix = new double[_sampleLength][];

			for (int j = 0; j < _sampleLength; j++)
			{
				matrix[j] = new double[_sampleLength];
			}

			for (int d = 0, k = 0; d < 2 * _sampleLength; d++)
			{
				if (d % 2 == 0)
				{
					for (int i = d / 2, j = d / 2; i < _sampleLength && j >= 0; i++, j--)
					{
						matrix[j][i] = matrix[i][j] = q.Restore(coefsInt[k++]);

					}
				}

				else
				{
					for (int i = Math.Min(d, _sampleLength - 1), j = d - i; j <= i; i--, j++)
					{
						matrix[j][i] = matrix[i][j] = q.Restore(coefsInt[k++]);
					}
				}
			}

			// Existing covariance arrays are reused when the size matches, so other holders of the
			// arrays see the new values.
			if (_covariance == null || _covariance.Length != _sampleLength)
			{
				_covariance = new double[_sampleLength][];
				for (int i = 0; i < _sampleLength; i++)
				{
					_covariance[i] = new double[_sampleLength];
				}
			}

			int n = _sampleLength / 3;

			double[][] dummy = new double[n][];
			for (int j = 0; j < n; j++)
			{
				dummy[j] = new double[n];
			}


			for (int k = 0; k < 9; k++)
			{
				int l = k % 3;
				int offset = k / 3;

				if (l < offset) continue;

				for (int i = 0, ii = l; i < n; i++, ii += 3)
				{
					for (int j = 0, jj = offset; j < n; j++, jj += 3)
					{
						dummy[i][j] = matrix[ii][jj];
					}
				}

				dummy = DCT.Decode(dummy);
				
				//if the element is from the diagonal blocs, symmetrize it
				if (l == offset)
				{
					for (int i = 0, ii = l; i < n; i++, ii += 3)
					{
						for (int j = 0, jj = offset; j < n; j++, jj += 3)
						{
							double aa = (dummy[i][j] + dummy[j][i]) * 0.5;
							_covariance[jj][ii] = _covariance[ii][jj] = aa;                          			
						}
					}
				}
				else
				{
					for (int i = 0, ii = l; i < n; i++, ii += 3)
					{
						for (int j = 0, jj = offset; j < n; j++, jj += 3)
						{
							_covariance[jj][ii] = _covariance[ii][jj] = dummy[i][j];
						}
					}
				}

			}

		}

		/// <summary>
		/// Quantizes the full covariance with no transform and decodes it back into _covariance.
		/// The step comes from the lower triangle's largest magnitude, but all n² entries are
		/// coded.
		/// </summary>
		public double EncodeCovarianceDirect(Stream target, double bits)
		{
			long before = target.Position;

			double maxabs = 0.0;
			for (int j = 0; j < _sampleLength; j++)
			{
				for (int k = 0; k <= j; k++)
				{
					maxabs = Math.Max(maxabs, Math.Abs(_covariance[j][k]));
				}
			}

			double delta = maxabs / (Math.Pow(2, bits) - 1);

			BinaryWriter bw = new BinaryWriter(target);
			bw.Write(delta);
			IQuantizer q = new UniformQuantizer(delta);
			int[] coefsInt = new int[_sampleLength * _sampleLength];
			for (int j = 0, k = 0; j < _sampleLength; j++)
			{
				for (int l = 0; l < _sampleLength; l++, k++)
				{
					coefsInt[k] = q.Quantize(_covariance[j][l]);
				}
			}
			ArithCoder.encode(coefsInt, target);
			double bytes = target.Position - before;
			target.Position = before;
			DecodeCovarianceDirect(target);


			return bytes;
		}


		/// <summary>
		/// Reads the step and the symbols, then restores the matrix row by row, reusing existing
		/// rows whose length already fits.
		/// </summary>
		public void DecodeCovarianceDirect(Stream source)
		{
			BinaryReader br = new BinaryReader(source);
			double delta = br.ReadDouble();
			IQuantizer q = new UniformQuantizer(delta);

			int[] coefs = ArithCoder.decode(source);
			// The symbol count is n², so its square root gives the size, e.g. 36 symbols give 6.
			_sampleLength = (int)Math.Sqrt((double)coefs.Length);
			int i, j, k;
			if (_covariance == null || _covariance.Length != _sampleLength)
			{
				_covariance = new double[_sampleLength][];
			}

			for (i = 0, j = 0; i < _sampleLength; i++)
			{
				if (_covariance[i] == null || _covariance[i].Length != _sampleLength)
				{
					_covariance[i] = new double[_sampleLength];
				}
				for (k = 0; k < _sampleLength; k++, j++)
				{
					_covariance[i][k] = q.Restore(coefs[j]);
				}
			}

		}
        #endregion
    }
}
