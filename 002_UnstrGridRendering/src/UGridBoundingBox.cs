using System;
using Microsoft.DirectX.Direct3D;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
   /// <summary>
   /// Draws the bounding box of an unstructured grid as its 12 edges.
   /// </summary>
   public class UGridBoundingBox : IDisposable
   {
      private VertexBuffer vertexBuffer;
      private Device device;

      /// <summary>
      /// Rebuilds the edges from the grid's bounding box.
      /// </summary>
      /// <param name="device">Direct3D device to be used.</param>
      /// <param name="unstructuredGrid">Grid whose box is drawn.</param>
      public void Update(Device device, UnstrGrid unstructuredGrid)
      {
         this.device = device;
         BoundingBox box = unstructuredGrid.BoundingBox;
         float[] min = { (float)box.MinPoint[0], (float)box.MinPoint[1], (float)box.MinPoint[2] };
         float[] max = { (float)box.MaxPoint[0], (float)box.MaxPoint[1], (float)box.MaxPoint[2] };

         CustomVertex.PositionColored[] vertices = new CustomVertex.PositionColored[24];
         int index = 0;
         // corner i has max in coordinate k when bit k of i is set; an edge joins corners differing in one bit
         for (int i = 0; i < 8; i++)
            for (int k = 0; k < 3; k++)
               if ((i & (1 << k)) == 0)
               {
                  vertices[index++] = corner(min, max, i);
                  vertices[index++] = corner(min, max, i | (1 << k));
               }

         vertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionColored), 24, device, Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Managed);
         vertexBuffer.SetData(vertices, 0, LockFlags.None);
      }

      /// <summary>
      /// Draws the edges, in the world transform of the grid set before.
      /// </summary>
      public void Draw()
      {
         device.RenderState.Lighting = false;
         device.RenderState.ColorVertex = true;
         device.VertexFormat = CustomVertex.PositionColored.Format;
         device.SetStreamSource(0, vertexBuffer, 0);
         device.DrawPrimitives(PrimitiveType.LineList, 0, 12);
      }

      private static CustomVertex.PositionColored corner(float[] min, float[] max, int i)
      {
         return new CustomVertex.PositionColored(
            (i & 1) == 0 ? min[0] : max[0],
            (i & 2) == 0 ? min[1] : max[1],
            (i & 4) == 0 ? min[2] : max[2],
            System.Drawing.Color.Gray.ToArgb());
      }

      public void Dispose()
      {
         if (vertexBuffer != null)
            vertexBuffer.Dispose();
      }
   }
}
