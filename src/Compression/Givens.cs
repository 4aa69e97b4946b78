using System;
using System.IO;


namespace Jaldefen.Fennonia.Compression
{
    /// <summary> 
    /// Encodes the leading rows of an orthogonal matrix as a sequence of quantized
    /// Givens rotation angles, and decodes such a sequence back into the matrix rows.
    /// </summary> 
    public class Givens
    {
        /// <summary> 
        /// Encodes the first <paramref name="size"/> rows of a square orthogonal matrix
        /// as quantized Givens rotation angles. The angles are delta coded and
        /// compressed with the arithmetic coder.
        /// </summary>
        /// <param name="matrix"> The square matrix to encode.</param>
        /// <param name="size"> Number of leading rows to store.</param>
        /// <param name="qBits"> number of bits to quantize the angles with.</param>
        /// <param name="stream"> A stream to write to.</param>
        public static void Encode(double[][] matrix, int size, double qBits, Stream stream)
        {

            // empherical threshold for determining near 0 values that are incorrectly represented
            // as doubles.
            const double epsilon = 1e-323;
            
            // number of columns
            int cols = matrix[0].Length;

            double cos, sin, psi;
            int encoded;

            // The rotations work on a copy, so the caller's matrix is left unchanged.
            double[][] R = CloneMatrix(matrix);

            // rotation results
            double[] ri = new double[cols];
            double[] rj = new double[cols];

            double[][] angles = new double[size][];
            for (int i = 0; i < size; ++i)
            {
                angles[i] = new double[cols];
            }

            // quantization step covering the full angle range
            double quantStep = qBits <= 0 ? 0 : 2 * Math.PI / (Math.Pow(2, qBits) - 1);
            IQuantizer quantizer = new UniformQuantizer(quantStep);

            // zero multiple elements in each column, starting with the
            //	last column and last row, and going plane by plane
            for (int i = cols - 2; i >= 0; i--)
            {

                // for all multiple elements in the column
                for (int j = cols - 1; j > i; j--)
                {

                    // determine angle and zero one element
                    psi = Math.Sqrt(R[j][j] * R[j][j] + R[i][j] * R[i][j]);			// avoid 0 denominator
                    // When both entries are effectively zero there is nothing to rotate. The angle
                    // is stored as 0 and R is left as it is.
                    if (psi > epsilon)
                    {
                        // This angle makes the rotation of rows i and j send R[i][j] to zero.
                        // Dividing by psi only scales both Atan2 arguments and does not change the
                        // angle.
                        psi = Math.Atan2(-R[i][j] / psi, R[j][j] / psi);
                        encoded = quantizer.Quantize(psi);
                        // Rows at or beyond size still take part in the rotations, because they
                        // change R for later steps. Their angles are not stored.
                        if (i < size)
                        {
                            angles[i][j] = psi;
                        }
                        // The rotation uses the angle as the decoder will restore it. The
                        // quantization error of this step is therefore carried into R, and the
                        // later angles account for it.
                        psi = quantizer.Restore(encoded);

                        cos = Math.Cos(psi);
                        sin = Math.Sin(psi);


                        // rotate some elements
                        RotateInPlane(ref R[i], ref R[j], ref ri, ref rj, cos, sin);
                    }
                    else
                    {
                        if (i < size)
                        {
                            angles[i][j] = 0;
                        }
                    }
                    // The entry is set exactly to zero so that no rounding residue from the
                    // rotation remains.
                    R[i][j] = 0;
                }
            }

            R = null;
            ri = null;
            rj = null;

            // restore and rediscretize
            int[][] values = new int[size][];

            //psi range
            double range = 2 * Math.PI;
            double pi = Math.PI;

            for (int i = 0; i < size; ++i)
            {
                values[i] = new int[cols];

                for (int j = cols - 1; j > i; j--)
                {
                    // The first three angles of a row (j = cols-1 down to cols-3) are coded as
                    // they are. Each later angle is coded as its difference from the angle three
                    // columns to the right.
                    if (j + 3 < cols)
                    {
                        double previous = angles[i][j + 3];
                        double current = angles[i][j];
                        double difference = current - previous;

                        // Wraps the difference into [-π, π], so a jump across ±π costs only a
                        // small value.
                        if (difference > pi) difference -= range;
                        else if (difference < -pi) difference += range;

                        values[i][j] = quantizer.Quantize(difference);

                        // The reference for the next difference is the restored value, the one the
                        // decoder will have, not the exact angle.
                        current = quantizer.Restore(values[i][j]) + previous;
                        if (current > pi) difference -= range;
                        else if (current < -pi) difference += range;

                        angles[i][j] = current;
                    }
                    else
                    {
                        values[i][j] = quantizer.Quantize(angles[i][j]);
                        angles[i][j] = quantizer.Restore(values[i][j]);
                    }
                }
            }
            angles = null;

            int faktor = cols - size;
            // This is the number of angles with j > i in the first size rows: all pairs of a
            // cols×cols matrix minus those of the trailing cols-size rows. Example: cols = 4 and
            // size = 2 give 6 - 1 = 5 (3 in row 0, 2 in row 1).
            int[] encodedValues = new int[cols * (cols - 1) / 2 - faktor * (faktor - 1) / 2];
            int counter = 0;

            // Values are written grouped by column phase: first every third column from cols-1,
            // then from cols-2, then from cols-3, each group row by row. Decode reads them in the
            // same order.
            for (int d = 1; d <= 3; ++d)
            {
                for (int i = 0; i < size; ++i)
                {
                    for (int j = cols - d; j > i; j -= 3)
                    {
                        encodedValues[counter++] = values[i][j];
                    }
                }
            }

            // compress indices and quantized values with an arithmetic coder
			var writer = new BinaryWriter(stream);

			//write n and m
			writer.Write(size);

			//write quantization step
			writer.Write(quantStep);

			//write data
			ArithCoder.encode(encodedValues, stream);
        }


