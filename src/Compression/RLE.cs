/*
 * Run-length coding for int and bool arrays. The int coder writes all run values followed by all
 * run counts, and Decode splits its input into those two halves. The bool coder writes the lengths
 * of the false runs followed by the lengths of the true runs, treating runs as alternating and
 * starting from false, and DecodeBools reads the lengths alternately from the two halves.
 */
using System.Collections.Generic;

namespace Jaldefen.Fennonia.Compression
{
    /// <summary>
    /// Run-length encoding.
    /// </summary>
    public class RLE
    {
        /// <summary>
        /// Encodes the input array. Output: {value1,value2,...,count1,count2,...}
        /// </summary>
        /// <param name="input">Input data.</param>
        /// <returns>Run-length-encoded data.</returns>
        public static int[] Encode(int[] input)
        {
            List<int> values = new List<int>();
            List<int> counts = new List<int>();

            int val, last;
            int len = 1;

            // Example: {7, 7, 3} gives values {7, 3} and counts {2, 1}, so the output is {7, 3, 2,
            // 1}. Empty input gives an empty array.
            if (input.Length == 0) return new int[0];
            last = input[0];
            for (int i = 1; i < input.Length; i++)
            {
                val = input[i];
                // Runs are capped below int.MaxValue, so a longer run is split into several
                // entries with the same value.
                if (val == last && len < int.MaxValue - 1)
                {
                    len++;
                }
                else
                {
                    counts.Add(len);
                    values.Add(last);
                    len = 1;
                    last = val;
                }
            }
            counts.Add(len);
            values.Add(last);

            values.AddRange(counts);
            return values.ToArray();
        }

        /// <summary>
        /// Decodes the input array. Input: {value1,value2,...,count1,count2,...}
        /// </summary>
        /// <remarks>Input array length must be even!</remarks>
        /// <param name="input">Input data.</param>
        /// <returns>Decoded data.</returns>
        public static int[] Decode(int[] input)
        {
            List<int> values = new List<int>();

            int value, count;
            // With an odd length, the last element is ignored because integer division rounds
            // down.
            int half = input.Length / 2;

            int valI = 0;
            int countI = half;
            for (; valI < half; valI++)
            {
                value = input[valI];
                count = input[countI];
                for (int i = 0; i < count; i++)
                {
                    values.Add(value);
                }
                countI++;
            }
            return values.ToArray();
        }

        /// <summary>
        /// Encodes the input array. Output: {length1,[+/-]length2,length3,...}
        /// </summary>
        /// <param name="input">Input data.</param>
        /// <returns>Run-length-encoded data.</returns>
        public static int[] Encode(bool[] input)
        {
            List<int> output = new List<int>();
            List<int> numOfTrues = new List<int>();

            // Because last starts as false and len as 0, input that begins with true first records
            // a false run of length 0, which keeps the runs alternating.
            int len = 0;

            // Last measured bool.
            bool last = false;
            bool val;

            for (int i = 0; i < input.Length; i++)
            {
                val = input[i];

                if (val == last && len < int.MaxValue - 1)
                {
                    len++;
                }
                else
                {
                    if (last)
                        numOfTrues.Add(len);
                    else
                        output.Add(len);
                    len = 1;
                    last = val;
                }
            }
            if (len > 0)
            {
                if (last)
                    numOfTrues.Add(len);
                else
                    output.Add(len);
            }
            // When the input ends in a false run, a 0 true-run pads the second list to match the
            // first. Example: {T, T, F} gives false runs {0, 1} and true runs {2, 0}, so the
            // output is {0, 1, 2, 0}. Empty input yields {0}.
            if (!last)
                numOfTrues.Add(0);

            output.AddRange(numOfTrues);
        
            return output.ToArray();
        }

        /// <summary>
        /// Decodes the input array.
        /// </summary>
        /// <remarks>Input array length must be even!</remarks>
        /// <param name="input">Input data.</param>
        /// <returns>Decoded data.</returns>
        public static bool[] DecodeBools(int[] input)
        {
            List<bool> values = new List<bool>();

            int count;
            bool value = false;
            int half = input.Length / 2;

            int valI = 0;
            int countI = half;
            
            // Passes alternate between reading a false count from the first half and a true count
            // from the second half, and the loop stops once the first half is used up. Tracing {0,
            // 1, 2, 0} gives 0 falses, 2 trues and 1 false, that is {T, T, F}.
            for (; valI < half; )
            {
                count = value ? input[countI++] : input[valI++];
                for (int i = 0; i < count; i++)
                {
                    values.Add(value);
                }
                value = !value;
            }
            return values.ToArray();
        }
    }
}
