using Microsoft.DirectX.Direct3D;
using System;
using Jaldefen.Fennonia.Visualization;
using Microsoft.DirectX;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
   /// <summary>
   /// Wraps one SceneObject together with the Direct3D buffers, material and bounding box needed to
   /// draw it. GPU data is rebuilt only when the object's ModificationTime changes.
   /// </summary>
   public class SceneObjectWrapper : IDisposable
   {
      #region Attributes
      /// <summary>
      /// Vertex buffer object.
      /// </summary>
      private VertexBufferWrapper vertexBuffer;
      /// <summary>
      /// Index buffer object.
      /// </summary>
      private IndexBufferWrapper[] indexBuffer;
      /// <summary>
      /// Bounding box.
      /// </summary>
      private UGridBoundingBox boundingBox;
      /// <summary>
      /// Object transformation matrix.
      /// </summary>
      private Matrix transformMatrix;
      /// <summary>
      /// Source data.
      /// </summary>
      private SceneObject sceneObject;
      /// <summary>
      /// Source material.
      /// </summary>
      private MaterialWrapper material;
      /// <summary>
      /// Last data modification time.
      /// </summary>
      private long lmtSceneObject;
      #endregion

      #region Constructor(s)
      public SceneObjectWrapper()
      {
         lmtSceneObject = 0;
         vertexBuffer = new VertexBufferWrapper();
         material = new MaterialWrapper();
         boundingBox = new UGridBoundingBox();
         transformMatrix = new Matrix();
      }
      #endregion

      #region Cycle function(s)
      /// <summary>
      /// Is called in each main cycle. Updates data.
      /// </summary>
      /// <param name="device">Direct3D device to be used.</param>
      /// <param name="sceneObject">Scene object to be wrapped.</param>
      public void Update(Device device, SceneObject sceneObject)
      {
         // Any difference triggers a rebuild, including a time that moves backwards. Because the
         // stored time starts at 0, an object whose ModificationTime is still 0 counts as already
         // up to date.
         if (lmtSceneObject != sceneObject.ModificationTime)
         {
            // Must be stored before updateBuffers, which reads the field rather than the
            // parameter.
            this.sceneObject = sceneObject;
            updateBuffers(device);
            material.Update(sceneObject.Material, sceneObject.MaterialEnable);
            if (sceneObject.TextureObj != null)
               sceneObject.TextureObj.Update(device);
            if (sceneObject.ShowBoundingBox)
               boundingBox.Update(device, sceneObject.UnstructuredGrid);

            // Recorded only after every update step has run, so an exception part way through
            // leaves the old time and the next cycle retries.
            lmtSceneObject = sceneObject.ModificationTime;
         }
      }

      /// <summary>
      /// Is called in each main cycle. Draw wrapped data.
      /// </summary>
      /// <param name="device">Direct3D device to be used.</param>
      /// <param name="frame">Selected time step.</param>
      public void Draw(Device device, int frame)
      {
         // Check layer number and selected time step.
         if (sceneObject.frame == -1 || sceneObject.frame == frame)
         {
            // Only a Transform3D sets the world matrix. Otherwise the device keeps whatever world
            // transform was set last.
            if (sceneObject.UnstructuredGrid.Transform is Transform3D)
            {
               transform3DToMatrix(sceneObject.UnstructuredGrid.Transform);
               device.Transform.World = transformMatrix;
            }

            // Show object and draw it.
            if (sceneObject.ShowSceneObject)
            {
               setRenderState(device);
               material.SetMaterial(device);
               if (sceneObject.TextureObj != null)
                  sceneObject.TextureObj.SetTexture(device, sceneObject);
               else
                  device.SetTexture(0, null);

               // Set vertex buffer as data source and draw points.
               vertexBuffer.SetVertexBuffer();
               // One point is drawn per vertex. This happens when the grid has no cell ids or the
               // render mode is Points.
               if (indexBuffer.Length == 0 || sceneObject.Render == RenderElements.Points)
                  device.DrawPrimitives(PrimitiveType.PointList, 0, vertexBuffer.Count);
               else
                  foreach (IndexBufferWrapper ibw in indexBuffer)
                     ibw.SetIndexBuffer();
            }
            if (sceneObject.ShowBoundingBox)
               boundingBox.Draw();
         }
      }

      /// <summary>
      /// Element [i, j] of the transform goes to M(j+1)(i+1). For example, [0, 3] becomes M41, the
      /// slot Direct3D uses for x translation.
      /// </summary>
      private void transform3DToMatrix(Transform3D transform)
      {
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
      /// Set render state drawing mode.
      /// </summary>
      /// <param name="device">Actual device.</param>
      private void setRenderState(Device device)
      {
         device.RenderState.Lighting = sceneObject.Lighting;
         // These casts pass the scene object's numbers straight through, so they must match the
         // Direct3D enum values.
         device.RenderState.FillMode = (FillMode)sceneObject.FillMode;
         device.RenderState.CullMode = (Cull)sceneObject.Cull;
         device.RenderState.ShadeMode = (ShadeMode)sceneObject.ShadeMode;
         device.RenderState.NormalizeNormals = sceneObject.NormalizeNormals;
         device.RenderState.ColorVertex = sceneObject.ColorVertex;
         device.RenderState.PointSize = sceneObject.PointSize;
      }

      /// <summary>
      /// Update buffers from the source.
      /// </summary>
      /// <param name="device">Actual device.</param>
      private void updateBuffers(Device device)
      {
         vertexBuffer.Update(device, sceneObject);
         // The array is replaced only when the number of cell ids changes. Otherwise the existing
         // wrappers are reused and updated in place.
         if (indexBuffer == null || indexBuffer.Length != sceneObject.UnstructuredGrid.GetCellIds().Count)
            indexBuffer = new IndexBufferWrapper[sceneObject.UnstructuredGrid.GetCellIds().Count];
         // Slots are paired with cell ids by position, so a wrapper keeps its cell id only while
         // GetCellIds enumerates in the same order.
         int i =0;
         foreach (string ct in sceneObject.UnstructuredGrid.GetCellIds())
         {
            if (indexBuffer[i] == null)
               indexBuffer[i] = new IndexBufferWrapper();
            indexBuffer[i].Update(device, sceneObject.UnstructuredGrid.GetCells(ct), vertexBuffer);
            i++;
         }
      }
      #endregion

      /// <summary>
      /// Both buffers and their entries can still be null if Update never ran.
      /// </summary>
      public void Dispose()
      {
         if (vertexBuffer != null)
            vertexBuffer.Dispose();
         if (indexBuffer != null)
            foreach (IndexBufferWrapper ibw in indexBuffer)
               if (ibw != null)
                  ibw.Dispose();
         if (boundingBox != null)
            boundingBox.Dispose();
      }
   }
}
