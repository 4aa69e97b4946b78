/*
 * Rebuilds an animation from a compressed file and publishes it on the "Animation" output port.
 * Execute reads, in a fixed order, the vertex count, a quantization step, a PCA basis, the
 * arithmetic-coded first-triangle values and one arithmetic-coded residual array per basis vector.
 * It then lets an EdgebreakerDecompressor read the mesh connectivity from the same stream. While
 * that runs, the decompressor raises events that OnNewTriangle and OnPredict handle by filling
 * per-vertex PCA coefficients held in instance fields. Afterwards each vertex's coefficients are
 * expanded through the basis into a trajectory, and the trajectories are sliced into one
 * TriangleMesh per frame.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Compression
{
    /// <summary>
    /// Decompresses an animation using our CODDYAC algorithm.
    /// </summary>
    [PortInfo("Animation", "Resulting animation. It is likely to have different vertex indices, and therefore it cannot be directly compared with the original. Instead, compare with an animation processed by the DummyCompressor module, which performs renumbering of vertices.")]
    class DecompressorCoddyac : Module
    {
        private string fileName = "animation.dat";

        /// <summary>
        /// The name of an input file to read from.
        /// </summary>
        [System.ComponentModel.Description("Name of the file to load the data from.")]
        [System.ComponentModel.Editor(typeof(System.Windows.Forms.Design.FileNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }


        /// <summary>
        /// Cached output that Execute republishes without rereading the file while the user
        /// settings are unchanged.
        /// </summary>
        private UniformDataArray result = null;


        /// <summary>
        /// Initializes a new instance of the <see cref="DecompressorCoddyac"/> class.
        /// </summary>
        public DecompressorCoddyac()
        {
            // register ports (name, data type)
            AddOutPort("Animation", typeof(UniformDataArray));
        }

        /// <summary>
        /// Indexed [vertex][coefficient]: the event handlers first fill it with baseSize PCA
        /// coefficients, and Execute then replaces each row with the decoded trajectory of 3 *
        /// numFrames coordinates.
        /// </summary>
        private double[][] trajectories;
        /// <summary>
        /// Prediction residuals indexed [coefficient][prediction]; each OnPredict call reads one
        /// column.
        /// </summary>
        private int[][] encoded;
        private int[] encodedFirstTriangles;
        /// <summary>
        /// Read positions into encoded and encodedFirstTriangles; the handlers only advance them,
        /// so Execute resets both before each decode.
        /// </summary>
        private int encodedPointer;
        private int firstTrianglePointer;

        int baseSize;

        private IQuantizer quantizer;

        /// <summary>
        /// For each coefficient, takes three consecutive quantized values in left, right, corner
        /// order, so one call consumes 3 * baseSize entries of encodedFirstTriangles.
        /// </summary>
        private void OnNewTriangle(object sender, System.EventArgs args)
        {
            int left, right, corner;

            var topoInfo = (TopologyEventData)args;
            left = topoInfo.LeftCornerVertexIndex;
            right = topoInfo.RightCornerVertexIndex;
            corner = topoInfo.CornerVertexIndex;

            for (int c = 0; c < baseSize; c++)
            {
                int value = encodedFirstTriangles[firstTrianglePointer];
                ++firstTrianglePointer;
                trajectories[left][c] = quantizer.Restore(value);

                value = encodedFirstTriangles[firstTrianglePointer];
                ++firstTrianglePointer;
                trajectories[right][c] = quantizer.Restore(value);

                value = encodedFirstTriangles[firstTrianglePointer];
                ++firstTrianglePointer;
                trajectories[corner][c] = quantizer.Restore(value);
            }
        }


        /// <summary>
        /// Decodes the coefficients of a newly reached vertex by parallelogram prediction from the
        /// adjacent triangle, adding the stored residual.
        /// </summary>
        private void OnPredict(object sender, System.EventArgs args)
        {
            int left, right, corner, opposite;

            var topoInfo = (TopologyEventData)args;
            left = topoInfo.LeftCornerVertexIndex;
            right = topoInfo.RightCornerVertexIndex;
            corner = topoInfo.CornerVertexIndex;
            opposite = topoInfo.OpositeCornerVertexIndex;

            for (int c = 0; c < baseSize; c++)
            {
                // Example: left 4.0, right 6.0 and opposite 3.0 predict 7.0, and a restored
                // residual of -0.5 gives 6.5.
                double predicted = trajectories[left][c] + trajectories[right][c] - trajectories[opposite][c];
                var codeInt = encoded[c][encodedPointer];
                trajectories[corner][c] = predicted + quantizer.Restore(codeInt);
            }

            // Advanced once per vertex, not once per coefficient, because all baseSize residual
            // arrays share the same index.
            encodedPointer++;
        }

        /// <summary>
        /// Execute the Decompressor module.
        /// </summary>
        public override void Execute()
        {
            // go when the new settings are set
            if (IsAllUserSettingsSame() && result != null)
            {
                SetOutput("Animation", result, true);
            }
            else
            {
                // declarations
                System.IO.FileStream fileStream = null;
                System.IO.BinaryReader reader;


                try
                {
                    fileStream = new System.IO.FileStream(fileName, System.IO.FileMode.Open);
                    reader = new System.IO.BinaryReader(fileStream);

                    // Every later reader continues from the current stream position, so these
                    // fields must be read in exactly this order.
                    var numVertices = reader.ReadInt32();
                    var quantizationFactor = reader.ReadDouble();
                    quantizer = new UniformQuantizer(quantizationFactor);


                    // Read PCA base
                    var pca = new PCA(fileStream, false);

                    // Each basis vector holds x, y and z for every frame, so a length of 30 gives
                    // 10 frames.
                    int numFrames = pca.Basis[0].Length / 3;
                    baseSize = pca.Basis.Length;



                    trajectories = new double[numVertices][];

                    for (int i = 0; i < numVertices; i++)
                        trajectories[i] = new double[baseSize];

                    encoded = new int[baseSize][];
                    encodedPointer = 0;
                    firstTrianglePointer = 0;

                    // Read first triangle vertex values
                    encodedFirstTriangles = ArithCoder.decode(fileStream);

                    // Read prediction errors
                    for (int i = 0; i < baseSize; i++)
                        encoded[i] = ArithCoder.decode(fileStream);

                    // Reconstruct mesh topology
                    var decompressor = new EdgebreakerDecompressor();
                    decompressor.InputStream = fileStream;
                    decompressor.firstTriangleEventHandler += OnNewTriangle;
                    decompressor.newVectorEventHandler += OnPredict;
                    // Run fires the handlers subscribed above, so the coded arrays and the
                    // pointers must be ready before this call; the returned cells are shared by
                    // every frame.
                    var cells = decompressor.Run();

                    // Reconstruct trajectories from the PCA coefficients
                    for (int i = 0; i < numVertices; i++)
                        trajectories[i] = pca.Decode(trajectories[i]);


                    result = new UniformDataArray(typeof(TriangleMesh), numFrames);

                    for (int f = 0; f < numFrames; ++f)
                    {
                        TriangleMesh cm = new TriangleMesh();
                        cm.Points = new UniformDataArray(typeof(Point3D), numVertices);

                        for (int p = 0; p < numVertices; ++p)
                        {
                            // Frame f occupies entries 3f to 3f+2 of a trajectory; for example,
                            // frame 2 reads indices 6, 7 and 8.
                            cm.Points[p] = new Point3D(
                                trajectories[p][3 * f + 0],
                                trajectories[p][3 * f + 1],
                                trajectories[p][3 * f + 2]);
                        }

                        cm.AddCells("triangles", cells);

                        result[f] = cm;
                    }

                    SetOutput("Animation", result, false);
                }

                finally
                {
                    // Closes the file whether decoding succeeded or threw; exceptions still
                    // propagate to the caller.
                    if (fileStream != null)
                        fileStream.Close();
                }
            }
        }

    }
}
