/*
 * Defines event-argument types, a module that scores how far one animation deviates from another,
 * and several coders that write an int array to a stream and read it back. Each coder's decode
 * reads the header fields in the order its encode wrote them. The two delta coders write an Int32
 * contextCount, turn the values into differences and hand them to HuffmanCoder. HuffmanCoder packs
 * bits through a static byte buffer and bit position shared by its private helpers, so encode and
 * decode reset that state first. Its encoder pads the last partial byte.
 */
using System;
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;
using System.IO;
using System.IO.Compression;

namespace Jaldefen.Fennonia.Compression
{
    /// <summary>
    /// Event arguments holding a corner's vertex index, its opposite, left and right corner
    /// indices, and the previous and new triangle indices; every field reads -1 until its setter is
    /// called.
    /// </summary>
    public class TopologyEventData : EventArgs
    {
        #region Properties
        private int corner = -1;
        private int opositeCorner = -1;
        private int leftCorner = -1;
        private int rightCorner = -1;
        private int lastTriangle = -1;
        private int newTriangle = -1;

        public int CornerVertexIndex
        {
            get { return corner; }
            set { corner = value; }
        }

        public int OpositeCornerVertexIndex
        {
            get { return opositeCorner; }
            set { opositeCorner = value; }
        }

        public int LeftCornerVertexIndex
        {
            get { return leftCorner; }
            set { leftCorner = value; }
        }

        public int RightCornerVertexIndex
        {
            get { return rightCorner; }
            set { rightCorner = value; }
        }

        public int LastTriangleIndex
        {
            get { return lastTriangle; }
            set { lastTriangle = value; }
        }

        public int NewTriangleIndex
        {
            get { return newTriangle; }
            set { newTriangle = value; }
        }
        #endregion Properties
    }

    /// <summary>
    /// Event arguments carrying one float progress value, stored and returned unchanged.
    /// </summary>
    public class ProgressEventData : EventArgs
    {
        #region Properties
        private float progress;

        public float Progress
        {
            get { return progress; }
            set { progress = value; }
        }
        #endregion Properties
    }

    /// <summary>
    /// Each input is a UniformDataArray of frames, each frame an UnstrGrid whose points are
    /// compared by index, so AnimationB needs at least as many frames as AnimationA and every frame
    /// of both needs at least as many points as AnimationA's first frame.
    /// </summary>
    [PortInfo("AnimationA", "First input animation")]
    [PortInfo("AnimationB", "Second input animation")]
    [PortInfo("KGError", "KG Error value")]
    class AnimationComparerKG : Module
    {
        #region Fields
        /// <summary>
        /// Last computed error; the else branch of Execute sends it again when nothing needs
        /// recomputing.
        /// </summary>
        private Scalar resultKG;

        /// <summary>
        /// When true, Execute recomputes even if inputs and parameters are unchanged; Execute never
        /// clears it.
        /// </summary>
        private bool recompute = false;
        public bool ForceRecompute
        {
            get { return recompute; }
            set { recompute = value; }
        }

        /// <summary>
        /// Starts true so the first Execute always computes; cleared after each computation.
        /// </summary>
        protected bool paramsChanged = true;
        #endregion

        /// <summary>
        /// Per-frame centroid of AnimationA, indexed [frame, axis] with axes 0, 1, 2 for X, Y, Z;
        /// kept between runs and rebuilt only when AnimationA changed or it is still null.
        /// </summary>
        double[,] means = null;

        #region constructors

        public AnimationComparerKG()
        {
            AddInPort("AnimationA", typeof(UniformDataArray));
            AddInPort("AnimationB", typeof(UniformDataArray));
            AddOutPort("KGError", typeof(Scalar));
        }
        #endregion

        /// <summary>
        /// Execute assigns these before starting the threaded run and GetPartialSums reads them
        /// from every worker, so that assignment has to come first.
        /// </summary>
        UniformDataArray input1;
        UniformDataArray input2;
        int pointCount;

