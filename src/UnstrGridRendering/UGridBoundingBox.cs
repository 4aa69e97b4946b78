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
         float[][] ends = EdgeEnds(unstructuredGrid);
         CustomVertex.PositionColored[] vertices = new CustomVertex.PositionColored[24];
         // 24 vertices, two per edge, in the order EdgeEnds returns, so LineList pairs them into
         // the 12 edges.
         for (int i = 0; i < 24; i++)
            vertices[i] = new CustomVertex.PositionColored(ends[i][0], ends[i][1], ends[i][2], System.Drawing.Color.Gray.ToArgb());

         if (vertexBuffer != null)
            vertexBuffer.Dispose();
         // The previous buffer is disposed above before the new one replaces it, so repeated
         // updates do not accumulate buffers.
         vertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionColored), 24, device, Usage.WriteOnly, CustomVertex.PositionColored.Format, Pool.Managed);
         vertexBuffer.SetData(vertices, 0, LockFlags.None);
      }

      /// <summary>
      /// Draws the edges, in the world transform of the grid set before.
      /// </summary>
      public void Draw()
      {
         // Update must have run first, because it sets device and vertexBuffer. Lighting is off so
         // the gray vertex colour is drawn unchanged.
         device.RenderState.Lighting = false;
         device.RenderState.ColorVertex = true;
         device.VertexFormat = CustomVertex.PositionColored.Format;
         device.SetStreamSource(0, vertexBuffer, 0);
         // 12 line primitives consume all 24 vertices.
         device.DrawPrimitives(PrimitiveType.LineList, 0, 12);
      }

      /// <summary>
      /// The two ends (x, y, z) of each of the 12 edges of the grid's bounding box; D3DUTBoundingBox draws them too.
      /// </summary>
      internal static float[][] EdgeEnds(UnstrGrid unstructuredGrid)
      {
         BoundingBox box = unstructuredGrid.BoundingBox;
         float[][] ends = new float[24][];
         int index = 0;
         // corner i has max in coordinate k when bit k of i is set; an edge joins corners differing in one bit
         for (int i = 0; i < 8; i++)
            for (int k = 0; k < 3; k++)
               if ((i & (1 << k)) == 0)
               {
                  ends[index++] = corner(box, i);
                  // Each of the 8 corners pairs with a neighbour for every clear bit, which gives
                  // 12 edges. For example, corner 0 (all min) joins corner 1 (max x), corner 2
                  // (max y) and corner 4 (max z).
                  ends[index++] = corner(box, i | (1 << k));
               }
         return ends;
      }

      private static float[] corner(BoundingBox box, int i)
      {
         float[] c = new float[3];
         for (int k = 0; k < 3; k++)
            c[k] = (float)((i & (1 << k)) == 0 ? box.MinPoint[k] : box.MaxPoint[k]);
         return c;
      }

      public void Dispose()
      {
         if (vertexBuffer != null)
            vertexBuffer.Dispose();
      }
   }
}
