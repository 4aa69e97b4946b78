/*
 * Renumbers an animation's vertices into the order in which an Edgebreaker traversal of frame 0
 * reaches them, leaving the positions themselves unchanged. A compression pass records the
 * original index of each vertex as the traversal reaches it. The stream is then decompressed, and
 * each decompression event is paired with the next recorded original index, which relies on both
 * passes raising events in the same order. The point at that index is copied to the new index in
 * every frame. The triangles returned by the decompressor, already in new indices, are attached to
 * every output frame.
 */
using System;
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Compression
{
    [PortInfo("InAnimation", "input animation")]
    [PortInfo("OutAnimation", "Processed animation, unchanged geometry, updated vertex indices")]
    class DummyCompressor : Module
    {
        public DummyCompressor() {
            AddInPort("InAnimation", typeof(Jaldefen.Fennonia.Visualization.UniformDataArray));
            AddOutPort("OutAnimation", typeof(Jaldefen.Fennonia.Visualization.UniformDataArray));
        }

        public override void Execute()
        {
            // Reusing the cache also requires a previous result, because the first run has none.
            if (IsAllDataSame() && IsAllUserSettingsSame() && result != null)
            {
                SetOutput("OutAnimation", result, true);
                return;
            }
            input  = (UniformDataArray)GetInput("InAnimation");

            UnstrGrid firstFrame = (UnstrGrid)input[0];
            UniformDataArray firstTriangles = firstFrame.GetCells(typeof(Triangle))[0];
            int numberOfVertices = firstFrame.Points.Count;
            // Filled by the compression handlers and read back in the same order by the
            // decompression handlers.
            indices = new List<int>();

            using (System.IO.MemoryStream output = new System.IO.MemoryStream())
            {

                EdgebreakerCompressor compressor = new EdgebreakerCompressor();
                compressor.OutputStream = output;
                compressor.firstTriangleEventHandler += new EventHandler(this.newTriangleCompress);
                compressor.newVectorEventHandler += new EventHandler(this.newVertexCompress);
                // Only frame 0's triangles are traversed; the other frames are expected to share
                // its connectivity.
                compressor.Run(firstTriangles, numberOfVertices);

                //create output space
                result = new UniformDataArray(typeof(TriangleMesh), input.Count);
                for (int i = 0; i < input.Count; i++)
                {
                    TriangleMesh tm = new TriangleMesh();
                    tm.Points = new UniformDataArray(typeof(Point3D), numberOfVertices);
                    result[i] = tm;
                }
                //decompress
                output.Position = 0;
                // Must start at zero so that the decompression handlers read the recorded indices
                // from the beginning.
                currentIndex = 0;
                EdgebreakerDecompressor decompressor = new EdgebreakerDecompressor();
                decompressor.InputStream = output;
                decompressor.firstTriangleEventHandler += new EventHandler(this.newTriangleDecompress);
                decompressor.newVectorEventHandler += new EventHandler(this.newVertexDecompress);
                // Returns the triangles in new vertex indices. The handlers write into result
                // during this call, which is why result is created beforehand.
                UniformDataArray transposedTriangles = decompressor.Run();

                for (int i = 0; i < result.Count; i++)
                {
                    TriangleMesh tm = (TriangleMesh)result[i];
                    // Every frame gets the same triangle array.
                    tm.AddCells("triangles", transposedTriangles);                    
                }
            }

            SetOutput("OutAnimation", result);


        }
        List<int> indices = null;

        void newTriangleCompress(object sender, EventArgs args)
        {
            int v1, v2, v3;
            TopologyEventData eventData = (TopologyEventData)args;
            v1 = eventData.LeftCornerVertexIndex;
            v2 = eventData.RightCornerVertexIndex;
            v3 = eventData.CornerVertexIndex;

            indices.Add(v1);
            indices.Add(v2);
            indices.Add(v3);
        }
        void newVertexCompress(object sender, EventArgs args)
        {
            int v;
            TopologyEventData eventData = (TopologyEventData)args;
            v = eventData.CornerVertexIndex;

            indices.Add(v);
        }

        int currentIndex;
        Jaldefen.Fennonia.Visualization.UniformDataArray result = null;
        UniformDataArray input = null;

        void newTriangleDecompress(object sender, EventArgs args)
        {
            int v1, v2, v3;
            TopologyEventData eventData = (TopologyEventData)args;
            v1 = eventData.LeftCornerVertexIndex;
            v2 = eventData.RightCornerVertexIndex;
            v3 = eventData.CornerVertexIndex;
            // Three recorded indices per triangle event, in left, right, corner order, matching
            // newTriangleCompress.
            int ov1 = indices[currentIndex++];
            int ov2 = indices[currentIndex++];
            int ov3 = indices[currentIndex++];
            //compute the triangle with id ov1, ov2, ov3
            copyVertex(ov1, v1);
            copyVertex(ov2, v2);
            copyVertex(ov3, v3);
            
        }

        /// <summary>
        /// Copies the point at original index ov1 to new index v1 in every frame.
        /// </summary>
        void copyVertex(int ov1, int v1) {
            for (int i = 0; i < input.Count; i++)
            {
                UnstrGrid before = (UnstrGrid)input[i];
                UnstrGrid after = (UnstrGrid)result[i];
                after.Points[v1] = before.Points[ov1];
            }
        }

        void newVertexDecompress(object sender, EventArgs args)
        {
            int v1;
            TopologyEventData eventData = (TopologyEventData)args;
            v1 = eventData.CornerVertexIndex;
            int ov1 = indices[currentIndex++];
            //compute the vertex with id v1
            copyVertex(ov1, v1);
        }
    }
}