        /// <summary>
        /// Index is the boxed frame number from Execute's contexts array. Returns two sums over the
        /// first pointCount points: [0] squared distances between matching points of A and B, [1]
        /// squared distances of A's points from that frame's centroid. Example: A point (1,0,0), B
        /// point (0,0,0), centroid (0,0,0) adds 1 to each sum.
        /// </summary>
        private double[] GetPartialSums(object index, params object[] parameters)
        {
            int frameIndex = (int)index;
            double[] results = new double[2];

            UnstrGrid i1 = ((UnstrGrid)input1[frameIndex]);
            UnstrGrid i2 = ((UnstrGrid)input2[frameIndex]);

            UniformDataArray i1points = i1.Points;
            UniformDataArray i2points = i2.Points;

            for (int i = 0; i < pointCount; i++)
            {
                Point3D p1 = (Point3D)i1points[i];
                Point3D p2 = (Point3D)i2points[i];

                // Infinite or NaN coordinates in B only write a debug message; the point is still
                // added to the sums.
                if (double.IsInfinity(p2.X) || double.IsInfinity(p2.Y) || double.IsInfinity(p2.Z))
                    WriteDebug("Found infinity");

                if (double.IsNaN(p2.X) || double.IsNaN(p2.Y) || double.IsNaN(p2.Z))
                    WriteDebug("Found NaN");

                results[0] += (p1.X - p2.X) * (p1.X - p2.X);
                results[0] += (p1.Y - p2.Y) * (p1.Y - p2.Y);
                results[0] += (p1.Z - p2.Z) * (p1.Z - p2.Z);

                results[1] += (p1.X - means[frameIndex, 0]) * (p1.X - means[frameIndex, 0]);
                results[1] += (p1.Y - means[frameIndex, 1]) * (p1.Y - means[frameIndex, 1]);
                results[1] += (p1.Z - means[frameIndex, 2]) * (p1.Z - means[frameIndex, 2]);
            }
            return results;

        }

        #region Base overrides

        /// <summary>
        /// Execute method of the module.
        /// </summary>
        public override void Execute()
        {
            // Recomputes when any input changed, parameters changed or ForceRecompute is set;
            // otherwise the cached result is sent again.
            if (!IsAllDataSame() || paramsChanged || recompute)
            {
                input1 = (UniformDataArray)GetInput("AnimationA");
                input2 = (UniformDataArray)GetInput("AnimationB");

                // The point count comes from AnimationA's first frame and is used for every frame
                // of both inputs.
                pointCount = ((UnstrGrid)input1[0]).Points.Count;

                int frameCount = input1.Count;

                // Centroids depend only on AnimationA, so they survive a change that touches only
                // AnimationB.
                if (!IsDataSame("AnimationA") || means == null)
                {
                    means = new double[frameCount, 3];

                    // Coordinates are summed per frame in point-major order, then divided by
                    // pointCount below, leaving each frame's mean position in means.
                    for (int i = 0; i < pointCount; i++)
                        for (int j = 0; j < frameCount; j++)
                        {
                            UnstrGrid input = ((UnstrGrid)input1[j]);
                            Point3D p = (Point3D)(input.Points[i]);
                            means[j, 0] += p.X;
                            means[j, 1] += p.Y;
                            means[j, 2] += p.Z;
                        }

                    for (int i = 0; i < frameCount; i++)
                    {
                        means[i, 0] /= pointCount;
                        means[i, 1] /= pointCount;
                        means[i, 2] /= pointCount;
                    }
                }


                double Tsum = 0;
                double Bsum = 0;

                // Prepare copies for threads
                object[] contexts = new object[frameCount];

                // Each context is the boxed frame index, so GetPartialSums runs once per frame.
                for (int i = 0; i < frameCount; i++)
                    contexts[i] = i;

                // Runs GetPartialSums over all contexts and reports progress through ProgressInfo;
                // Execute returns one two-element array per context.
                ThreadedExecution<object, double[]> execution =
                    new ThreadedExecution<object, double[]>(
                    contexts, GetPartialSums, new ProgressInfoDelegate(ProgressInfo));

                double[][] sumResults = execution.Execute();

                // Addition is order-independent, so the per-frame sums are simply totalled.
                for (int j = 0; j < frameCount; j++)
                {
                    Tsum += sumResults[j][0];
                    Bsum += sumResults[j][1];
                }

                // Bsum is zero only when every point of every AnimationA frame lies on its frame's
                // centroid; using 1 then avoids dividing by zero and the result becomes
                // sqrt(Tsum)*100.
                if (Bsum == 0)
                    Bsum = 1;

                // Root of the summed squared A-to-B distances divided by the root of A's summed
                // squared spread about its centroids, as a percentage. Example: Tsum 4 and Bsum
                // 100 give 2/10*100 = 20.
                resultKG = new Scalar(Math.Sqrt(Tsum) / Math.Sqrt(Bsum) * 100);

                SetOutput("KGError", resultKG);

                WriteLog("KG Error", resultKG.Value);

                // Only paramsChanged is cleared here; ForceRecompute keeps its value.
                paramsChanged = false;
            }
            else
            {
                SetOutput("KGError", resultKG, true);
            }
        }

