/*
 * Draws an axis triad at the world origin as three lines along X, Y and Z, colored red, green and
 * blue, each sceneOriginSize long. Update builds the vertex buffer whenever the device or size
 * changes, so it must run with a non-null device before Draw. Dispose releases the buffer.
 */
using System;
using Microsoft.DirectX.Direct3D;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    public class SceneOrigin : IDisposable
    {
        private VertexBuffer vertexBuffer;
        private Device device;
        private float sceneOriginSize;

        /// <summary>
        /// A null device and size 0 make the first Update with a real device build the buffer.
        /// </summary>
        public SceneOrigin() { device = null; sceneOriginSize = 0.0f; }

        public void Update(Device device,float sceneOriginSize)
        {
            // Exact float comparison: any change in size, however small, rebuilds the buffer.
            if ( (this.device != device) || (this.sceneOriginSize != sceneOriginSize) )
            {
                this.device = device;
                this.sceneOriginSize = sceneOriginSize;
                createVertexBuffer();
            }
        }

        public void Draw()
        {
            setRenderState();
            // Resetting the world matrix keeps the axes at the origin whatever transform earlier
            // draws left on the device.
            device.Transform.World=Microsoft.DirectX.Matrix.Identity;
            device.VertexFormat = CustomVertex.PositionColored.Format;
            device.SetStreamSource(0, vertexBuffer, 0);
            // Three line primitives consume the six vertices as consecutive pairs.
            device.DrawPrimitives(PrimitiveType.LineList, 0, 3);
        }

        private void setRenderState()
        {
            device.RenderState.Lighting = false;
            device.RenderState.ColorVertex = true;
        }

        private void createVertexBuffer()
        {
            // Vertices come in (origin, endpoint) pairs per axis, with both ends in the axis color
            // so each line is a solid color.
            vertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionColored),
                                            6, device, Usage.WriteOnly, CustomVertex.PositionColored.Format,
                                            Pool.Managed);
            CustomVertex.PositionColored[] data = new CustomVertex.PositionColored[6];
            int i = 0;
            data[i++] = new CustomVertex.PositionColored(
                0, 0, 0, System.Drawing.Color.Red.ToArgb());
            data[i++] = new CustomVertex.PositionColored(
                sceneOriginSize, 0, 0, System.Drawing.Color.Red.ToArgb());

            data[i++] = new CustomVertex.PositionColored(
                0, 0, 0, System.Drawing.Color.Green.ToArgb());
            data[i++] = new CustomVertex.PositionColored(
                0, sceneOriginSize, 0, System.Drawing.Color.Green.ToArgb());

            data[i++] = new CustomVertex.PositionColored(
                0, 0, 0, System.Drawing.Color.Blue.ToArgb());
            data[i++] = new CustomVertex.PositionColored(
                0, 0, sceneOriginSize, System.Drawing.Color.Blue.ToArgb());

            vertexBuffer.SetData(data, 0, LockFlags.None);
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Only the buffer is released; the device reference is kept.
            if ( vertexBuffer != null )
            {
                vertexBuffer.Dispose();
            }
        }
        #endregion
    }
}
