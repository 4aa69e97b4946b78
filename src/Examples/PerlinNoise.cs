/*
 * Holds a regular lattice of random values, one lattice per coordinate axis, and smoothly
 * interpolates it to give a noise value at any position. The constructor sizes each lattice from
 * the per-axis resolutions, with resolution+1 points per axis flattened into one array. It fills
 * the lattice with values drawn from the shared generator and scaled by that axis's limit.
 * getValueAt finds the cell that contains a position and reads its 2^dim corner values through
 * getElementAt. It then collapses those corners one axis at a time with cosine weighting. A
 * position from 0 to 1 on every axis falls inside the lattice.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

namespace Examples
{
    // Perlin Noise
    class PerlinNoise
    {
        /// <summary>
        /// Holds the cell count per axis; each axis has one more lattice point than cells.
        /// </summary>
        int[] resolutions;
        double[] limits;
        /// <summary>
        /// array[c] holds the random values for output coordinate c across the whole flattened
        /// lattice.
        /// </summary>
        double[][] array;
        /// <summary>
        /// Holds the stride of each axis in the flattened index: axis 0 has stride 1, and axis i
        /// has the product of (resolution+1) over all lower axes.
        /// </summary>
        int[] multipliers;

        // Nastavi hodnotu do vektoru jednotlivych souradnic.
        void setElementAt(int[] indices, double value,int coord)
        {
            int real_index = 0;
            
            //Dopocitani realneho indexu do vektoru
            for (int i = 0; i < indices.Length; i++)
            {
                // Example: resolutions {2,3} give multipliers {1,3}, so indices {2,1} map to 2*1 +
                // 1*3 = 5.
                real_index += indices[i] * multipliers[i];
            }
            array[coord][real_index] = value;
        }

        // Ziska hodnotu z vektoru jednotlivych souradnic.
        double getElementAt(int[] indices, int coord)
        {
            int real_index = 0;

            //Dopocitani realneho indexu do vektoru
            for (int i = 0; i < indices.Length; i++)
            {
                real_index += indices[i] * multipliers[i];
            }

            return array[coord][real_index];
        }

        // Vrati hodnotu na zadanem hexastenu
        public double getValueAt(double[] position, int coord)
        {
            // Dimenze prostoru
            int dim = position.Length;

            // pocet vrcholu hexastenu
            int corners = 1;
            for (int i = 0; i < dim; i++)
            {
                corners *= 2;
            }

            // pole hodnot na dopovidajicich vrcholech
            double[] values = new double[corners];

            // souradnice pozice hexastenu (index v mrizce)
            int[] hex_array = new int[position.Length];
            for (int i = 0; i < dim; i++)
            {
                // Computes the cell index on axis i, clamped to resolution-1 so that a position of
                // exactly 1.0 uses the last cell and its upper corner stays on the lattice.
                // Example: resolution 4 and position 0.6 give (int)2.4 = 2.
                hex_array[i] = Math.Min((int)(position[i] / (1.0 / resolutions[i])), resolutions[i] - 1);
            }
   
            // pole nasobicu bitove masky
            int[] maskXpos = new int[dim];
            maskXpos[0] = 0x01;
            for (int i = 1; i < dim; i++)
            {
                maskXpos[i] = maskXpos[i - 1] * 2;
            }

            // souradnice aktualniho sousedniho bodu
            int[] pos = new int[dim];
            
            for(int i=0;i<values.Length;i++){
                for (int j = 0; j < dim; j++)
                {
                    // Bit j of corner number i picks the lower (0) or upper (1) lattice point on
                    // axis j, so values is ordered with axis 0 as the lowest bit.
                    pos[j] = ((i & maskXpos[j]) == 0 ? 0 : 1) + hex_array[j];
                }
                values[i] = getElementAt(pos, coord);
            }

            for (int i = 0; i < dim; i++)
            {
                // Computes how far the position lies across its cell on axis i, as a fraction from
                // 0 to 1.
                double value = (position[i] - hex_array[i] * (1.0 / resolutions[i])) / (1.0 / resolutions[i]);
                // Applies a cosine ease: a fraction of 0 gives 0, 0.5 gives 0.5 and 1 gives 1,
                // with zero slope at both ends.
                double coef = (-Math.Cos(value * Math.PI) + 1.0) / 2.0;
                double[] temp_values = new double[values.Length / 2];
                for (int j = 0; j < temp_values.Length; j++)
                    temp_values[j] = values[2 * j] * (1.0 - coef) + values[2 * j + 1] * coef;
                values = temp_values;
            }

            return values[0];
        }

        // Konstruktor- predpokladame, ze rozlisení a omezeni ma stejnou dimenzi
        // (coz pokud uzivatel nevyplni predane parametry, zarucujeme metodami generatoru)
        public PerlinNoise(int[] resolutions,double[] limits, Random generator)
        {
            this.resolutions = (int[])resolutions.Clone();
            this.limits = (double[])limits.Clone();
            multipliers = new int[resolutions.Length];
            
            // vypocet nasobicu pro dfoci hlustoty
            for (int i = 0; i < resolutions.Length; i++)
            {
                multipliers[i]=1;
                for (int j = 0; j < i; j++)
                {
                    // Example: resolutions {2,3,4} give multipliers {1,3,12}.
                    multipliers[i] *= resolutions[j] + 1;
                }
            }

            int pointsCoord = 1;
            for (int i = 0; i < resolutions.Length; i++)
            {
                // Counts the lattice points as the product of (resolution+1); for example, {2,3}
                // gives 3*4 = 12.
                pointsCoord *= resolutions[i] + 1;
            }

            array = new double[resolutions.Length][];

            // Initializace hodnot v jednotlivy souradnicich
            for (int i = 0; i < resolutions.Length; i++)
            {
                array[i] = new double[pointsCoord];
            }
            
            for (int i = 0; i < resolutions.Length; i++)
            {
                for (int j = 0; j < pointsCoord; j++)
                {
                    // Each value is spread evenly from -limit/2 to +limit/2 for its axis. Because
                    // the generator is read in a fixed order, the same seeded generator yields the
                    // same lattice.
                    array[i][j] = (generator.NextDouble() - 0.5)*limits[i];
                }
            }
        }
    }
}