        #endregion
    }

    /// <summary>
    /// Stores each value as its offset from the array minimum, one byte or two bytes per value,
    /// behind a header of count, minimum and a width flag.
    /// </summary>
    public class DirectCoder
    {
        /// <summary>
        /// Encode int values using DirectCoding
        /// </summary>
        /// <param name="data">Data to be encoded</param>
        /// <param name="target">Output stream</param>
        /// <param name="contextCount">Number of preceding which should be applied onto current value</param>
        /// <remarks>For size efficiency is minimun value of interval used as is, other values are trimmed to 2 Bytes</remarks>
        public static void encode(int[] data, Stream target, int contextCount)
        {
            // A single pass finds min and max; only min is written, max just picks the width.
            // Example [100,103,101]: min 100, range 3, so the stream holds count 3, min 100, flag
            // true and bytes 0, 3, 1.
            int min = int.MaxValue;
            int max = int.MinValue;
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] < min)
                    min = data[i];

                if (data[i] > max)
                    max = data[i];
            }

            BinaryWriter w = new BinaryWriter(target);
            w.Write(data.Length);
            w.Write(min);
            // True when the range is below 255, so every offset fits in a byte; decode uses it to
            // choose ReadByte or ReadUInt16.
            w.Write(max - min < 255);

            if (max - min < 255)
                for (int i = 0; i < data.Length; i++)
                    w.Write((byte)(data[i] - min));
            else
            {
                for (int i = 0; i < data.Length; i++)
                    w.Write((UInt16)(data[i] - min));
            }

            // The writer is flushed but not disposed, so target stays open for further writes.
            w.Flush();
        }

        /// <summary>
        /// Decode int from supplied byte stream
        /// </summary>
        /// <param name="source">Encoded input stream</param>
        /// <returns>Decoded data</returns>
        public static int[] decode(Stream source)
        {
            // Reads count, min and the width flag in encode's order, then adds min back to each
            // offset read at that width.
            BinaryReader r = new BinaryReader(source);
            int count = r.ReadInt32();
            int min = r.ReadInt32();
            bool bytes = r.ReadBoolean();
            int[] result = new int[count];
            for (int i = 0; i < count; i++)
                result[i] = min + (bytes ? r.ReadByte() : r.ReadUInt16());

            return result;
        }
    }

    /// <summary>
    /// Groups values by position modulo contextCount, replaces each by its difference from the
    /// previous value in grouped order, and Huffman codes the differences with one table.
    /// </summary>
    public class DeltaHuffmannCoder
    {
        /// <summary>
        /// Encode int values using DeltaHuffmann coding
        /// </summary>
        /// <param name="data">Data to be encoded</param>
        /// <param name="target">Output stream</param>
        /// <param name="contextCount">Number of preceding values which should be applied onto current value</param>
        public static void encode(int[] data, Stream target, int contextCount)
        {
            // Grouping example with contextCount 3: [a0,b0,c0,a1,b1,c1] becomes
            // [a0,a1,b0,b1,c0,c1], placing values of the same component side by side before
            // differencing.
            int[] reordered = new int[data.Length];
            int size = data.Length / contextCount;
            int index = 0;
            for (int i = 0; i < contextCount; i++)
                for (int j = 0; j < size; j++)
                {
                    reordered[index] = data[contextCount * j + i];
                    ++index;
                }

            // Runs backwards so each subtraction still sees the original predecessor; [5,7,6]
            // becomes [5,2,-1] and the first element stays as it was.
            for (int i = reordered.Length - 1; i > 0; i--)
            {
                reordered[i] = reordered[i] - reordered[i - 1];
            }

            BinaryWriter w = new BinaryWriter(target);
            // contextCount goes out as a plain Int32 and is flushed so it reaches target before
            // HuffmanCoder writes its bits directly to the same stream.
            w.Write(contextCount);
            w.Flush();

            // With one context both index formulas in HuffmanCoder reduce to i, so the reorder
            // flag has no effect here.
            HuffmanCoder.encode(reordered, target, 1, false);
        }

        /// <summary>
        /// Decode int from supplied byte stream
        /// </summary>
        /// <param name="source">Encoded input stream</param>
        /// <returns>Decoded data</returns>
        public static int[] decode(Stream source)
        {
            // Reads contextCount, decodes the differences, prefix-sums them back ([5,2,-1] to
            // [5,7,6]) and then undoes the grouping.
            BinaryReader r = new BinaryReader(source);
            int contextCount = r.ReadInt32();

            int[] reordered = HuffmanCoder.decode(source);
            for (int i = 1; i < reordered.Length; i++)
            {
                reordered[i] += reordered[i - 1];
            }

            int size = reordered.Length / contextCount;

            int[] result = new int[reordered.Length];

            // Inverse of the encoder's grouping: element i of group j returns to position
            // contextCount*i+j.
            for (int i = 0; i < size; i++)
                for (int j = 0; j < contextCount; j++)
                {
                    result[contextCount * i + j] = reordered[j * size + i];
                }

            return result;
        }
    }

    /// <summary>
    /// Like DeltaHuffmannCoder but without grouping: differences are taken in the order given.
    /// </summary>
    class DeltaHuffmannCoderDirect
    {
        /// <summary>
        /// Encode int values using DeltaHuffmann coding
        /// </summary>
        /// <param name="data">Data to be encoded</param>
        /// <param name="target">Output stream</param>
        /// <param name="contextCount">Number of preceding values which should be applied onto current value</param>
        public static void encode(int[] data, Stream target, int contextCount)
        {
            // Runs backwards so each step subtracts the original predecessor; the caller's data
            // array is left holding the differences.
            for (int i = data.Length - 1; i > 0; i--)
            {
                data[i] = data[i] - data[i - 1];
            }

            BinaryWriter w = new BinaryWriter(target);
            w.Write(contextCount);
            w.Flush();

            HuffmanCoder.encode(data, target, 1, true);
        }

        /// <summary>
        /// Decode int from supplied byte stream
        /// </summary>
        /// <param name="source">Encoded input stream</param>
        /// <returns>Decoded data</returns>
        public static int[] decode(Stream source)
        {
            BinaryReader r = new BinaryReader(source);
            // contextCount is read only to step past the header; the decoded differences are
            // prefix-summed in place and returned in stream order.
            int contextCount = r.ReadInt32();

            int[] reordered = HuffmanCoder.decode(source);
            for (int i = 1; i < reordered.Length; i++)
            {
                reordered[i] += reordered[i - 1];
            }

            return reordered;
        }
    }

    /// <summary>
    /// Encode int values using standard GZip
    /// </summary>
    public class ZipCoder
    {
        /// <summary>
        /// Encode int values using standard GZip
        /// </summary>
        /// <param name="data">Data to be encoded</param>
        /// <param name="target">Output stream</param>
        /// <param name="contextCount">Number of preceding which should be applied onto current value</param>
        public static void encode(int[] data, Stream target, int contextCount)
        {
            // Writes Int32 length, Int32 contextCount and the values grouped by position modulo
            // contextCount into a memory stream, then compresses that through GZip; leaveOpen is
            // true so closing the GZipStream does not close target.
            GZipStream g = new GZipStream(target, CompressionMode.Compress, true);

            using (MemoryStream s = new MemoryStream())
            {
                BinaryWriter w = new BinaryWriter(s);
                w.Write(data.Length);
                w.Write(contextCount);

                int size = data.Length / contextCount;
                // Grouping example with contextCount 2: [x0,y0,x1,y1] is written as x0, x1, y0,
                // y1.
                for (int i = 0; i < contextCount; i++)
                {
                    for (int j = 0; j < size; j++)
                    {
                        w.Write(data[j * contextCount + i]);
                    }
                }
                w.Flush();

                s.Position = 0;
                byte[] buffer = s.GetBuffer();
                g.Write(buffer, 0, buffer.Length);
                g.Flush();
                // Close writes the final GZip block and trailer; because of leaveOpen, target
                // itself stays open.
                g.Close();
            }
        }

        /// <summary>
        /// Decode int from supplied byte stream
        /// </summary>
        /// <param name="source">Encoded input stream</param>
        /// <returns>Decoded data</returns>
        public static int[] decode(Stream source)
        {
            // Decompresses, reads length and contextCount, and fills result in the grouped order
            // the encoder used, restoring the original interleaving.
            GZipStream g = new GZipStream(source, CompressionMode.Decompress);
            BinaryReader r = new BinaryReader(g);
            int length = r.ReadInt32();
            int contextCount = r.ReadInt32();

            int size = length / contextCount;

            int[] result = new int[length];

            for (int i = 0; i < contextCount; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    result[j * contextCount + i] = r.ReadInt32();
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Same layout as ZipCoder (length, contextCount, grouped values), written straight through a
    /// DeflateStream rather than a memory stream first.
    /// </summary>
    public class DeflateCoder
    {
        /// <summary>
        /// Encode int values using standard Deflate
        /// </summary>
        /// <param name="data">Data to be encoded</param>
        /// <param name="target">Output stream</param>
        /// <param name="contextCount">Number of preceding which should be applied onto current value</param>
        public static void encode(int[] data, Stream target, int contextCount)
        {
            // leaveOpen is true, so the Close at the end finishes the deflate data without closing
            // target.
            DeflateStream g = new DeflateStream(target, CompressionMode.Compress, true);
            BinaryWriter w = new BinaryWriter(g);
            w.Write(data.Length);
            w.Write(contextCount);

            int size = data.Length / contextCount;
            for (int i = 0; i < contextCount; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    w.Write(data[j * contextCount + i]);
                }
            }
            w.Flush();
            g.Flush();
            g.Close();
        }

        /// <summary>
        /// Decode int from supplied byte stream
        /// </summary>
        /// <param name="source">Encoded input stream</param>
        /// <returns>Decoded data</returns>
        public static int[] decode(Stream source)
        {
            // Reads the same header and grouped order that encode writes, through a decompressing
            // DeflateStream.
            DeflateStream g = new DeflateStream(source, CompressionMode.Decompress);
            BinaryReader r = new BinaryReader(g);
            int length = r.ReadInt32();
            int contextCount = r.ReadInt32();

            int size = length / contextCount;

            int[] result = new int[length];

            for (int i = 0; i < contextCount; i++)
            {
                for (int j = 0; j < size; j++)
                {
                    result[j * contextCount + i] = r.ReadInt32();
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Huffman coder with one code tree per context, writing and reading single bits through static
    /// state; one encode or decode has to finish before another starts, since all calls share that
    /// state.
    /// </summary>
    public class HuffmanCoder
    {
        /// <summary>
        /// buffer holds the byte being filled or consumed; position is the index of the next bit in
        /// it, 0 to 7, counted from the least significant bit.
        /// </summary>
        private static byte buffer = 0;
        private static int position;

        /// <summary>
        /// Encode int values using Huffamnn coding
        /// </summary>
        /// <param name="data">Data to be encoded</param>
        /// <param name="target">Output stream</param>
        /// <param name="contextCount">Number of preceding values which should be applied onto current value</param>
        public static void encode(int[] data, Stream target, int contextCount, bool reorder)
        {
            // Builds a frequency tree and code table per context, then writes contextCount in 10
            // bits, every tree, the data length in 30 bits, and each value's code. With reorder
            // true the context of element i is i % contextCount; otherwise data is split into
            // contextCount consecutive blocks of data.Length/contextCount values.
            position = 0;
            buffer = 0;
            HuffmanNode[] roots = new HuffmanNode[contextCount];
            Dictionary<int, bool[]>[] codetables = new Dictionary<int, bool[]>[contextCount];
            for (int index = 0; index < contextCount; index++)
            {
                Dictionary<int, HuffmanNode> nodes = new Dictionary<int, HuffmanNode>();
                for (int i = 0; i < data.Length / contextCount; i++)
                {
                    int value;
                    // Example with contextCount 2 and data [x0,y0,x1,y1]: with reorder, context 0
                    // counts x0 and x1; without it, context 0 counts x0 and y0.
                    if (reorder)
                        value = data[i * contextCount + index];
                    else
                        value = data[index * (data.Length / contextCount) + i];
                    if (nodes.ContainsKey(value))
                        nodes[value].weight++;
                    else
                        nodes[value] = new HuffmanNode(1, value);
                }

                HuffmanNode[] temp = new HuffmanNode[nodes.Values.Count];
                int c = 0;
                foreach (HuffmanNode n in nodes.Values)
                {
                    temp[c] = n;
                    c++;
                }
                // CompareTo orders by weight only, so temp is sorted from rarest to most frequent
                // value.
                Array.Sort(temp);
                // With a single distinct value the root is that leaf and its code is empty: encode
                // writes no bits per value and decode emits it without reading any.
                if (temp.Length > 1)
                {
                    // Two-queue construction: leaves holds the sorted leaves and joined holds
                    // merged nodes in creation order, whose weights never decrease, so the two
                    // lightest nodes are always among the first two of each list.
                    List<HuffmanNode> leaves = new List<HuffmanNode>(temp);
                    List<HuffmanNode> joined = new List<HuffmanNode>();

                    while (leaves.Count + joined.Count > 1)
                    {
                        List<HuffmanNode> t = new List<HuffmanNode>();
                        if (leaves.Count > 1) t.Add(leaves[1]);
                        if (leaves.Count > 0) t.Add(leaves[0]);

                        if (joined.Count > 1) t.Add(joined[1]);
                        if (joined.Count > 0) t.Add(joined[0]);

                        HuffmanNode[] temp2 = t.ToArray();

                        Array.Sort(temp2);

                        HuffmanNode n1;
                        HuffmanNode n2;
                        n1 = temp2[0];
                        n2 = temp2[1];

                        // Each picked node is removed from its own list, where it can only sit at
                        // index 0 or 1; values identify it because leaf values are distinct
                        // symbols and each joined node gets a fresh HuffmanNode.index value.
                        if (n1.isLeaf)
                        {
                            if (leaves[0].value == n1.value)
                                leaves.RemoveAt(0);
                            else
                                leaves.RemoveAt(1);
                        }
                        else
                        {
                            if (joined[0].value == n1.value)
                                joined.RemoveAt(0);
                            else
                                joined.RemoveAt(1);
                        }

                        if (n2.isLeaf)
                        {
                            if (leaves[0].value == n2.value)
                                leaves.RemoveAt(0);
                            else
                                leaves.RemoveAt(1);
                        }
                        else
                        {
                            if (joined[0].value == n2.value)
                                joined.RemoveAt(0);
                            else
                                joined.RemoveAt(1);
                        }

                        // The lighter node becomes the left child, so its codes get a 0 at this
                        // level.
                        joined.Add(n1.Join(n2));
                    }

                    roots[index] = joined[0];
                }
                else
                    roots[index] = temp[0];

                codetables[index] = new Dictionary<int, bool[]>();
                fillCodeTable(codetables[index], new List<bool>(), roots[index]);
            }

            // writeInt keeps only the low bits, so the header holds contextCount up to 1023 and
            // the length below 2^30.
            writeInt((uint)contextCount, 10, target);
            for (int i = 0; i < contextCount; i++)
            {
                encodeTable(roots[i], target);
            }
            writeInt((uint)data.Length, 30, target);
            int size = data.Length / contextCount;
            // Codes follow the tree bits directly, with no byte alignment between header, trees
            // and data.
            for (int i = 0; i < data.Length; i++)
            {
                bool[] code = null;
                if (reorder)
                    code = codetables[i % contextCount][data[i]];
                else
                    code = codetables[i / size][data[i]];

                for (int index = 0; index < code.Length; index++)
                    writeBit(target, code[index]);
            }
            // Writes the last partial byte, if any, padded with zero bits.
            FlushStream(target);
        }

        /// <summary>
        /// Decode int from supplied byte stream
        /// </summary>
        /// <param name="source">Encoded input stream</param>
        /// <returns>Decoded data</returns>
        public static int[] decode(Stream source)
        {
            // Reads the header and rebuilds each tree, then walks bits: 1 moves right and 0 moves
            // left until a leaf, whose value is output before the walk restarts at the next
            // context's root, cycling 0 to contextCount-1.
            position = 0;
            buffer = 0;
            int contextCount = (int)readInt(10, source);
            HuffmanNode[] roots = new HuffmanNode[contextCount];

            for (int i = 0; i < contextCount; i++)
            {
                roots[i] = new HuffmanNode(0, 0);
                decodeTable(roots[i], source);
            }

            int length = (int)readInt(30, source);
            int[] result = new int[length];

            int index = 0;
            int rootIndex = 0;
            HuffmanNode current = roots[rootIndex];

            // The leaf test comes before any read, so a single-leaf tree yields its value without
            // consuming bits.
            while (index < length)
            {
                if (current.isLeaf)
                {
                    result[index] = current.value;
                    index++;
                    rootIndex++;
                    if (rootIndex == contextCount)
                        rootIndex = 0;
                    current = roots[rootIndex];
                }
                else
                {
                    if (readBit(source))
                        current = current.right;
                    else
                        current = current.left;
                }
            }

            return result;
        }

        /// <summary>
        /// Writes a sign bit and the magnitude of the smallest leaf value in 30 bits, the bit width
        /// of leaf offsets in 6 bits, then the tree in preorder. Example leaves -3 to 4: sign 1,
        /// magnitude 3, width ceil(log2 8) = 3, and each leaf is stored as value+3.
        /// </summary>
        private static void encodeTable(HuffmanNode root, Stream s)
        {
            int min = root.GetMinValue();
            int max = root.GetMaxValue();

            // When every leaf holds the same value, max-min+1 is 1 and each leaf offset takes 0
            // bits.
            int bitCount = (int)Math.Ceiling(Math.Log(max - min + 1, 2));

            if (min < 0)
            {
                writeBit(s, true);
                writeInt((uint)(-min), 30, s);
            }
            else
            {
                writeBit(s, false);
                writeInt((uint)min, 30, s);
            }

            writeInt((uint)bitCount, 6, s);

            encodeNode(root, s, min, bitCount);
        }

        /// <summary>
        /// Reads sign, magnitude and width in encodeTable's order, then rebuilds the tree below
        /// root.
        /// </summary>
        private static void decodeTable(HuffmanNode root, Stream s)
        {
            bool negative = readBit(s);
            int min = (int)readInt(30, s);
            if (negative)
                min = -min;

            int bitCount = (int)readInt(6, s);

            decodeNode(root, s, min, bitCount);
        }

        /// <summary>
        /// Preorder: 1 plus the offset for a leaf, 0 then left subtree then right for an inner
        /// node. Example: leaves 2 (left) and 5 (right), min 2, width 2, produce bits 0, 1,0,0,
        /// 1,1,1.
        /// </summary>
        private static void encodeNode(HuffmanNode node, Stream s, int min, int bitCount)
        {
            if (node.isLeaf)
            {
                writeBit(s, true);
                writeInt((uint)(node.value - min), bitCount, s);
            }
            else
            {
                writeBit(s, false);
                encodeNode(node.left, s, min, bitCount);
                encodeNode(node.right, s, min, bitCount);
            }
        }

        /// <summary>
        /// The caller passes an empty placeholder; this fills it as a leaf or creates two children
        /// and recurses into left first, matching encodeNode's order.
        /// </summary>
        private static void decodeNode(HuffmanNode node, Stream s, int min, int bitCount)
        {
            if (readBit(s))
            {
                node.value = (int)readInt(bitCount, s) + min;
                node.isLeaf = true;
            }
            else
            {
                node.isLeaf = false;
                node.left = new HuffmanNode(0, 0);
                decodeNode(node.left, s, min, bitCount);
                node.right = new HuffmanNode(0, 0);
                decodeNode(node.right, s, min, bitCount);
            }
        }

        /// <summary>
        /// Depth-first walk that appends false for a left edge and true for a right edge, so code
        /// always holds the path to node; a root that is a leaf gets an empty code. A repeated leaf
        /// value only prints a message and keeps the first code.
        /// </summary>
        private static void fillCodeTable(Dictionary<int, bool[]> codetable, List<bool> code, HuffmanNode node)
        {
            if (node.isLeaf)
            {
                if (!codetable.ContainsKey(node.value))
                    codetable.Add(node.value, code.ToArray());
                else
                    Console.WriteLine("Huffmann failure");
            }
            else
            {
                code.Add(false);
                fillCodeTable(codetable, code, node.left);
                code[code.Count - 1] = true;
                fillCodeTable(codetable, code, node.right);
                code.RemoveAt(code.Count - 1);
            }
        }

        /// <summary>
        /// A true bit adds 2^position to buffer, so bits fill from the least significant end; after
        /// the eighth bit the byte is written and buffer cleared.
        /// </summary>
        private static void writeBit(Stream s, bool bit)
        {
            if (bit)
            {
                switch (position)
                {
                    case 0:
                        buffer += 1;
                        break;
                    case 1:
                        buffer += 2;
                        break;
                    case 2:
                        buffer += 4;
                        break;
                    case 3:
                        buffer += 8;
                        break;
                    case 4:
                        buffer += 16;
                        break;
                    case 5:
                        buffer += 32;
                        break;
                    case 6:
                        buffer += 64;
                        break;
                    case 7:
                        buffer += 128;
                        break;
                }
            }
            position++;
            if (position == 8)
            {
                position = 0;
                s.WriteByte(buffer);
                buffer = 0;
            }
        }

        /// <summary>
        /// Writes exactly bitCount bits, least significant first, dropping any higher bits.
        /// Example: n 5 with bitCount 4 writes 1, 0, 1, 0.
        /// </summary>
        private static void writeInt(uint n, int bitCount, Stream s)
        {
            uint filter = 1;
            for (int i = 0; i < bitCount; i++)
            {
                if ((filter & n) != 0)
                    writeBit(s, true);
                else
                    writeBit(s, false);

                filter *= 2;
            }
        }

        /// <summary>
        /// Inverse of writeInt: each set bit adds its weight, so reading 1, 0, 1, 0 gives 1 + 4 =
        /// 5.
        /// </summary>
        private static uint readInt(int bitCount, Stream s)
        {
            uint result = 0;
            uint filter = 1;
            for (int i = 0; i < bitCount; i++)
            {
                if (readBit(s))
                {
                    result += filter;
                }
                filter *= 2;
            }
            return result;
        }

        /// <summary>
        /// Unused high bits of the last byte are zero since only true bits are added; buffer itself
        /// is left as is and encode clears it before the next run.
        /// </summary>
        private static void FlushStream(Stream s)
        {
            if (position != 0) s.WriteByte(buffer);
            position = 0;
        }

        /// <summary>
        /// Reads a fresh byte whenever position is 0 and returns bit number position of it, so
        /// decoding uses the same least-significant-first order as writeBit.
        /// </summary>
        private static bool readBit(Stream s)
        {
            if (position == 0)
            {
                buffer = (byte)s.ReadByte();
            }

            bool result = false;
            switch (position)
            {
                case 0:
                    result = (buffer & 0x01) > 0;
                    break;
                case 1:
                    result = (buffer & 0x02) > 0;
                    break;
                case 2:
                    result = (buffer & 0x04) > 0;
                    break;
                case 3:
                    result = (buffer & 0x08) > 0;
                    break;
                case 4:
                    result = (buffer & 0x10) > 0;
                    break;
                case 5:
                    result = (buffer & 0x20) > 0;
                    break;
                case 6:
                    result = (buffer & 0x40) > 0;
                    break;
                case 7:
                    result = (buffer & 0x80) > 0;
                    break;
            }
            position++;
            if (position == 8) position = 0;
            return result;
        }
    }

    /// <summary>
    /// Leaves carry a symbol value and its count; nodes made by Join carry the summed weight and a
    /// counter value. CompareTo compares weights only.
    /// </summary>
    class HuffmanNode : IComparable<HuffmanNode>
    {
        /// <summary>
        /// Incremented on every Join and not reset by HuffmanCoder, giving each joined node a value
        /// different from earlier ones.
        /// </summary>
        public static int index = 0;

        public int value;
        public int weight;
        public HuffmanNode left;
        public HuffmanNode right;
        public HuffmanNode parent;
        public bool isLeaf = true;

        public HuffmanNode(int weight, int value)
        {
            this.weight = weight;
            this.value = value;
        }

        /// <summary>
        /// This node becomes the left child and target the right; the new node is an inner node
        /// weighing both together.
        /// </summary>
        public HuffmanNode Join(HuffmanNode target)
        {
            HuffmanNode result = new HuffmanNode(weight + target.weight, 0);
            result.left = this;
            result.right = target;
            this.parent = result;
            target.parent = result;
            result.isLeaf = false;
            result.value = index;
            index++;
            return result;
        }

        /// <summary>
        /// Recurses to the leaves only, so the counter values of inner nodes never affect the range
        /// written by encodeTable.
        /// </summary>
        public int GetMinValue()
        {
            if (isLeaf)
                return value;
            return Math.Min(left.GetMinValue(), right.GetMinValue());
        }

        public int GetMaxValue()
        {
            if (isLeaf)
                return value;
            return Math.Max(left.GetMaxValue(), right.GetMaxValue());
        }

        #region IComparable<HuffmanNode> Members

        /// <summary>
        /// Equal weights compare as equal, so Array.Sort leaves their relative order unspecified.
        /// </summary>
        public int CompareTo(HuffmanNode other)
        {
            return weight.CompareTo(other.weight);
        }

        #endregion
    };
}
