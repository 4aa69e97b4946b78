/*
 * Delta coding for double, int, long and Point3D arrays. Encode keeps the first element and stores
 * each later element as its difference from the previous input, and the matching Decode rebuilds
 * the values with a running sum. The sign-stripping variants delta-code absolute values and return
 * the signs in a parallel bool array, which the two-argument Decode applies again. Every method
 * reads input[0] before any check, so an empty array throws IndexOutOfRangeException.
 */
using System;

using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Compression
{
    public class Delta
    {
        /// <summary>
        /// Example: {5, 7, 4} encodes to {5, 2, -3}, and Decode adds these back up to {5, 7, 4}.
        /// For doubles the round trip may differ from the input by rounding error.
        /// </summary>
        public static double[] Encode(double[] input)
        {
            double[] return_val = new double[input.Length];

            double last = input[0];
            return_val[0] = last;

            for (int i = 1; i < input.Length; i++)
            {
                double temp = last;
                last = input[i];
                return_val[i] = last - temp;
            }

            return return_val;
        }

        public static double[] Decode(double[] input)
        {
            double[] return_val = new double[input.Length];

            double last = input[0];
            return_val[0] = last;
            for (int i = 1; i < input.Length; i++)
            {
                last = last + input[i];
                return_val[i] = last;
            }

            return return_val;
        }

        /// <summary>
        /// In the default unchecked context, a difference that overflows int wraps around, and
        /// Decode's addition wraps back, so the round trip still returns the original values.
        /// </summary>
        public static int[] Encode(int[] input)
        {
            int[] return_val = new int[input.Length];

            int last = input[0];
            return_val[0] = last;

            for (int i = 1; i < input.Length; i++)
            {
                int temp = last;
                last = input[i];
                return_val[i] = last - temp;
            }

            return return_val;
        }

        public static int[] Decode(int[] input)
        {
            int[] return_val = new int[input.Length];

            int last = input[0];
            return_val[0] = last;
            for (int i = 1; i < input.Length; i++)
            {
                last = last + input[i];
                return_val[i] = last;
            }

            return return_val;
        }

        public static long[] Encode(long[] input)
        {
            long[] return_val = new long[input.Length];

            long last = input[0];
            return_val[0] = last;

            for (int i = 1; i < input.Length; i++)
            {
                long temp = last;
                last = input[i];
                return_val[i] = last - temp;
            }

            return return_val;
        }

        public static long[] Decode(long[] input)
        {
            long[] return_val = new long[input.Length];

            long last = input[0];
            return_val[0] = last;
            for (int i = 1; i < input.Length; i++)
            {
                last = last + input[i];
                return_val[i] = last;
            }

            return return_val;
        }

		/// <summary>
		/// Relies on the subtraction and addition operators of Point3D and follows the same pattern
		/// as the scalar versions.
		/// </summary>
		public static Point3D[] Encode(Point3D[] input)
		{
			Point3D[] return_val = new Point3D[input.Length];

			Point3D last = input[0];
			return_val[0] = last;

			for (int i = 1; i < input.Length; i++)
			{
				Point3D temp = last;
				last = input[i];
				return_val[i] = last - temp;
			}

			return return_val;
		}

		public static Point3D[] Decode(Point3D[] input)
		{
			Point3D[] return_val = new Point3D[input.Length];

			Point3D last = input[0];
			return_val[0] = last;
			for (int i = 1; i < input.Length; i++)
			{
				last = last + input[i];
				return_val[i] = last;
			}

			return return_val;
		}

        /// <summary>
        /// Example: {-3, 5, -2} gives absolute values {3, 5, 2}, output {3, 2, -3} and signs {true,
        /// false, true}. Zero is flagged as non-negative, which loses nothing for a zero value.
        /// </summary>
        public static void EncodeStripSigns(double[] input, out double[] output, out bool[] signs)
        {
            output = new double[input.Length];
            signs = new bool[input.Length];
            double last = Math.Abs(input[0]);
            output[0] = last;
            signs[0] = input[0] < 0;

            for (int i = 1; i < input.Length; i++)
            {
                double temp = last;
                last = Math.Abs(input[i]);
                output[i] = last - temp;
                signs[i] = input[i] < 0;
            }
        }

        /// <summary>
        /// Pairs with EncodeStripSigns: the running sum restores the absolute values, and each
        /// flagged position is negated. signs must be at least as long as input.
        /// </summary>
        public static double[] Decode(double[] input, bool[] signs)
        {
            double[] return_val = new double[input.Length];

            double last = input[0];
            return_val[0] = signs[0] ? -last : last;
            for (int i = 1; i < input.Length; i++)
            {
                last = last + input[i];
                return_val[i] = signs[i] ? -last : last;
            }

            return return_val;
        }

        /// <summary>
        /// Math.Abs throws OverflowException for int.MinValue, so that value cannot be encoded by
        /// this overload.
        /// </summary>
        public static void EncodeStripSigns(int[] input, out int[] output, out bool[] signs)
        {
            output = new int[input.Length];
            signs = new bool[input.Length];
            int last = Math.Abs(input[0]);
            output[0] = last;
            signs[0] = input[0] < 0;

            for (int i = 1; i < input.Length; i++)
            {
                int temp = last;
                last = Math.Abs(input[i]);
                output[i] = last - temp;
                signs[i] = input[i] < 0;
            }
        }

        public static int[] Decode(int[] input, bool[] signs)
        {
            int[] return_val = new int[input.Length];

            int last = input[0];
            return_val[0] = signs[0] ? -last : last;
            for (int i = 1; i < input.Length; i++)
            {
                last = last + input[i];
                return_val[i] = signs[i] ? -last : last;
            }

            return return_val;
        }
    }
}