        /// <summary>
        /// Performs rotation of two elements in their plane. It is used to zero out
        /// multiple elements in order to perform QR factorization.
        /// </summary>
        /// <param name="row1"> Row 1 </param>
        /// <param name="row2"> Row 2 </param>
        /// <param name="tmp1"> An array with th same size as row 1, used instead of row 1</param>
        /// <param name="tmp2"> An array with th same size as row 2, used instead of row 1</param>
        /// <param name="cos">The cos component of the angle to the rotation in plane...</param>
        /// <param name="sin">The sin component of the angle to the rotation in plane...</param>
        private static void RotateInPlane
                (ref double[] row1, ref double[] row2,
                ref double[] tmp1, ref double[] tmp2,
                double cos, double sin)
        {
            // The rotated rows are written to tmp1 and tmp2, and the references are then
            // exchanged. Afterwards row1 and row2 point to the new arrays, and the old row arrays
            // serve as scratch buffers for the next call. tmp1 and tmp2 must be distinct arrays at
            // least as long as row1.
            int count = row1.Length;

            for (int t = 0; t < count; ++t)
            {
                // Both results are computed from the old values before either row changes, which
                // is why the scratch arrays are needed.
                tmp1[t] = cos * row1[t] + sin * row2[t];
                tmp2[t] = cos * row2[t] - sin * row1[t];
            }

            var swap = row1;
            row1 = tmp1;
            tmp1 = swap;

            swap = row2;
            row2 = tmp2;
            tmp2 = swap;
        }


        /// <summary>
        /// Creates an independent copy of the matrix
        /// </summary>
        /// <param name="input">the matrix to copy</param>
        /// <returns>the resulting matrix</returns>
        private static double[][] CloneMatrix(double[][] input)
        {
            // Both dimensions are taken from the length of the first row, so the input must be
            // square.
            int rows = input[0].Length;
            double[][] clone = new double[rows][];

            double[] row, cRow;

            // compute
            for (int r = 0; r < rows; ++r)
            {
                row = input[r];
                cRow = new double[rows];
                for (int c = 0; c < rows; ++c)
                {
                    cRow[c] = row[c];
                }

                clone[r] = cRow;
            }
            return clone;
        }


        /// <summary>
        /// Creates an identity matrix
        /// </summary>
        /// <param name="size">The size of the new matrix</param>
        /// <returns>The new identity matrix</returns>
        private static double[][] Identity(int size)
        {
            double[][] res = new double[size][];

            //DA init identity matrix
            double[] row;
            for (int r = 0; r < size; ++r)
            {
                row = new double[size];

                for (int c = 0; c < size; ++c)
                {
                    row[c] = 0;
                }

                row[r] = 1;

                res[r] = row;
            }

            return res;
        }


