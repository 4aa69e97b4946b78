using System;
using Jaldefen.Graphics.D3DUT;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// Draws the bounding box of an unstructured grid as its 12 edges.
    /// </summary>
    public class D3DUTBoundingBox : IDisposable
    {
        private VertexBuffer vertexBuffer;
        private Device device;

        /// <summary>
        /// Rebuilds the edges from the grid's bounding box.
        /// </summary>
        /// <param name="device">Video device</param>
        /// <param name="unstructuredGrid">Grid whose box is drawn</param>
        public void Update(Device device, UnstrGrid unstructuredGrid)
        {
            this.device = device;
            // Expects 24 endpoints, where each consecutive pair is one edge. This matches the
            // 12-line LineList in Draw.
            float[][] ends = UGridBoundingBox.EdgeEnds(unstructuredGrid);
            CustomVertex.PositionColored[] vertices = new CustomVertex.PositionColored[24];
            for (int i = 0; i < 24; i++)
                vertices[i] = new CustomVertex.PositionColored(ends[i][0], ends[i][1], ends[i][2], Color.Gray.ToArgb());

            // Releases the previous buffer, so Update can be called repeatedly.
            if (vertexBuffer != null)
                vertexBuffer.Dispose();
            vertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionColored), 24, device, Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Managed);
            vertexBuffer.SetData(vertices, 0, LockFlags.None);
        }

        /// <summary>
        /// Draws the edges, in the world transform of the grid set before.
        /// </summary>
        public void Draw()
        {
            // Draw needs Update to have run first, which supplies the device and buffer. Lighting
            // is off so the gray vertex color shows unchanged.
            device.RenderState.Lighting = false;
            device.RenderState.ColorVertex = true;
            device.VertexFormat = CustomVertex.PositionColored.Format;
            device.SetStreamSource(0, vertexBuffer, 0);
            device.DrawPrimitives(PrimitiveType.LineList, 0, 12);
        }

        public void Dispose()
        {
            if (vertexBuffer != null)
                vertexBuffer.Dispose();
        }
    }
}
