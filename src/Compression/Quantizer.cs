/*
 * Provides four scalar quantizers that map a double to an integer index and back. UniformQuantizer
 * and CollectingUniformQuantizer divide by a fixed step and round, and the latter also records
 * every input. SqrQuantizer applies the same rounding after compressing magnitudes with a 2/3
 * power, while LloydMax learns non-uniform decision and restoration levels from samples. Only the
 * two uniform quantizers write and read their step through a stream; the others throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Jaldefen.Fennonia.Compression
{
    public class UniformQuantizer : IQuantizer
    {
        /// <summary>
        /// Cached reciprocal of delta, so Quantize multiplies instead of dividing. The constructor
        /// and Deserialize both rebuild it whenever delta changes.
        /// </summary>
        private double invDelta;
        public double Delta { get { return delta; } }
        private double delta = 1; // quantisation step size
        public UniformQuantizer(double delta)
        {
            this.delta = delta;
            invDelta = 1.0/delta;
        }

        /// <summary>
        /// Only the step is written, and Deserialize reads it back and recomputes invDelta from it.
        /// </summary>
        public void Serialize(Stream s)
        {
            BinaryWriter bw = new BinaryWriter(s);
            bw.Write(delta);
        }

        public void Deserialize(Stream s)
        {
            BinaryReader br = new BinaryReader(s);
            delta = br.ReadDouble();
            invDelta = 1.0/delta;
        }
        /// <summary>
        /// Math.Round sends halves to the even integer. With delta 0.5, the value 1.25 scales to
        /// 2.5 and gives index 2, while 1.3 gives index 3, which restores to 1.5.
        /// </summary>
        public int Quantize(double v)
        {
            return (int)Math.Round(v*invDelta);
        }

        public double Restore(int q)
        {
            return q*delta;
        }

        public double QR(double v)
        {
            return Restore(Quantize(v));
        }
    }

    public class LloydMax : IQuantizer
    {
        // array of restoration levels
        private double[] ys;
        // array of decision levels
        private double[] xs;
        // position of the zero decision level in xs array
        private int zeropos;

        /// <summary>
        /// Sorts the caller's samples array in place, then starts from equally spaced levels and
        /// alternates centroid and midpoint updates. It stops once no decision level moves more
        /// than delta/5000000, and it needs at least one sample.
        /// </summary>
        public void Train(double[] samples, double delta)
        {
            Array.Sort(samples);

            double min = samples[0];
            double max = samples[samples.Length - 1];

            double range = max - min;
            // Example: samples spanning 0 to 3.5 with delta 1 give four restoration levels and
            // decision levels 1, 2 and 3. Restoration levels 1 to 3 start at 1.5, 2.5 and 3.5, and
            // level 0 stays 0 until its first centroid.
            ys = new double[(int)Math.Ceiling(range / delta)];
            xs = new double[ys.Length-1];
            // initial decision levels are distributed uniformly in given range
            for (int i = 0; i < xs.Length; i++)
			{
			    xs[i] = min + (i+1)*delta;
                // initial restoration levels are centered in decision intervals
                ys[i + 1] = xs[i] + delta / 2;
			}

            // run iterations of Lloyd-Max algorithm while decision bounds are moving more than
            // $delta / 5000000
            double dmax = delta;
            while(dmax > (delta/5000000))
            {
                dmax = 0;
                // update restoration levels (centroids)
                int j = 0;
                // Because the samples are sorted, one pass of j walks each interval in turn. An
                // interval without samples keeps its previous restoration level.
                for (int i = 0; i < ys.Length; i++)
                {
                    // sum for computing sample mean
                    double sum = 0;
                    int cnt = 0;
                    // the end of interval
                    double bound = (i<xs.Length)?xs[i]:double.MaxValue;
                    while(j < samples.Length && samples[j] < bound)
                    {
                        sum += samples[j];
                        cnt++;
                        j++;
                    }

                    if (cnt != 0)
                        ys[i] = sum / cnt;
                }

                // update decision levels (get midpoints between restoration levels)
                for (int i = 0; i < xs.Length; i++)
			    {
                    // compute mean of restoration levels on either side of decision level
                    double newBound = (ys[i] + ys[i + 1]) / 2.0;
                    double d = Math.Abs(xs[i] - newBound);
                    xs[i] = newBound;
				    if(d > dmax)
                        dmax = d;
			    }
            }

            // zeropos counts the decision levels below zero, so the interval holding zero gets
            // index 0 and the intervals below it get negative indices.
            zeropos = 0;
            while (zeropos < xs.Length && xs[zeropos] < 0)
                zeropos++;
        }

        public void Deserialize(Stream s)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Linear scan for the first decision level above v. Values past the last level fall into
        /// the top interval.
        /// </summary>
        public int Quantize(double v)
        {
            for (int i = 0; i < xs.Length; i++)
            {
                if (v < xs[i])
                    return i - zeropos;
            }
            return xs.Length - zeropos;
        }

        public double Restore(int q)
        {
            // Adding zeropos undoes the shift applied in Quantize, and an index outside the
            // trained range throws on the array access.
            return ys[q + zeropos];
        }

        public void Serialize(Stream s)
        {
            throw new NotSupportedException();
        }
    }
    public class CollectingUniformQuantizer : IQuantizer
    {
        public List<double> Values { get { return values; } set { values = value; } }
        private double delta = 1; // quantisation step size

        private List<double> values = new List<double>();

        public CollectingUniformQuantizer(double delta)
        {
            // The stored step is one hundredth of the given value, and this divided step is what
            // Serialize writes and Deserialize reads back.
            this.delta = delta/100;
        }

        public void Serialize(Stream s)
        {
            BinaryWriter bw = new BinaryWriter(s);
            bw.Write(delta);
        }

        public void Deserialize(Stream s)
        {
            BinaryReader br = new BinaryReader(s);
            delta = br.ReadDouble();
        }
        public int Quantize(double v)
        {
            int q = (int)Math.Round(v/delta);
            // Every quantized input is appended to Values, so the list grows with each call until
            // it is replaced through the setter.
            values.Add(v);
            return q;
        }

        public double Restore(int q)
        {
            return q*delta;
        }
    }
    public class SqrQuantizer : IQuantizer
    {
        private double delta = 1; // quantisation step size
        public SqrQuantizer(double d)
        {
            delta = d;
        }

        public void Deserialize(Stream s)
        {
            throw new NotSupportedException();
        }

        public int Quantize(double v)
        {
            // Magnitudes are compressed by the 2/3 power before uniform rounding, and then the
            // sign is reapplied. With delta 1, -8 maps to 8^(2/3) = 4 and index -4, and Restore
            // raises 4 to the 3/2 power, giving back -8.
            double c = Math.Pow(Math.Abs(v), 2 / 3.0);
            int q = (int)Math.Round(c / delta);
            if (v < 0) q = -q;
            return q;
        }

        public double Restore(int q)
        {
            double dq = q * delta;

            dq = Math.Pow(Math.Abs(dq), 3 / 2.0);
            if (q < 0) dq = -dq;

            return dq;
        }

        public void Serialize(Stream s)
        {
            throw new NotSupportedException();
        }
    }
}
