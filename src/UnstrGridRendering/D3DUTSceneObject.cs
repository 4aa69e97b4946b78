/*
 * Turns a SceneObject's unstructured grid into Direct3D resources and draws it. When the object's
 * ModificationTime has changed, Update stores the object and refreshes the vertex buffer, one
 * D3DUTIndexBuffer per cell id group (all sharing that vertex buffer), the material and, if it is
 * shown, the bounding box. Draw then applies the grid's transform and render state, binds the
 * material and vertices, and draws either a point list or every index buffer. Draw reads
 * sceneObject, which only Update assigns, so Update must come first. Dispose releases the vertex,
 * index and bounding-box buffers.
 */
using System;
using Jaldefen.Graphics.D3DUT;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// Class plot an instance of IUnstructuredGrid
    /// </summary>
    public class D3DUTSceneObject : IDisposable
    {
        D3DUTVertexBuffer vertexBuffer;      // Vertex buffer
        /// <summary>
        /// One entry per cell id returned by GetCellIds, matched to the ids by position.
        /// </summary>
        D3DUTIndexBuffer[] indexBuffer;     // Index buffer
        D3DUTBoundingBox boundingBox;
        Matrix transformMatrix;             // Matrix to apply all transformations for instance
        SceneObject sceneObject;
        D3DUTMaterial material;
        long lmtSceneObject;                // Modification time

        /// <summary>
        /// Initialize an instance
        /// </summary>
        public D3DUTSceneObject()
        {
            lmtSceneObject = 0;
            vertexBuffer = new D3DUTVertexBuffer();
            material = new D3DUTMaterial();
            boundingBox = new D3DUTBoundingBox();
            transformMatrix = new Matrix();
        }

        /// <summary>
        /// Update SceneObject
        /// </summary>
        /// <param name="device">Video device</param>
        /// <param name="sceneObject">SceneObject</param>
        public void Update(Device device, SceneObject sceneObject)
        {
            // Skips all GPU work while the object is unchanged.
            if (lmtSceneObject != sceneObject.ModificationTime)
            {
                this.sceneObject = sceneObject;
                updateBuffers(device);
                material.Update(sceneObject.Material, sceneObject.MaterialEnable);
                // The bounding box is rebuilt only if it is visible at the time of the update.
                if (sceneObject.ShowBoundingBox) boundingBox.Update(device, sceneObject.UnstructuredGrid);
                lmtSceneObject = sceneObject.ModificationTime;
            }
        }

        public void Draw(Device device)
        {
            // Apply all transformation from SceneObject
            if (sceneObject.UnstructuredGrid.Transform is Transform3D)
            {
                transform3DToMatrix(sceneObject.UnstructuredGrid.Transform);
                device.Transform.World = transformMatrix;
            }

            if (sceneObject.ShowSceneObject)
            {
                setRenderState(device);
                material.SetMaterial(device);
                vertexBuffer.SetVertexBuffer();
                // With no cell groups, or when only points are requested, each vertex is drawn as
                // a point instead of going through the index buffers.
                if (indexBuffer.Length == 0 || sceneObject.Render == RenderElements.Points)
                    device.DrawPrimitives(PrimitiveType.PointList, 0, vertexBuffer.Count);
                else
                    foreach (var item in indexBuffer)
                        item.SetIndexBuffer();
            }
            if (sceneObject.ShowBoundingBox) boundingBox.Draw();
        }

        /// <summary>
        /// Convert Transform3D  from FENNONIA.visualization to Matrix
        /// </summary>
        /// <param name="transform">Transform3D</param>
        private void transform3DToMatrix(Transform3D transform)
        {
            // Copies transposed: element [r, c] lands in M(c+1)(r+1), so transform[0, 3] becomes
            // M41 and transform[3, 0] becomes M14.
            transformMatrix.M11 = transform[0, 0];
            transformMatrix.M12 = transform[1, 0];
            transformMatrix.M13 = transform[2, 0];
            transformMatrix.M14 = transform[3, 0];

            transformMatrix.M21 = transform[0, 1];
            transformMatrix.M22 = transform[1, 1];
            transformMatrix.M23 = transform[2, 1];
            transformMatrix.M24 = transform[3, 1];

            transformMatrix.M31 = transform[0, 2];
            transformMatrix.M32 = transform[1, 2];
            transformMatrix.M33 = transform[2, 2];
            transformMatrix.M34 = transform[3, 2];

            transformMatrix.M41 = transform[0, 3];
            transformMatrix.M42 = transform[1, 3];
            transformMatrix.M43 = transform[2, 3];
            transformMatrix.M44 = transform[3, 3];
        }

        /// <summary>
        /// Set Direct3D device's render state for plotting
        /// </summary>
        /// <param name="device">Video device</param>
        private void setRenderState(Device device)
        {
            // These seven states are set on every draw, so values left by an object drawn earlier
            // are overwritten.
            device.RenderState.Lighting = sceneObject.Lighting;
            device.RenderState.FillMode = sceneObject.FillMode;
            device.RenderState.CullMode = sceneObject.Cull;
            device.RenderState.ShadeMode = sceneObject.ShadeMode;
            device.RenderState.NormalizeNormals = sceneObject.NormalizeNormals;
            device.RenderState.ColorVertex = sceneObject.ColorVertex;
            device.RenderState.PointSize = sceneObject.PointSize;
        }

        /// <summary>
        /// Update vertex buffer, all bindings datasets and index buffer
        /// </summary>
        /// <param name="device">Video device</param>
        private void updateBuffers(Device device)
        {
            // Vertex buffer
            vertexBuffer.Update(device, sceneObject);

            System.Diagnostics.Debug.WriteLine("Cells count> " + sceneObject.UnstructuredGrid.GetCellIds().Count);
            // Index buffer
            if (indexBuffer == null || indexBuffer.Length != sceneObject.UnstructuredGrid.GetCellIds().Count)
            {
                indexBuffer = new D3DUTIndexBuffer[sceneObject.UnstructuredGrid.GetCellIds().Count];
            }
            int i = 0;
            // Slot i pairs with the i-th cell id, and every group shares the one vertex buffer, so
            // its index width follows that buffer's Count.
            foreach (var item in sceneObject.UnstructuredGrid.GetCellIds())
            {
                System.Diagnostics.Debug.WriteLine(">>"+item);
                // Slots are filled lazily, on the first update that reaches them.
                if (indexBuffer[i] == null) indexBuffer[i] = new D3DUTIndexBuffer();
                indexBuffer[i].Update(device, sceneObject.UnstructuredGrid.GetCells(item), vertexBuffer);
                i++;
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose an instance
        /// </summary>
        public void Dispose()
        {
            if (vertexBuffer != null) vertexBuffer.Dispose();
            // Null entries are skipped, since slots are only created inside updateBuffers.
            if (indexBuffer != null)
                foreach (var item in indexBuffer)
                    if (item != null) item.Dispose();
            if (boundingBox != null) boundingBox.Dispose();
        }

        #endregion
    }
}
