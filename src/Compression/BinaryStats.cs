/*
 * Provides adaptive bit-probability models behind IBinaryStats and a module that reads an
 * animation from a binary file. QuantizedStats is a 127-state machine whose shared tables give P0
 * and P1, summing to 1024, and the next state after each bit. ValueContextBinaryStats and
 * ContextBinaryStats keep one such machine per context, chosen either by the last UpdateValue call
 * or by the most recent bits, while BinaryStats only counts zeros and ones. AnimationBinaryLoader
 * parses a fixed binary layout into one triangle mesh per frame, all built from one triangle
 * array, and caches the result until inputs, settings or Reload ask for a new read.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Diagnostics.SymbolStore;

using MathNet.Numerics;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Strings;
using System.IO;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Compression
{
    class QuantizedStats : IBinaryStats
    {
        /// <summary>
        /// State 63 is the centre, where P0 = P1 = 512; lower states favour 0 and higher states
        /// favour 1.
        /// </summary>
        int internalState = 63;

        static int[] p0 = new int[127];
        static int[] p1 = new int[127];
        static int[] trans0 = new int[127];
        static int[] trans1 = new int[127];

        /// <summary>
        /// Builds the shared tables once. Each step j away from 63 multiplies p by spd, so the
        /// outermost state 126 has p0 near 1024 * 0.5 * 0.0375, about 19. States below 63 mirror
        /// those above with p0 and p1 swapped. A bit that agrees with the state moves one state
        /// outward, saturating at 0 and 126, while a disagreeing bit jumps toward the centre.
        /// </summary>
        static QuantizedStats()
        {
            double p = 0.5;
            double spd = Math.Pow(0.0375, 1.0 / 63.0);
            p0[63] = 512;
            p1[63] = 512;
            p1[63] = 512;
            p0[63] = 512;
            trans0[63] = 62;
            trans1[63] = 64;
            
            for (int j = 1; j < 64; j++)
            {
                p *= spd;
                p0[63 + j] = (int)(1024 * p);
                p1[63 + j] = 1024 - p0[63 + j];
                p1[63 - j] = p0[63 + j];
                p0[63 - j] = p1[63 + j];
                trans1[63 + j] = 63 + j + 1;
                trans0[63 - j] = 63 - j - 1;
                double netSpeed = spd * p + (1.0 - spd);
                int nextP = (int)(1024 * netSpeed);
                int pos = 63 + j;
                // Walks down to the state with the largest p0 still below nextP, the blended
                // estimate after a 0. For j = 1: spd ≈ 0.949, p ≈ 0.475, p0[64] = 486 and nextP ≈
                // 513. The walk stops at 63 because p0[62] = 538, so trans0[64] = 63.
                while (p0[pos - 1] < nextP)
                {
                    pos--;
                }
                trans0[63 + j] = pos;
                trans1[63 - j] = 126 - pos;
            }
            trans1[126] = 126;
            trans0[0] = 0;
        }

        public QuantizedStats()
        {  }

        /// <summary>
        /// Seeds the state from the low count bits of index as (zeros+1)/(count+2) scaled to 1024.
        /// With count = 2 and index = 1, p0 = 2 * 1024 / 4 = 512. The state then climbs from 0
        /// while p0 is below the table's p0 and stops at 12 at most, so only states 0 to 12 can be
        /// chosen.
        /// </summary>
        public QuantizedStats(int index, int count)
        {
            int p0 = 1;
            int p1 = 1;
            for (int i = 0; i < count; i++)
            {
                if ((index >> i & 1) > 0)
                    p1++;
                else
                    p0++;
            }
            int max = 1 << count;
            p0 = p0 * 1024 / (count + 2);
            p1 = p1 * 1024 / (count + 2);
            for (internalState = 0; internalState < 12 && p0 < QuantizedStats.p0[internalState]; internalState++) ;
        }

        #region IBinaryStats Members

        public uint P0
        {
            get { return (uint)p0[internalState]; }
        }

        public uint P1
        {
            get { return (uint)p1[internalState]; }
        }

        /// <summary>
        /// Only the state changes here; the new probabilities are read afterwards through P0 and
        /// P1.
        /// </summary>
        public void UpdateBit(bool val)
        {
            if (val)
                internalState = trans1[internalState];
            else
                internalState = trans0[internalState];
        }

        /// <summary>
        /// Has no effect, since this model reacts only to bits.
        /// </summary>
        public void UpdateValue(int val)
        {  }

        #endregion
    }

    /// <summary>
    /// The context is set only by UpdateValue and is not masked, so it must stay between 0 and
    /// 2^order - 1 or the next access is out of range.
    /// </summary>
    class ValueContextBinaryStats : IBinaryStats
    {
        QuantizedStats[] stats;
        int mask;
        int context = 0;

        /// <summary>
        /// Allocates 2^order independent machines, each starting at the centre state; order 4 gives
        /// 16.
        /// </summary>
        public ValueContextBinaryStats(int order)
        {
            int limit = 1 << order;
            mask = limit - 1;
            stats = new QuantizedStats[limit];
            for (int i = 0; i < limit; ++i)
                stats[i] = new QuantizedStats();
        }
        #region IBinaryStats Members

        public uint P0
        {
            get { return stats[context].P0; }
        }

        public uint P1
        {
            get { return stats[context].P1; }
        }

        public void UpdateBit(bool val)
        {
            stats[context].UpdateBit(val);
        }

        public void UpdateValue(int val)
        {
            context = val;
        }

        #endregion
    }

    class ContextBinaryStats : IBinaryStats
    {
        QuantizedStats[] stats;
        int mask;
        int context = 0;

        public ContextBinaryStats(int order)
        {
            int limit = 1 << order;
            mask = limit - 1;
            stats = new QuantizedStats[limit];
            for (int i = 0; i < limit; ++i)
                stats[i] = new QuantizedStats();
        }
        #region IBinaryStats Members

        public uint P0
        {
            get { return stats[context].P0; }
        }

        public uint P1
        {
            get { return stats[context].P1; }
        }

        public void UpdateBit(bool val)
        {
            // The model for the current context learns the bit before the context moves on.
            stats[context].UpdateBit(val);
            // Shifts the bit in and keeps the low order bits: with order 3, context 5 (101)
            // followed by a 1 becomes 1011 & 7 = 3.
            context *= 2;
            if (val) context++;
            context &= mask;
        }

        public void UpdateValue(int val)
        {  }

        #endregion
    }

    /// <summary>
    /// Counts start at one each, so neither probability is zero before any bit is seen.
    /// </summary>
    class BinaryStats : IBinaryStats
    {
        private uint p0 = 1, p1 = 1;
        public uint P0 { get { return p0; } set { p0 = value; } }
        public uint P1 { get { return p1; } set { p1 = value; } }

        public BinaryStats() { }

        #region IBinaryStats Members

        public void UpdateBit(bool val)
        {
            if (val) p1++; else p0++;
        }
        public void UpdateValue(int val) { }

        #endregion
    
        /// <summary>
        /// A target below P0 decodes as 0 (false), and any other target decodes as 1.
        /// </summary>
        public bool getBit(int target) { if (target < p0) return false; else return true; }
    }
}

namespace Jaldefen.Fennonia.Compression
{
	/// <summary>
	/// Loads animation from a binary file.
	/// </summary>
    [PortInfo("Animation", "Loaded animation"),
     PortInfo("FileName", "Name of the file to read. Port connection is not required, if nothing is connected then the module uses the FileName property")]
    class AnimationBinaryLoader : Module
    {
        private string fileName = "animation.dat";
        private UniformDataArray result = null;
        private bool reload = false;

        public AnimationBinaryLoader()
        {
			AddOutPort("Animation", typeof(UniformDataArray));
			AddInPort("FileName", typeof(FennoniaString), false);
        }

        [
			Description("Name of the file to read from. Only used when the FileName port is unconnected."),
			Editor(typeof(FileNameEditor), typeof(UITypeEditor))
		]
		public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public bool Reload
        {
            get { return reload; }
            set { reload = value; }
        }

        /// <summary>
        /// Reuses the cached frames when inputs and user settings are unchanged and Reload is off;
        /// otherwise the whole file is read again.
        /// </summary>
        public override void Execute()
        {
			if (IsAllDataSame() && IsAllUserSettingsSame() && !reload)
			{
				SetOutput("Animation", result, true);
			}
			else
			{
				// A linked port overwrites the stored name, and that name stays after the link is
				// removed.
				if (GetInPort("FileName").Link != null)
				{
					FennoniaString fileName = (FennoniaString)GetInput("FileName");
					this.fileName = fileName.Value;
				}
                // Layout, little-endian as BinaryReader reads it: an int triangle count and three
                // ints per triangle, then an int frame count, an int point count and one byte each
                // for the normals and single-precision flags. After that, for each frame and
                // point, come three coordinates and, when normals are present, three normal
                // components.
                using (BinaryReader b = new BinaryReader(File.Open(this.fileName, FileMode.Open)))
                {
                    int numOfTriangles = b.ReadInt32();
                    // Built once and handed to every frame mesh.
                    UniformDataArray tris = new UniformDataArray(typeof(Triangle), numOfTriangles);
                    for (int i = 0; i < tris.Count; i++)
                    {
                        int t0 = b.ReadInt32();
                        int t1 = b.ReadInt32();
                        int t2 = b.ReadInt32();
                        tris[i] = new Triangle(t0, t1, t2);
                    }
                    int numOfFrames = b.ReadInt32();
                    int numOfPoints = b.ReadInt32();
                    bool writeNormals = b.ReadBoolean();
                    bool vector3float = b.ReadBoolean();
                    
                    result = new UniformDataArray(typeof(TriangleMesh), numOfFrames);
                    for (int f = 0; f < numOfFrames; f++)
                    {
                        TriangleMesh mesh = new TriangleMesh();
                        UniformDataArray points = new UniformDataArray(typeof(Point3D), numOfPoints);
                        UniformDataArray normals = null;
                        if (writeNormals)
                            normals = new UniformDataArray(typeof(Normal3D), numOfPoints);

                        // Selects 4-byte floats or 8-byte doubles for every coordinate and normal
                        // in the file.
                        if (vector3float)
                        {
                            for (int p = 0; p < numOfPoints; p++)
                            {
                                float pX = b.ReadSingle();
                                float pY = b.ReadSingle();
                                float pZ = b.ReadSingle();
                                points[p] = new Point3D(pX, pY, pZ);
                                if (writeNormals)
                                {
                                    float nX = b.ReadSingle();
                                    float nY = b.ReadSingle();
                                    float nZ = b.ReadSingle();
                                    normals[p] = new Normal3D(nX, nY, nZ);
                                }
                            }
                        }
                        else
                        {
                            for (int p = 0; p < numOfPoints; p++)
                            {
                                double pX = b.ReadDouble();
                                double pY = b.ReadDouble();
                                double pZ = b.ReadDouble();
                                points[p] = new Point3D(pX, pY, pZ);
                                if (writeNormals)
                                {
                                    double nX = b.ReadDouble();
                                    double nY = b.ReadDouble();
                                    double nZ = b.ReadDouble();
                                    normals[p] = new Normal3D(nX, nY, nZ);
                                }
                            }
                        }
                        mesh.Points = points;
                        if (writeNormals)
                            mesh.AddPointAttrs("normals", normals);
                        mesh.AddCells("triangles", tris);
                        result[f] = mesh;
                    }
                }
				SetOutput("Animation", result);
			}
        }
    }
}
