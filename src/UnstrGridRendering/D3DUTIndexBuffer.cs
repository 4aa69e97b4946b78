/*
 * Builds Direct3D index buffers for one group of cells of a single element type and draws them
 * against a shared vertex buffer. Update stores the device, the cells and the vertex buffer. When
 * the cells' ModificationTime differs from the last one seen, it disposes the old buffers and has
 * CreateIndexBuffer choose a builder by the element type's full name. Each builder sets
 * primitiveType and fills indexBuffer with 16-bit indices when the vertex buffer holds fewer than
 * 65535 vertices, and with 32-bit ones otherwise. SetIndexBuffer then binds each buffer in turn
 * and issues the draw call, working out the primitive count from the buffer's size in bytes.
 */
using System;
using System.Collections.Generic;
using Jaldefen.Graphics.D3DUT;
using Jaldefen.Fennonia.Visualization;
using System.Diagnostics;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// Class represent Direct3D index buffer
    /// </summary>
    public class D3DUTIndexBuffer : IDisposable
    {
        /// <summary>
        /// The device, cell group and vertex buffer are reassigned on every Update call and then
        /// read by the builders and by SetIndexBuffer, so Update has to run before either of them.
        /// </summary>
        Device device;
        /// <summary>
        /// Holds one buffer for Triangle and Line groups, one per cell for strips, fans, tetrahedra
        /// and polylines, and one per polyline across all cells for slices; it stays null until the
        /// first build.
        /// </summary>
        IndexBuffer[] indexBuffer;
        /// <summary>
        /// Its Count decides the index width, both when building and when drawing.
        /// </summary>
        D3DUTVertexBuffer vertexBuffer;             // Vertex buffer
        UniformDataArray cells;

        /// <summary>
        /// Set by whichever builder ran last and passed to every draw call in SetIndexBuffer.
        /// </summary>
        PrimitiveType primitiveType;
        /// <summary>
        /// A group whose ModificationTime equals this value, including 0 before any build, is left
        /// unchanged by Update.
        /// </summary>
        long lmtCells;                       // Last modification time

        /// <summary>
        /// Initialize an instance
        /// </summary>
        public D3DUTIndexBuffer()
        {
            // Zero makes the first Update with a nonzero ModificationTime build the buffers.
            lmtCells = 0;
        }

        /// <summary>
        /// Update index buffer
        /// </summary>
        /// <param name="device">Video Device</param>
        /// <param name="cells">Array of cells</param>
        /// <param name="vertexBuffer">Vertex buffer</param>
        public void Update(Device device, UniformDataArray cells, D3DUTVertexBuffer vertexBuffer)
        {
            this.device = device;
            this.cells = cells;
            this.vertexBuffer = vertexBuffer;

            // Rebuilds only when the time differs; otherwise the existing buffers are reused, even
            // though the fields above were just reassigned.
            if (lmtCells != cells.ModificationTime)
            {
                // Releases the previous buffers before a builder replaces the array, so GPU memory
                // from the older build is let go first.
                Dispose();
                CreateIndexBuffer();
                lmtCells = cells.ModificationTime;
                Debug.WriteLine(">> IB Changed..");
            }
        }

        /// <summary>
        /// Set index buffer before rendering
        /// </summary>
        public void SetIndexBuffer()
        {
            // Nothing has been built yet, so nothing is drawn.
            if (indexBuffer == null) return;

            // Matches the element type by its full name, so these strings must agree with the ones
            // in CreateIndexBuffer.
            switch (cells.ElemType.ToString())
            {
                case "Jaldefen.Fennonia.Visualization.Triangle":
                    device.Indices = indexBuffer[0];

                    // The single buffer holds three indices per cell, so the primitive count is
                    // cells.Count; the whole shared vertex buffer is declared as the usable vertex
                    // range.
                    device.DrawIndexedPrimitives(primitiveType, 0, 0, vertexBuffer.Count, 0, cells.Count);
                    break;
                case "Jaldefen.Fennonia.Visualization.TriangleStrip":
                    for (int i = 0; i < indexBuffer.Length; i++)
                    {
                        device.Indices = indexBuffer[i];
                        // The width test repeats the one used at build time, so the divisor turns
                        // bytes back into indices: a 5-point strip with 16-bit indices has 10
                        // bytes, and 10 / 2 - 2 = 3 triangles.
                        if (vertexBuffer.Count < ushort.MaxValue)
                            device.DrawIndexedPrimitives(primitiveType, 0, 0, vertexBuffer.Count, 0, indexBuffer[i].SizeInBytes / 2 - 2);
                        else
                            device.DrawIndexedPrimitives(primitiveType, 0, 0, vertexBuffer.Count, 0, indexBuffer[i].SizeInBytes / 4 - 2);
                    }

                    break;
                case "Jaldefen.Fennonia.Visualization.TriangleFan":
                    for (int i = 0; i < indexBuffer.Length; i++)
                    {
                        device.Indices = indexBuffer[i];
                        // A fan of n points gives n - 2 triangles; with 32-bit indices a 6-point
                        // fan takes 24 bytes, and 24 / 4 - 2 = 4.
                        if (vertexBuffer.Count < ushort.MaxValue)
                            device.DrawIndexedPrimitives(primitiveType, 0, 0, vertexBuffer.Count, 0, indexBuffer[i].SizeInBytes / 2 - 2);
                        else
                            device.DrawIndexedPrimitives(primitiveType, 0, 0, vertexBuffer.Count, 0, indexBuffer[i].SizeInBytes / 4 - 2);
                    }
                    break;
                case "Jaldefen.Fennonia.Visualization.Tetrahedron":
                    for (int i = 0; i < indexBuffer.Length; i++)
                    {
                        device.Indices = indexBuffer[i];
                        // Each six-index strip V1 V2 V3 V4 V1 V2 yields four triangles,
                        // (V1,V2,V3), (V2,V3,V4), (V3,V4,V1) and (V4,V1,V2), which is one per
                        // face.
                        device.DrawIndexedPrimitives(primitiveType, 0, 0, vertexBuffer.Count, 0, 4);
                    }

                    break;
                case "Jaldefen.Fennonia.Visualization.Line":
                    device.Indices = indexBuffer[0];
                    // Two indices per cell, so cells.Count lines.
                    device.DrawIndexedPrimitives(primitiveType, 0, 0, vertexBuffer.Count, 0, cells.Count);
                    break;
                case "Jaldefen.Fennonia.Visualization.PolyLine":
                    for (int i = 0; i < indexBuffer.Length; i++)
                    {
                        device.Indices = indexBuffer[i];
                        // A line strip of n points draws n - 1 segments: 4 points in 16-bit form
                        // take 8 bytes, and 8 / 2 - 1 = 3.
                        if (vertexBuffer.Count < ushort.MaxValue)
                            device.DrawIndexedPrimitives(primitiveType, 0, 0, vertexBuffer.Count, 0, indexBuffer[i].SizeInBytes / 2 - 1);
                        else
                            device.DrawIndexedPrimitives(primitiveType, 0, 0, vertexBuffer.Count, 0, indexBuffer[i].SizeInBytes / 4 - 1);
                    }
                    break;
                case "Jaldefen.Fennonia.Visualization.Slice":
                    for (int i = 0; i < indexBuffer.Length; i++)
                    {
                        device.Indices = indexBuffer[i];
                        // Each slice polyline has its own buffer and is counted the same way as a
                        // PolyLine cell.
                        if (vertexBuffer.Count < ushort.MaxValue)
                            device.DrawIndexedPrimitives(primitiveType, 0, 0, vertexBuffer.Count, 0, indexBuffer[i].SizeInBytes / 2 - 1);
                        else
                            device.DrawIndexedPrimitives(primitiveType, 0, 0, vertexBuffer.Count, 0, indexBuffer[i].SizeInBytes / 4 - 1);
                    }
                    break;
                default:
                    Console.WriteLine(cells.ElemType + " not implemented yet, sorry.");
                    break;
            }
        }

        /// <summary>
        /// Create index buffer
        /// </summary>
        private void CreateIndexBuffer()
        {
            // Each case calls one builder, which also sets primitiveType; for a type that is not
            // listed, no builder runs and only a message is printed.
            switch (cells.ElemType.ToString())
            {
                case "Jaldefen.Fennonia.Visualization.Triangle":
                    CreateTriangleListIB();
                    break;
                case "Jaldefen.Fennonia.Visualization.TriangleStrip":
                    CreateTriangleStripIB();
                    break;
                case "Jaldefen.Fennonia.Visualization.TriangleFan":
                    CreateTriangleFanIB();
                    break;
                case "Jaldefen.Fennonia.Visualization.Tetrahedron":
                    CreateTetrahedronIB();
                    break;
                case "Jaldefen.Fennonia.Visualization.Line":
                    CreateLineListIB();
                    break;
                case "Jaldefen.Fennonia.Visualization.PolyLine":
                    CreateLineStripIB();
                    break;
                case "Jaldefen.Fennonia.Visualization.Slice":
                    CreateSliceIB();
                    break;
                default:
                    Console.WriteLine(cells.ElemType + " not implemented yet, sorry.");
                    break;
            }
        }

        /// <summary>
        /// Builds one line-strip buffer per polyline of every slice, collecting them in a list
        /// because the total is known only after walking all the slices.
        /// </summary>
        private void CreateSliceIB()
        {
            primitiveType = PrimitiveType.LineStrip;
            List<IndexBuffer> ilist = new List<IndexBuffer>();
            for (int i = 0; i < cells.Count; i++)
            {
                Slice slice = cells[i] as Slice;
                for (int j = 0; j < slice.PolyLineCount; j++)
                {
                    PolyLine polyLine = slice.GetPolyLine(j);
                    // USHORT
                    if (vertexBuffer.Count < ushort.MaxValue)
                    {
                        ushort[] indices = new ushort[polyLine.PointCount];
                        for (int k = 0; k < polyLine.PointCount; k++)
                            indices[k] = (ushort)polyLine[k];
                        // Pool.Managed lets Direct3D keep a system-memory copy so the buffer
                        // survives a device reset, and WriteOnly matches the fact that the data is
                        // never read back here.
                        IndexBuffer ib = new IndexBuffer(typeof(ushort), polyLine.PointCount, device, Usage.WriteOnly, Pool.Managed);
                        ib.SetData(indices, 0, LockFlags.None);
                        ilist.Add(ib);
                    }
                    // INT
                    else
                    {
                        // At 65535 or more vertices the indices are copied unchanged into 32-bit
                        // slots.
                        int[] indices = new int[polyLine.PointCount];
                        for (int k = 0; k < polyLine.PointCount; k++)
                            indices[k] = polyLine[k];
                        IndexBuffer ib = new IndexBuffer(typeof(int), polyLine.PointCount, device, Usage.WriteOnly, Pool.Managed);
                        ib.SetData(indices, 0, LockFlags.None);
                        ilist.Add(ib);
                    }
                }
            }

            indexBuffer = new IndexBuffer[ilist.Count];
            // The array can be longer than cells.Count, which is why SetIndexBuffer loops over
            // indexBuffer.Length rather than over the cells.
            ilist.CopyTo(indexBuffer);
        }

        /// <summary>
        /// Makes one buffer per PolyLine cell, holding its point indices in order for drawing as a
        /// line strip.
        /// </summary>
        private void CreateLineStripIB()
        {
            primitiveType = PrimitiveType.LineStrip;
            indexBuffer = new IndexBuffer[cells.Count];

            for (int i = 0; i < cells.Count; i++)
            {
                PolyLine line = (PolyLine)cells[i];
                // USHORT
                if (vertexBuffer.Count < ushort.MaxValue)
                {
                    ushort[] indices = new ushort[line.PointCount];
                    for (int j = 0; j < line.PointCount; j++)
                        indices[j] = (ushort)line[j];
                    indexBuffer[i] = new IndexBuffer(typeof(ushort), line.PointCount, device, Usage.WriteOnly, Pool.Managed);
                    indexBuffer[i].SetData(indices, 0, LockFlags.None);
                }
                // INT
                else
                {
                    int[] indices = new int[line.PointCount];
                    for (int j = 0; j < line.PointCount; j++)
                        indices[j] = line[j];
                    indexBuffer[i] = new IndexBuffer(typeof(int), line.PointCount, device, Usage.WriteOnly, Pool.Managed);
                    indexBuffer[i].SetData(indices, 0, LockFlags.None);
                }
            }
        }

        /// <summary>
        /// Packs every Line cell into one buffer as consecutive V1, V2 pairs; for example, cell 2
        /// fills slots 4 and 5.
        /// </summary>
        private void CreateLineListIB()
        {
            primitiveType = PrimitiveType.LineList;
            indexBuffer = new IndexBuffer[1];

            // USHORT
            if (vertexBuffer.Count < ushort.MaxValue)
            {
                // The size is given in indices, two per line.
                indexBuffer[0] = new IndexBuffer(typeof(ushort), 2 * cells.Count, device, Usage.WriteOnly, Pool.Managed);
                ushort[] indices = new ushort[2 * cells.Count];
                for (int i = 0; i < cells.Count; i++)
                {
                    // The cast to ushort keeps the low 16 bits, which is enough while every index
                    // is below the vertex count.
                    indices[2 * i] = (ushort)((Line)cells[i]).V1;
                    indices[2 * i + 1] = (ushort)((Line)cells[i]).V2;
                }
                indexBuffer[0].SetData(indices, 0, LockFlags.None);
            }
            // INT
            else
            {
                indexBuffer[0] = new IndexBuffer(typeof(int), 2 * cells.Count, device, Usage.WriteOnly, Pool.Managed);
                int[] indices = new int[2 * cells.Count];
                for (int i = 0; i < cells.Count; i++)
                {
                    indices[2 * i] = ((Line)cells[i]).V1;
                    indices[2 * i + 1] = ((Line)cells[i]).V2;
                }
                indexBuffer[0].SetData(indices, 0, LockFlags.None);
            }
        }

        /// <summary>
        /// Create index buffer for Tetrahedron
        /// </summary>
        private void CreateTetrahedronIB()
        {
            // Repeating V1 and V2 after V4 continues the strip, so its four triangles cover all
            // four faces of the cell.
            primitiveType = PrimitiveType.TriangleStrip;
            indexBuffer = new IndexBuffer[cells.Count];

            for (int i = 0; i < cells.Count; i++)
            {
                Tetrahedron tetra = (Tetrahedron)cells[i];
                // USHORT
                if (vertexBuffer.Count < ushort.MaxValue)
                {
                    indexBuffer[i] = new IndexBuffer(typeof(ushort), 6, device, Usage.WriteOnly, Pool.Managed);
                    ushort[] indices = new ushort[6];
                    indices[0] = (ushort)tetra.V1;
                    indices[1] = (ushort)tetra.V2;
                    indices[2] = (ushort)tetra.V3;
                    indices[3] = (ushort)tetra.V4;
                    indices[4] = (ushort)tetra.V1;
                    indices[5] = (ushort)tetra.V2;
                    indexBuffer[i].SetData(indices, 0, LockFlags.None);
                }
                // INT
                else
                {
                    indexBuffer[i] = new IndexBuffer(typeof(int), 6, device, Usage.WriteOnly, Pool.Managed);
                    int[] indices = new int[6];
                    indices[0] = tetra.V1;
                    indices[1] = tetra.V2;
                    indices[2] = tetra.V3;
                    indices[3] = tetra.V4;
                    indices[4] = tetra.V1;
                    indices[5] = tetra.V2;
                    indexBuffer[i].SetData(indices, 0, LockFlags.None);
                }
            }
        }

        /// <summary>
        /// Makes one fan buffer per cell with its points in order; Direct3D uses the first point as
        /// the hub shared by every triangle in the fan.
        /// </summary>
        private void CreateTriangleFanIB()
        {
            primitiveType = PrimitiveType.TriangleFan;
            indexBuffer = new IndexBuffer[cells.Count];

            for (int i = 0; i < cells.Count; i++)
            {
                TriangleFan fan = (TriangleFan)cells[i];
                // USHORT
                if (vertexBuffer.Count < ushort.MaxValue)
                {
                    indexBuffer[i] = new IndexBuffer(typeof(ushort), fan.PointCount, device, Usage.WriteOnly, Pool.Managed);
                    ushort[] indices = new ushort[fan.PointCount];
                    for (int j = 0; j < indices.Length; j++)
                        indices[j] = (ushort)fan.Points[j];
                    indexBuffer[i].SetData(indices, 0, LockFlags.None);
                }
                // INT
                else
                {
                    indexBuffer[i] = new IndexBuffer(typeof(int), fan.PointCount, device, Usage.WriteOnly, Pool.Managed);
                    // The 32-bit branch passes the cell's Points to SetData as they are, while the
                    // 16-bit branch narrows each entry first.
                    indexBuffer[i].SetData(fan.Points, 0, LockFlags.None);
                }
            }
        }

        /// <summary>
        /// Create index buffer for TriangleStrip
        /// </summary>
        private void CreateTriangleStripIB()
        {
            // Makes one strip buffer per cell, with the indices taken in point order.
            primitiveType = PrimitiveType.TriangleStrip;
            indexBuffer = new IndexBuffer[cells.Count];

            for (int i = 0; i < cells.Count; i++)
            {
                TriangleStrip tstrip = (TriangleStrip)cells[i];
                // USHORT
                if (vertexBuffer.Count < ushort.MaxValue)
                {
                    indexBuffer[i] = new IndexBuffer(typeof(ushort), tstrip.PointCount, device, Usage.WriteOnly, Pool.Managed);
                    ushort[] indices = new ushort[tstrip.PointCount];
                    for (int j = 0; j < indices.Length; j++)
                        indices[j] = (ushort)tstrip.Points[j];
                    indexBuffer[i].SetData(indices, 0, LockFlags.None);
                }
                // INT
                else
                {
                    indexBuffer[i] = new IndexBuffer(typeof(int), tstrip.PointCount, device, Usage.WriteOnly, Pool.Managed);
                    indexBuffer[i].SetData(tstrip.Points, 0, LockFlags.None);
                }
            }
        }

        /// <summary>
        /// Create index buffer for TriangleList 
        /// </summary>
        private void CreateTriangleListIB()
        {
            // All triangles share one buffer with three indices per cell; for example, cell 4
            // fills slots 12, 13 and 14.
            primitiveType = PrimitiveType.TriangleList;
            indexBuffer = new IndexBuffer[1];

            // USHORT
            if (vertexBuffer.Count < ushort.MaxValue)
            {
                indexBuffer[0] = new IndexBuffer(typeof(ushort), 3 * cells.Count, device, Usage.WriteOnly, Pool.Managed);
                ushort[] indices = new ushort[3 * cells.Count];
                for (int i = 0; i < cells.Count; i++)
                {
                    indices[3 * i] = (ushort)((Triangle)cells[i]).V1;
                    indices[3 * i + 1] = (ushort)((Triangle)cells[i]).V2;
                    indices[3 * i + 2] = (ushort)((Triangle)cells[i]).V3;
                }
                indexBuffer[0].SetData(indices, 0, LockFlags.None);
            }
            // INT
            else
            {
                indexBuffer[0] = new IndexBuffer(typeof(int), 3 * cells.Count, device, Usage.WriteOnly, Pool.Managed);
                int[] indices = new int[3 * cells.Count];
                for (int i = 0; i < cells.Count; i++)
                {
                    indices[3 * i] = ((Triangle)cells[i]).V1;
                    indices[3 * i + 1] = ((Triangle)cells[i]).V2;
                    indices[3 * i + 2] = ((Triangle)cells[i]).V3;
                }
                indexBuffer[0].SetData(indices, 0, LockFlags.None);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose an instance
        /// </summary>
        public void Dispose()
        {
            // Before the first build there is nothing to release; the array itself is kept, and
            // Update replaces it right after this call.
            if (indexBuffer == null) return;
            foreach (var item in indexBuffer)
                item.Dispose();
        }

        #endregion
    }
}
