using System;

using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Compression
{
    /// <summary>
    /// These are the orthonormal DCT-II and its inverse, the DCT-III, in one and two dimensions.
    /// Decode(Encode(x)) returns x up to rounding, and each one-dimensional call costs O(N²)
    /// cosines.
    /// </summary>
    public class DCT
    {
        /// <summary>
        /// 1-Dimensional Forward Discrete Cosine Transfrom
        /// Type II
        /// </summary>
        /// <param name="input">Non-empty input array.</param>
        /// <returns>Encoded input.</returns>
        public static double[] Encode(double[] input)
        {
            int length = input.Length;

            // output array
            double[] res = new double[length];
            // Empty input gives an empty array; without this check c[0] would be out of range.
            if (length == 0)
                return res;

            // precalculate 1st element and then others in cycle
            double[] c = new double[length];
            // This is the orthonormal scaling. For length 4, c[0] = 0.5 and every other c[k] =
            // sqrt(0.5) ≈ 0.707. Decode must use the same factors, or the round trip comes back
            // scaled.
            c[0] = Math.Sqrt(1.0 / length);
            double others = Math.Sqrt(2.0 / length);
            for (int i = 1; i < length; i++)
                c[i] = others;

            // constant in cycle
            double per = (Math.PI / (2 * length));
                
            // calculate frequencies, input[i] are times (data)
            for (int k = 0; k < length; k++)
            {
                double angle = per * k;
                double val = 0.0;

                // i runs over the odd numbers 2t+1, which gives the DCT-II angle pi*k*(2t+1)/(2N).
                for (int t = 0, i = 1; t < length; t++, i += 2)
                    val += input[t] * Math.Cos(angle * i);

                res[k] = c[k] * val;
            }

            return res;
        }

        /// <summary>
        /// 1-Dimensional Forward Discrete Cosine Transfrom
        /// Type III (inverse to type II.)
        /// </summary>
        /// <param name="input">Non-empty input array.</param>
        /// <returns>Decoded input.</returns>
        public static double[] Decode(double[] input)
        {
            int length = input.Length;

            // output array
            double[] res = new double[length];
            if (length == 0)
                return res;

            // precalculate 1st element and then others in cycle
            double[] c = new double[length];
            c[0] = Math.Sqrt(1.0 / length);
            double others = Math.Sqrt(2.0 / length);
            for (int i = 1; i < length; i++)
                c[i] = others;

            // constant in cycle
            double per = (Math.PI / (2 * length));

            // calculate time data, input[i] are frequencies
            for (int t = 0, k = 1; t < length; t++, k += 2)
            {
                // Here k is 2t+1 and i is the frequency, so Encode's cosine is summed along the
                // other index. c[i] weights each frequency term, not the output.
                double angle = per * k;
                double val = 0.0;
                
                // whole sum
                for (int i = 0; i < length; i++)
                    val += input[i] * c[i] * Math.Cos(angle * i);

                res[t] = val;
            }

            return res;
        }

        /// <summary>
        /// 1-Dimensional Forward Discrete Cosine Transfrom
        /// Type II
        /// </summary>
        /// <param name="input">Non-empty input array.</param>
        /// <returns>Encoded input.</returns>
        public static Point3D[] Encode(Point3D[] input)
        {
            int length = input.Length;
                        
            // output array
            Point3D[] res = new Point3D[length];
            if (length == 0)
                return res;
                        
            // precalculate 1st element and then others in cycle
            double[] c = new double[length];
            c[0] = Math.Sqrt(1.0 / length);
            double others = Math.Sqrt(2.0 / length);
            for (int i = 1; i < length; i++)
                c[i] = others;

            // constant in cycle
            double per = (Math.PI / (2 * length));

            double xc, yc, zc;
            Point3D p;
            double cos;
                
            // calculate frequencies, input[i] are times (data)
            for (int k = 0; k < length; k++)
            {
                double angle = per * k;
                xc = yc = zc = 0.0;

                for (int t = 0, i = 1; t < length; t++, i += 2)
                {
                    // One cosine is shared by the X, Y and Z sums, so each coordinate gets the
                    // same transform as in the double overload.
                    cos = Math.Cos(angle * i);
                    p = input[t];

                    xc += p.X * cos;
                    yc += p.Y * cos;
                    zc += p.Z * cos;
                }

                others = c[k];
                res[k] = new Point3D(others * xc, others * yc, others * zc);
            }

            return res;
        }

        /// <summary>
        /// 1-Dimensional Forward Discrete Cosine Transfrom
        /// Type III (inverse to type II.)
        /// </summary>
        /// <param name="input">Non-empty input array.</param>
        /// <returns>Decoded input.</returns>
        public static Point3D[] Decode(Point3D[] input)
        {
            int length = input.Length;

            // output array
            Point3D[] res = new Point3D[length];
            if (length == 0)
                return res;

            // precalculate 1st element and then others in cycle
            double[] c = new double[length];
            c[0] = Math.Sqrt(1.0 / length);
            double others = Math.Sqrt(2.0 / length);
            for (int i = 1; i < length; i++)
                c[i] = others;

            // constant in cycle
            double per = (Math.PI / (2 * length));

            double xc, yc, zc;
            Point3D p;
            double cos;

            // calculate time data, input[i] are frequencies
            for (int t = 0, k = 1; t < length; t++, k += 2)
            {
                double angle = per * k;
                xc = yc = zc = 0.0;

                for (int i = 0; i < length; i++)
                {
                    cos = c[i] * Math.Cos(angle * i);
                    p = input[i];

                    xc += p.X * cos;
                    yc += p.Y * cos;
                    zc += p.Z * cos;
                }

                res[t] = new Point3D(xc, yc, zc);
            }

            return res;
        }

        /// <summary>
        /// 2-Dimensional Forward Discrete Cosine Transfrom
        /// Type II
        /// </summary>
        /// <param name="input">Non-empty encoded input array.</param>
        /// <returns>Encoded input.</returns>
        public static double[][] Encode(double[][] input)
        {
            // The array must be square: every row needs input.Length elements, or the column pass
            // reads out of range or drops values. Rows are transformed into new arrays, so input
            // is left unchanged.
            int length = input.Length;

            double[] input1d = new double[length];
            double[][] tempRes = new double[length][];

            // calculate DCT2 along one axis
            for (int iTimes1 = 0; iTimes1 < length; iTimes1++)
                tempRes[iTimes1] = Encode(input[iTimes1]);
                        
            // calculate DCT2 in frequency results
            for (int kFreq2 = 0; kFreq2 < length; kFreq2++)
            {
                for (int iTimes1 = 0; iTimes1 < length; iTimes1++)
                    input1d[iTimes1] = tempRes[iTimes1][kFreq2];

                // The column is gathered, transformed and written back into the same column of
                // tempRes. The array Encode returns then serves as the buffer for the next column.
                input1d = Encode(input1d);

                for (int kFreq1 = 0; kFreq1 < length; kFreq1++)
                    tempRes[kFreq1][kFreq2] = input1d[kFreq1];
            }


            return tempRes;
        }

        /// <summary>
        /// 2-Dimensional Forward Discrete Cosine Transfrom
        /// Type III
        /// </summary>
        /// <param name="input">Non-empty encoded input array.</param>
        /// <returns>Decoded input.</returns>
        public static double[][] Decode(double[][] input)
        {
            // This has the same square precondition as Encode. Columns are inverted before rows,
            // the reverse of Encode's order; a separable transform gives the same result either
            // way.
            int length = input.Length;

            double[] input1d = new double[length];
            double[][] tempRes = new double[length][];

            // Calculate IDCT2 along one axis
            for(int i = 0; i < length; i++)
                tempRes[i] = new double[length];
            // The rows of tempRes were allocated first because this pass fills them one element at
            // a time. input is only read.
            for (int kFreq2 = 0; kFreq2 < length; kFreq2++)
            {
                for (int iTimes1 = 0; iTimes1 < length; iTimes1++)
                    input1d[iTimes1] = input[iTimes1][kFreq2];

                input1d = Decode(input1d);

                for (int kFreq1 = 0; kFreq1 < length; kFreq1++)
                    tempRes[kFreq1][kFreq2] = input1d[kFreq1];
            }
            
            // Calculate IDCT2 along other axis
            for (int kFreq1 = 0; kFreq1 < length; kFreq1++)
                tempRes[kFreq1] = Decode(tempRes[kFreq1]);

            return tempRes;
        }
    }
}