        /// <summary>
        /// This function decodes a matrix in the form that it was encoded to with Givens.Encode.
        /// </summary>
        /// <param name="stream">A Stream containing the encoded matrix</param>
        /// <returns>The leading rows of the encoded orthogonal matrix</returns>
        public static double[][] Decode(Stream stream)
        {
            // read in the sizes of the matrices
            var reader = new BinaryReader(stream);
            // The header is read as Encode writes it: Int32 size, then the double quantization
            // step, then the arithmetic-coded values. The column count is not stored.
            int size = reader.ReadInt32();
            double quantStep = reader.ReadDouble();

            // create dequantizer
            IQuantizer quant = new UniformQuantizer(quantStep);

            // read in sequence
            int[] encodedValues = ArithCoder.decode(stream);

            //determine number of indices in lowest rast
            int cols = size + 1 + (int)Math.Round((double)encodedValues.Length / size - ((size + 1) / 2.0));

            // matrix containing the indices
            int[][] indices = new int[size][];
            for (int s = 0; s < size; ++s)
            {
                indices[s] = new int[cols];
            }

            // recreate indices
            int offset = 1;
            int counter = 0;

            // The order matches Encode: the k-th pass starts at column cols-k and steps by three.
            for (int k = 1; k <= 3; ++k)
            {
                for (int i = 0; i < size; ++i)
                {
                    for (int j = cols - offset; j > i; j -= 3)
                    {
                        indices[i][j] = encodedValues[counter++];
                    }
                }
                offset++;
            }

            // release memory
            encodedValues = null;

            // dequantize and reverse the magnuification of angles
            double[][] angles = new double[size][];
            double range = 2 * Math.PI;
            double pi = Math.PI;

            double previous, current, difference;

            for (int i = 0; i < size; ++i)
            {
                angles[i] = new double[cols];
                for (int j = cols - 1; j > i; --j)
                {
                    // j runs downward, so angles[i][j + 3] has already been restored when it is
                    // used as the reference.
                    if (j + 3 < cols)
                    {
                        current = quant.Restore(indices[i][j]);
                        previous = angles[i][j + 3];
                        difference = previous + current;

                        if (difference > pi) current -= range;
                        else if (difference < -pi) current += range;

                        angles[i][j] = difference;
                    }
                    else
                    {
                        angles[i][j] = quant.Restore(indices[i][j]);
                    }
                }
            }
            indices = null;


            // recreate pase containing the transpose data
            double cosines;
            // The matrix is rebuilt from the identity by applying the stored rotations in the
            // opposite order to Encode, with i and j ascending.
            double[][] givens = Identity(cols);
            double[] row1 = new double[cols];
            double[] row2 = new double[cols];

            double sines;
            for (int i = 0; i < size; ++i)
            {
                for (int j = i+1; j < cols; ++j)
                {
                    double angle = angles[i][j];
                    // calculate rotation factors
                    cosines = Math.Cos(angle);
                    sines = Math.Sin(angle);
                    // Passing row j first and row i second applies the inverse of the encoder's
                    // rotation with the same angle.
                    RotateInPlane(ref givens[j], ref givens[i], ref row1, ref row2, cosines, sines);
                }
            }

            // move back to the rowvectors in the targeted array...
            double[][] res = givens;
            // Only the first size rows are returned, those whose angles were stored.
            givens = new double[size][];
            for (int i = 0; i < givens.Length; ++i) givens[i] = res[i];
            //Now this matrix is recreated and contains the relevant data.
            return givens;
        }


        /// <summary>
        /// Replaces the values by the differences of their magnitudes and returns their signs.
        /// </summary>
        /// <param name="input">Values to encode in place</param>
        /// <returns>The signs of the original values</returns>
        private static bool[] DeltaEncode(int[] input)
        {
            // Example: {3, -5, 4} becomes {3, 2, -1} with signs {false, true, false}. An empty
            // array throws at input[0].
            bool[] signs = new bool[input.Length];
            bool negative = input[0] < 0;
            int magnitude = Math.Abs(input[0]);
            signs[0] = negative;
            input[0] = magnitude;

            for (int i = 1; i < input.Length; ++i)
            {
                int previous = magnitude;
                negative = input[i] < 0;
                magnitude = Math.Abs(input[i]);
                signs[i] = negative;
                // The difference is taken between magnitudes, so the signs do not enlarge the
                // values to code.
                input[i] = magnitude - previous;
            }

            return signs;
        }


        /// <summary>
        /// Restores values encoded by <see cref="DeltaEncode"/>.
        /// </summary>
        /// <param name="input">Differences to decode in place</param>
        /// <param name="signs">The signs of the original values</param>
        private static void DeltaDecode(int[] input, bool[] signs)
        {
            // A running sum of the differences restores each magnitude before its sign is applied.
            int magnitude = input[0];
            input[0] = signs[0] ? -magnitude : magnitude;

            for (int i = 1; i < input.Length; ++i)
            {
                magnitude += input[i];
                input[i] = signs[i] ? -magnitude : magnitude;
            }
        }
    }
}
