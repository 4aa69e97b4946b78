/*
 * Moves every point of an unstructured grid by a sum of noise layers. Execute builds
 * FrequencyCount PerlinNoise generators from one random source. Each layer doubles the lattice
 * resolution and multiplies the amplitude by DecayConstant. Each point is then normalised against
 * the bounding box, and the summed noise for each coordinate is added to it. The result reuses the
 * input grid's structure with a new point array and is kept between runs, while the property
 * setters flag a rebuild.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Examples
{
    // Position Randomizer
    class PositionRandomizer : Module
    {
        public PositionRandomizer()
        {
            AddInPort("Input mesh", typeof(UnstrGrid));
            AddOutPort("Output mesh", typeof(UnstrGrid));
        }

        /// <summary>
        /// Holds the noise amplitude per coordinate for the first layer. Each generated value lies
        /// within ±limit/2.
        /// </summary>
        private double[] limits = new double[] { 0.001, 0.001, 0.001, 0.001 };
        private int seed = 0;
        private bool paramsChanged = true;
        private int freqCount = 3;
        private double decayConst = 0.5;
        /// <summary>
        /// Holds the lattice cells per axis for the first layer, which doubles with each later
        /// layer.
        /// </summary>
        private int[] resolutions = new int[] { 25, 25, 25, 25 };

        UnstrGrid result;
        Random random;

        public int FrequencyCount
        {
            get { return freqCount; }
            set 
            {
                freqCount = value;
                paramsChanged = true;
            }
        }

        public double DecayConstant
        {
            get { return decayConst; }
            set
            {
                decayConst = value;
                paramsChanged = true;
            }
        }

        public int Seed
        {
            get { return seed; }
            set
            {
                seed = value;
                paramsChanged = true;
            }
        }

        public double[] Limits
        {
            get { return limits; }
            set 
            {
                limits = value;
                paramsChanged = true;
            }
        }

        public int[] Resolutions
        {
            get { return resolutions; }
            set 
            {
                resolutions = value;
                paramsChanged = true;
            }
        }

        // Module execute
        public override void Execute()
        {
            // A seed of 0 uses an unseeded generator, so the output is rebuilt with fresh noise on
            // every run even when nothing has changed.
            if (paramsChanged || seed == 0 || !IsDataSame("Input mesh"))
            {
                if (seed == 0)
                {
                    random = new Random();
                }
                else
                {
                    // A nonzero seed repeats the same noise for the same inputs and settings.
                    random = new Random(seed);
                }

                UnstrGrid unstrGrid = (UnstrGrid)GetInput("Input mesh");
                UniformDataArray points = unstrGrid.Points;
                
                // Skalovci koeficienty
                IPoint p = (IPoint)points[0];
                // The dimension is taken from the first point, which is read directly.
                int dim = p.Length;
                double[] scale_limits = new double[dim];

                for (int i = 0; i < scale_limits.Length; i++)
                {
                    if (i < limits.Length)
                    {
                        scale_limits[i] = limits[i];
                    }
                    else
                    {
                        scale_limits[i] = 0;
                    }
                }

                result = unstrGrid.ShallowCopy();

                BoundingBox box = unstrGrid.BoundingBox;

                PerlinNoise[] generators = new PerlinNoise[freqCount];

                int[] resols = new int[dim];
                double[] lims = new double[dim];
                for (int i = 0; i < dim; i++)
                {
                    // Only the first dim entries of Resolutions and Limits are copied, so both
                    // need at least dim entries; the defaults have four.
                    resols[i] = resolutions[i];
                    lims[i] = limits[i];
                }

                // Example with the defaults and three layers: resolutions 25, 50 and 100, with
                // amplitudes 0.001, 0.0005 and 0.00025.
                for (int i = 0; i < freqCount; i++)
                {
                    // All layers draw from the same generator in turn, so the seed fixes every
                    // layer.
                    generators[i] = new PerlinNoise(resols, lims, random);
                    for (int j = 0; j < dim; j++)
                    {
                        lims[j] = lims[j] * decayConst;
                        resols[j] *= 2;
                    }
                }


                UniformDataArray new_points
                    = new UniformDataArray(unstrGrid.Points.ElemType,
                                           unstrGrid.Points.Count);

                double[] position = new double[dim];

                for (int i = 0; i < new_points.Count; i++)
                {
                    // srovnani indexu do cislu 0.0- 1.0
                    for (int j = 0; j < dim; j++)
                    {
                        // Each coordinate is shifted by the box minimum and divided by the longest
                        // diagonal. That diagonal is at least as long as any side, so positions
                        // fall between 0 and 1.
                        position[j] = (((IPoint)unstrGrid.Points[i])[j] -
                                        box.MinPoint[j]) / box.MaxDiag;
                    }
                    new_points[i] = unstrGrid.Points[i].DeepCopy();

                    // posunuti bodu na novou pozici
                    for (int j = 0; j < dim; j++)
                    {
                        double scalar = 0;
                        for (int k = 0; k < freqCount; k++)
                        {
                            // Noise axis j gives the displacement for coordinate j. The position
                            // array is cloned for each call.
                            scalar += generators[k].getValueAt((double[])position.Clone(),j);                            
                        }
                        ((IPoint)new_points[i])[j] += scalar;
                    }
                }

                result.Points = new_points;

                // false marks newly computed data here, while the stored-result branch passes
                // true.
                SetOutput("Output mesh", result, false);

                paramsChanged = false;
            }
            else
            {
                SetOutput("Output mesh", result, true);
            }
        }
    }
}
