/*
 * Compresses a triangle-mesh animation whose connectivity stays fixed and writes the stream to a
 * file, then decodes it again to produce the reconstructed animation and the bit rate it reached.
 * Each vertex's positions over all frames form one trajectory vector. A PCA basis is built from
 * these, and each trajectory is reduced to its first baseSize coefficients. The coefficients are
 * then coded along an Edgebreaker traversal of frame 0's triangles, using parallelogram
 * prediction. The traversal handlers overwrite the shared trajectories array with dequantized
 * values as they go, and the final Decode pass rebuilds positions from those values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using System.ComponentModel;

namespace Jaldefen.Fennonia.Compression
{
    [PortInfo("AnimationIn", "Input animation, each frame should have the same connectivity")]
    [PortInfo("AnimationOut", "Simulated decompression result with original vertex indices (can be directly compared with original")]
    [PortInfo("bpfv", "Resulting data rate int bit per frame and vertex")]
    class CompressorCoddyac : Module
    {
        #region parameters

        string fileName = "data.dat";
        [Description("Name of the file to write to.")]
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        /// <summary>
        /// Cached between runs. It is republished unchanged when nothing changed, and when only
        /// settings changed its meshes are reused and only their points are overwritten.
        /// </summary>
        Jaldefen.Fennonia.Visualization.UniformDataArray result = null;
        Scalar bpfv = new Scalar(0);
        /// <summary>
        /// Number of PCA coefficients kept per trajectory, and also the number of residual streams
        /// written; the Basis port can replace it on each run.
        /// </summary>
        int baseSize = 50;
        public int BaseSize
        {
            get { return baseSize; }
            set { baseSize = value; }
        }
        /// <summary>
        /// Average edge length over all frames. It is recomputed only when the input animation
        /// changes and otherwise kept from the previous run; it scales the quantization step.
        /// </summary>
        double avgEdgeLength = 0;
        /// <summary>
        /// Exponent for the basis quantization: the basis is encoded with step 1/2^basisQ, so the
        /// default 20 gives a step of about 9.5e-7.
        /// </summary>
        double basisQ = 20;
        public double BasisQ
        {
            get { return basisQ; }
            set { basisQ = value; }
        }
        /// <summary>
        /// Bits per average edge length; the coefficient step is avgEdgeLength /
        /// 2^quantizationBits.
        /// </summary>
        double quantizationBits = 5;
        public double QuantizationBits
        {
            get { return quantizationBits; }
            set { quantizationBits = value; }
        }
        #endregion

        public CompressorCoddyac()
        {
            
            AddInPort("AnimationIn", typeof(Jaldefen.Fennonia.Visualization.UniformDataArray));
            AddOutPort("AnimationOut", typeof(Jaldefen.Fennonia.Visualization.UniformDataArray));
            AddOutPort("bpfv", typeof(Scalar));
            // When linked, these optional ports replace QuantizationBits, BaseSize and BasisQ at
            // the start of each Execute, so the stored property values are overwritten.
            AddInPort("Quantization", typeof(Scalar), false);
            AddInPort("Basis", typeof(Jaldefen.Fennonia.Numerics.Integer), false);
            AddInPort("BasisQuantization", typeof(Scalar), false);
        }


        #region routines

        /// <summary>
        /// Indexed [vertex][component]. It first holds x,y,z for frame 0, then frame 1 and so on
        /// (length 3 × frameCount). It is then replaced by coefficient vectors that the traversal
        /// handlers quantize in place, and finally by the decoded trajectories.
        /// </summary>
        double[][] trajectories = null;
        /// <summary>
        /// Kept between runs so that the basis can be restored instead of recomputed when the input
        /// animation is unchanged.
        /// </summary>
        PCA pca;
        /// <summary>
        /// Quantized coefficients of the starting triangle's vertices, stored per coefficient index
        /// as left, right, corner.
        /// </summary>
        List<int> firstTriangles = null;
        /// <summary>
        /// One list per coefficient index. Each list holds that coefficient's quantized prediction
        /// residual for every vertex reached after the starting triangle, in traversal order.
        /// </summary>
        List<int>[] residuals = null;
        IQuantizer quantizer;

        private double[] Decode(double[] encoded, params object[] parameters)
        {
            // Turns a dequantized coefficient vector back into a full trajectory with the current
            // basis; it runs once per vertex through ThreadedExecution.
            return pca.Decode(encoded);
        }
        public override void Execute()
        {
            // Nothing changed, so the cached animation and rate are republished without
            // recomputing.
            if (IsAllDataSame() && IsAllUserSettingsSame())
            {
                SetOutput("AnimationOut", result, true);
                SetOutput("bpfv", bpfv);
                return;
            }
            DateTime start = DateTime.Now;
            FileStream file = null;
            try
            {
                //parameters
                if (GetInPort("Quantization").Link != null)
                {
                    quantizationBits = (Scalar)GetInput("Quantization");
                }
                if (GetInPort("BasisQuantization").Link != null)
                {
                    basisQ = (Scalar)GetInput("BasisQuantization");
                }
                if (GetInPort("Basis").Link != null)
                {
                    baseSize = (Integer)GetInput("Basis");
                }

                WriteLog("Quantization", quantizationBits);
                WriteLog("BasisQuantization", basisQ);
                WriteLog("Basis", baseSize);


                // FileMode.Create replaces any existing file. All writes below go to this one
                // stream in order: point count, quantization step, basis, starting-triangle
                // values, baseSize residual streams, then the topology bytes.
                file = new FileStream(fileName, FileMode.Create);
                BinaryWriter binaryWriter = new BinaryWriter(file);

                trajectories = null;

                UniformDataArray input = (UniformDataArray)GetInput("AnimationIn");
                int frameCount = input.Count;
                // Only frame 0's point count and triangles are read; every frame is expected to
                // match them.
                int pointCount = ((TriangleMesh)input[0]).Points.Count;
                TriangleMesh newFrame = (TriangleMesh)input[0];    //must have moving points to transform the animation
                //1. write number of points in a frame
                binaryWriter.Write(pointCount);

                //2. encode residuals
                //2.0 create list with vectors of trajectories
                initTrajectories(input, frameCount, pointCount);

                //3.1 PCA trajectories and construct basis
                if (!IsDataSame("AnimationIn"))
                {
                    // New input: the basis is built from the trajectories and backed up, so that a
                    // later run with the same input but other settings can restore it.
                    pca = new PCA(PCA.PCAMethod.EVD, true);
                    pca.UseBlueBit = false;

                    pca.Data = trajectories;
                    pca.ComputeBasis();
                    pca.BackupBasis();
                }
                else
                {
                    // The input is the same as in the last run, so the stored basis is reused;
                    // this relies on pca having been created by an earlier run.
                    pca.RestoreBasis();
                }

                //3.2. compute average vertex edge for quantization
                UniformDataArray triangles = ((TriangleMesh)input[0]).GetCells(typeof(Triangle))[0];

                if (!IsDataSame("AnimationIn"))
                    avgEdgeLength = getAvgEdgeLength(triangles, input);

                //3.3. perform uniform quantization
                double numQuants = Math.Pow(2, quantizationBits); //number of quants
                double quantSize = 0;   // size of 1 quant

                // Example: an average edge of 0.8 with 5 bits gives 32 quants, so the step is
                // 0.025.
                quantSize = avgEdgeLength / numQuants;   //normalized quantization step for each frame
                quantizer = new UniformQuantizer(quantSize);

                // The step is written right after the point count.
                binaryWriter.Write(quantSize);

                //create threaded execution
                ThreadedExecution<double[], double[]> coefs = new ThreadedExecution<double[], double[]>(trajectories, GetCoefs, ProgressInfo);
                // Projects each trajectory onto the basis in parallel, which gives baseSize
                // coefficients per vertex.
                double[][] coefsj = coefs.Execute();

                //replace input with reconstructed data
                trajectories = coefsj;

                //4.1 save the basis vectors
                double basisScale = Math.Pow(2, basisQ);
                // Writes the basis to the file with quantization step 1/2^basisQ; the coefficient
                // vectors are passed along as well.
                double basisSize = pca.EncodeBasisCobra(file, baseSize, 1.0 / basisScale, trajectories) * 8;
                //work with trajectories as it were the original triangle
                // so compress following using the Edgebreaker

                DateTime mid = DateTime.Now;
                //4.2 write the coeficients for the base
                residuals = new List<int>[baseSize];
                for (int i = 0; i < baseSize; i++)
                {
                    residuals[i] = new List<int>();
                }

                //cherry on top - encode the topology stream
                firstTriangles = new List<int>();
                // Topology is gathered in memory so that it can be appended after the coefficient
                // streams, which are complete only once the traversal has finished.
                MemoryStream topologyStream = new MemoryStream();

                EdgebreakerCompressor compressor = new EdgebreakerCompressor();
                compressor.OutputStream = topologyStream;
                // Both handlers fire during Run: encodeTriangle for the starting triangle and
                // predictAndEncode for each newly reached vertex. Both change trajectories, so the
                // results depend on the traversal order.
                compressor.firstTriangleEventHandler += new EventHandler(this.encodeTriangle);
                compressor.newVectorEventHandler += new EventHandler(this.predictAndEncode);
                compressor.Run(triangles, pointCount);

                WriteLog("Encoded topology[B]", topologyStream.Length);

                // Arithmetic-coded in a fixed order: starting-triangle values first, then one
                // stream per coefficient index.
                ArithCoder.encode(firstTriangles.ToArray(), file);

                //write residuals
                for (int i = 0; i < baseSize; i++)
                {
                    ArithCoder.encode(residuals[i].ToArray(), file);
                }

                //and now the topology
                topologyStream.Position = 0;
                // WriteTo copies the whole buffer no matter where Position stands.
                topologyStream.WriteTo(file);

                WriteLog("Compression time", (DateTime.Now - start).TotalMilliseconds);
                //z1. reconstruct data and produce the output
                ThreadedExecution<double[], double[]> executor = new ThreadedExecution<double[], double[]>(trajectories, Decode);
                // Decodes the quantized coefficients now held in trajectories, which gives
                // positions in the original vertex order.
                double[][] coefsdj = executor.Execute();
                //replace input with reconstructed data
                trajectories = coefsdj;
                // Measured from mid, so it also covers the traversal and the coefficient coding
                // above, not only the Decode pass.
                WriteLog("Decompression time", (DateTime.Now - mid).TotalMilliseconds);

                //prepare result
                if (!IsDataSame("AnimationIn"))
                {
                    // Mesh objects are created only when the input changed, and all of them share
                    // frame 0's triangle array.
                    result = new UniformDataArray(typeof(TriangleMesh), input.Count);
                    for (int i = 0; i < frameCount; i++)
                    {
                        TriangleMesh frame = new TriangleMesh();
                        frame.AddCells("Triangles", triangles);
                        UniformDataArray points = new UniformDataArray(typeof(Point3D), pointCount);
                        frame.Points = points;
                        result[i] = frame;
                    }
                }
                for (int j = 0; j < frameCount; j++)
                {
                    UniformDataArray points = ((TriangleMesh)result[j]).Points;
                    for (int i = 0; i < pointCount; i++)
                    {
                        // Frame j of vertex i sits at offsets 3j to 3j+2 of the decoded
                        // trajectory.
                        Point3D point = new Point3D(trajectories[i][j * 3], trajectories[i][j * 3 + 1], trajectories[i][j * 3 + 2]);
                        points[i] = point;
                    }

                }
                int vert = pointCount * frameCount;    //number of all coordinates
                int size = (int)file.Position;
                double bpfv = ((double)size) / vert;

                SetOutput("AnimationOut", result);
                // Bits per frame and vertex. Example: a 12,000-byte file for 1,000 points over 10
                // frames gives 96,000 / 10,000 = 9.6.
                this.bpfv = new Jaldefen.Fennonia.Numerics.Scalar((double)(8 * file.Position) / (pointCount * input.Count));
                SetOutput("bpfv", this.bpfv);
                WriteLog("bpfv", this.bpfv.Value);
            }
            finally
            {
                // Closes the file on every exit path, including exceptions.
                if (file != null)
                    file.Close();
            }
            return;
        }

        private double[] GetCoefs(double[] data, params object[] parameters)
        {
            // Keeps only the first baseSize coefficients of the projection.
            return pca.GetCoefs(data, baseSize);
        }

        /// <summary>
        /// The starting triangle has no neighbours to predict from, so its coefficients are
        /// quantized directly. Each restored value replaces the original so that later predictions
        /// use decoded data.
        /// </summary>
        private void encodeTriangle(object source, EventArgs args) {
            int left, right, corner;
            TopologyEventData eventData =(TopologyEventData)args;
            left = eventData.LeftCornerVertexIndex;
            right = eventData.RightCornerVertexIndex;
            corner = eventData.CornerVertexIndex;
            for (int i = 0; i < baseSize; i++)
            {
                //left
                int quantized = quantizer.Quantize(trajectories[left][i]);
                firstTriangles.Add(quantized);
                trajectories[left][i] = quantizer.Restore(quantized);
                //right
                quantized = quantizer.Quantize(trajectories[right][i]);
                firstTriangles.Add(quantized);
                trajectories[right][i] = quantizer.Restore(quantized);
                //corner
                quantized = quantizer.Quantize(trajectories[corner][i]);
                firstTriangles.Add(quantized);
                trajectories[corner][i] = quantizer.Restore(quantized);
            }
            
        }

        /// <summary>
        /// Parallelogram prediction per coefficient: left + right − opposite. Example: left 1.0,
        /// right 2.0 and opposite 0.5 predict 2.5; an actual 2.56 leaves a residual of 0.06, which
        /// is quantized and stored.
        /// </summary>
        private void predictAndEncode(object sender, EventArgs args){
            TopologyEventData eventData = (TopologyEventData)args;
            int left = eventData.LeftCornerVertexIndex;
            int right = eventData.RightCornerVertexIndex;
            int currentV = eventData.CornerVertexIndex;
            int opV = eventData.OpositeCornerVertexIndex;
            for (int i = 0; i < baseSize; i++) {
                double prediction = trajectories[left][i] + trajectories[right][i] - trajectories[opV][i];
                double residual = trajectories[currentV][i] - prediction;

                int quantRes = quantizer.Quantize(residual);
                residuals[i].Add(quantRes);
                // Storing the reconstructed value rather than the original keeps predictions based
                // on what a decoder can rebuild, so quantization error does not build up along the
                // traversal.
                trajectories[currentV][i] = prediction + quantizer.Restore(quantRes);
            }
        }
        /// <summary>
        /// Transposes frames into per-vertex trajectories; every frame must have at least
        /// pointCount points.
        /// </summary>
        void initTrajectories(Jaldefen.Fennonia.Visualization.UniformDataArray input, int meshCount, int pointCount) {
            trajectories = new double[pointCount][];
            for (int i = 0; i < pointCount; i++)
            {
                trajectories[i] = new double[meshCount * 3];
                for (int j = 0; j < meshCount; j++)
                {
                    Point3D point = (Point3D)((TriangleMesh)input[j]).Points[i];
                    trajectories[i][j*3] = point.X;
                    trajectories[i][j*3 + 1] = point.Y;
                    trajectories[i][j*3 + 2] = point.Z;
                }
            }
             
        }
        /// <summary>
        /// Undirected edge set, with unused values, read by the parallel per-frame averaging; it is
        /// set only while getAvgEdgeLength(triangles, input) runs.
        /// </summary>
        Dictionary<Line, object> edges = null;
        /// <summary>
        /// computes average length of the edges stored in the edges field for one frame
        /// </summary>
        private double getAvgEdgeLength(UnstrGrid frame, params object[] parameters)
        {
            if (frame == null)
                WriteConsole("Frame is null");
            if (frame.Points == null)
                WriteConsole("Points are null");
            if (edges == null)
                WriteConsole("Edges are null");
            double retVal = 0;
            // Each unique edge is counted once; with no edges the double division gives NaN.
            foreach (Line line in edges.Keys)
            {
                Point3D p1 = (Point3D)frame.Points[line.V1];
                Point3D p2 = (Point3D)frame.Points[line.V2];
                retVal += (p1 - p2).Abs();
            }

            return retVal / edges.Count;
        }
        /// <summary>
        /// Computes average lenght of all edges in the mesh
        /// </summary>
        private double getAvgEdgeLength(UniformDataArray triangles, UniformDataArray input)
        {
            //computes list of edges
            edges = new Dictionary<Line, object>();
            Line line;
            // Each triangle adds three edges, and ContainsKey relies on Line equality to drop
            // edges that neighbouring triangles share.
            foreach (Triangle t in triangles)
            {
                line = new Line(t.V1, t.V2, false);
                if (!edges.ContainsKey(line))
                    edges.Add(line, null);
                line = new Line(t.V2, t.V3, false);
                if (!edges.ContainsKey(line))
                    edges.Add(line, null);
                line = new Line(t.V1, t.V3, false);
                if (!edges.ContainsKey(line))
                    edges.Add(line, null);
            }
            double retVal = 0;
            //computes average length of edges over all frames
            ThreadedExecution<UnstrGrid, double>thrExe = 
                new ThreadedExecution<UnstrGrid,double>((UnstrGrid[])input.Array, getAvgEdgeLength, this.ProgressInfo);
            double[] lengths = thrExe.Execute();
            foreach(double length in lengths)
                retVal += length;
            // The edge set is released after averaging, so the per-frame overload works only while
            // this method runs.
            edges = null;
            GC.Collect();
            // Mean of the per-frame averages. Example: frame averages of 1.0 and 1.2 over two
            // frames give 1.1.
            return retVal / input.Count;
        }
        #endregion
    }
}
