/*
 * Turns an unstructured grid's points, plus optional per-point colors, normals or texture
 * coordinates, into one Direct3D-style vertex buffer that is rebuilt only when its inputs change.
 * Update takes the device and scene object and picks a vertex layout from the scene object's
 * preferred attributes. When a named point attribute is missing, it logs a warning and drops to a
 * layout with fewer attributes. The matching update method compares stored modification times and
 * the current format, and calls its create method only when something differs. SetVertexBuffer
 * binds the result to stream 0, so it has no effect until an Update has built a buffer; Dispose
 * frees it.
 */
using System;
using System.Diagnostics;

using Visualization = Jaldefen.Fennonia.Visualization;
using D3DUT = Jaldefen.Graphics.D3DUT;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// One instance owns at most one vertex buffer at a time. Each rebuild disposes the previous
    /// buffer before allocating the next, so repeated Update calls never hold two buffers.
    /// </summary>
    public class D3DUTVertexBuffer: IDisposable
    {
        /// <summary>
        /// Null until the first create method runs. After that it always holds the buffer built by
        /// the most recent rebuild.
        /// </summary>
        private D3DUT.VertexBuffer vertexBuffer;

        /// <summary>
        /// Captured on every Update call. The update and create methods read the color, normal and
        /// texture attribute names from it.
        /// </summary>
        private SceneObject sceneObject;
        /// <summary>
        /// The device passed to the latest Update. New buffers are created on it and
        /// SetVertexBuffer binds to it.
        /// </summary>
        private D3DUT.Device device;
        /// <summary>
        /// Layout of the current buffer. The update methods compare it with their own layout, so
        /// switching layouts forces a rebuild even when no data modification time has changed.
        /// </summary>
        private D3DUT.VertexFormats vertexFormat;
        /// <summary>
        /// Point count taken at the latest Update whose grid had points. It sizes both the buffer
        /// and the fill loops of every create method.
        /// </summary>
        private int count;

        private Visualization.UnstrGrid unstructuredGrid;
        /// <summary>
        /// Modification time of the grid points when the buffer was last built. It starts at 0, and
        /// any difference from the points' current ModificationTime triggers a rebuild.
        /// </summary>
        private long lmtPoints = 0;
        /// <summary>
        /// These times are refreshed only by layouts that use the matching attribute; other layouts
        /// leave them unchanged. For example, going from colored to position-only and back still
        /// rebuilds, because the format check differs even if lmtColor matches.
        /// </summary>
        private long lmtTextureCoords = 0;
        private long lmtColor = 0;
        private long lmtNormal = 0;

        /// <summary>
        /// Vertex count of the latest Update. Draw calls against the bound stream should use this
        /// as the number of vertices.
        /// </summary>
        public int Count
        {
            get { return this.count; }
        }
                
        /// <summary>
        /// Allocates nothing. The device and grid come from the first Update, and no buffer exists
        /// before then.
        /// </summary>
        public D3DUTVertexBuffer()
        {
        }

        /// <summary>
        /// Does nothing before the first successful rebuild. The vertex format is set together with
        /// the stream so the device reads the buffer with the layout it was built in, at stream 0
        /// and byte offset 0.
        /// </summary>
        public void SetVertexBuffer()
        {
            if (vertexBuffer != null)
            {
                device.VertexFormat = vertexFormat;
                device.SetStreamSource(0, vertexBuffer, 0);
            }
        }

        /// <summary>
        /// Stores the device and scene object before any check, so an early return still replaces
        /// them, while the point count, the grid reference and the buffer stay as they were.
        /// </summary>
        public void Update(D3DUT.Device device, SceneObject sceneObject)
        {
            this.device = device;
            this.sceneObject = sceneObject;

            // A grid without points leaves the previous buffer and format untouched.
            if (sceneObject.UnstructuredGrid.Points == null) return;

            count = sceneObject.UnstructuredGrid.Points.Count;
            this.unstructuredGrid = sceneObject.UnstructuredGrid;

            // 65535 is the largest value a 16-bit index can hold. Only a console warning is
            // printed; the buffer is still built with every vertex.
            if (count > ushort.MaxValue)
                Console.WriteLine("[!] Number of vertices (" + count + ") in VertexBuffer is greater than " + ushort.MaxValue + " what should cause problems with rendering on lowend and onboard graphics accelerators.");

            // Each preferred layout checks that its attributes exist by name. Missing ones are
            // logged and dropped, never faked, so the chosen layout always contains only
            // attributes present in the grid.
            switch (sceneObject.PrefferedVertexAttributes)
            {
                case VertexAttributes.None:
                    updatePositionOnlyVB();
                    break;
                // Colors fall back to position only when the color attribute is absent.
                case VertexAttributes.ColorRGBA:
                    if (unstructuredGrid.ContainsPointAttrs(sceneObject.ColorAttributeName))
                        updatePositionColoredVB();
                    else
                    {
                        Console.WriteLine(sceneObject.ToString() + "[!] Point attributes ColorRGBA were not found, using Position only.");
                        updatePositionOnlyVB();
                    }
                    break;
                // Normals fall back to position only when the normal attribute is absent.
                case VertexAttributes.Normal3D:
                    if (unstructuredGrid.ContainsPointAttrs(sceneObject.NormalAttributeName))
                        updatePositionNormalVB();
                    else
                    {
                        Console.WriteLine(sceneObject.ToString() + "[!] Point attributes Normal3D were not found, using Position only.");
                        updatePositionOnlyVB();
                    }
                    break;
                // Normals are tested first and colors second, giving four outcomes. For example,
                // if normals are present and colors missing, the result is PositionNormal with one
                // warning; if both are missing, it is PositionOnly.
                case VertexAttributes.Normal3DColorRGBA:
                    if (unstructuredGrid.ContainsPointAttrs(sceneObject.NormalAttributeName))
                    {
                        if (unstructuredGrid.ContainsPointAttrs(sceneObject.ColorAttributeName))
                            updatePositionNormalColoredVB();
                        else
                        {
                            Console.WriteLine(sceneObject.ToString() + "[!] Point attributes ColorRGBA were not found, using Position and Normal3D only.");
                            updatePositionNormalVB();
                        }
                    }
                    else
                    {
                        if (unstructuredGrid.ContainsPointAttrs(sceneObject.ColorAttributeName))
                        {
                            Console.WriteLine(sceneObject.ToString() + "[!] Point attributes Normal3D were not found, using Position and ColorRGBA only.");
                            updatePositionColoredVB();
                        }
                        else
                        {
                            Console.WriteLine(sceneObject.ToString() + "[!] Point attributes Normal3D and ColorRGBA were not found, using Position only.");
                            updatePositionOnlyVB();
                        }
                    }
                    break;
                // Texture coordinates fall back to position only when their attribute is absent.
                case VertexAttributes.TextureUV:
                    if (unstructuredGrid.ContainsPointAttrs(sceneObject.TextureAttributeName))
                        updatePositionTexturedVB();
                    else
                    {
                        Console.WriteLine(sceneObject.ToString() + "[!] Point attributes TextureUV were not found, using Position only.");
                        updatePositionOnlyVB();
                    }
                    break;
                // Same four-way choice as the normal-plus-color case, with texture coordinates in
                // place of colors. For example, if normals are missing and texture coordinates
                // present, the result is PositionTextured.
                case VertexAttributes.Normal3DTextureUV:
                    if (unstructuredGrid.ContainsPointAttrs(sceneObject.NormalAttributeName))
                    {
                        if (unstructuredGrid.ContainsPointAttrs(sceneObject.TextureAttributeName))
                            updatePositionNormalTexturedVB();
                        else
                        {
                            Console.WriteLine(sceneObject.ToString() + "[!] Point attributes TextureUV were not found, using Position and Normal3D only.");
                            updatePositionNormalVB();
                        }
                    }
                    else
                    {
                        if (unstructuredGrid.ContainsPointAttrs(sceneObject.TextureAttributeName))
                        {
                            Console.WriteLine(sceneObject.ToString() + "[!] Point attributes Normal3D were not found, using Position and TextureUV only.");
                            updatePositionTexturedVB();
                        }
                        else
                        {
                            Console.WriteLine(sceneObject.ToString() + "[!] Point attributes Normal3D and TexturedUV were not found, using Position only.");
                            updatePositionOnlyVB();
                        }
                    }
                    break;
                // Colors are tested first, then texture coordinates; any combination of present
                // attributes picks the matching layout.
                case VertexAttributes.ColorRGBATextureUV:
                    if (unstructuredGrid.ContainsPointAttrs(sceneObject.ColorAttributeName))
                    {
                        if (unstructuredGrid.ContainsPointAttrs(sceneObject.TextureAttributeName))
                            updatePositionColoredTexturedVB();
                        else
                        {
                            Console.WriteLine(sceneObject.ToString() + "[!] Point attributes TextureUV were not found, using Position and ColorRGBA only.");
                            updatePositionColoredVB();
                        }
                    }
                    else
                    {
                        if (unstructuredGrid.ContainsPointAttrs(sceneObject.TextureAttributeName))
                        {
                            Console.WriteLine(sceneObject.ToString() + "[!] Point attributes ColorRGBA were not found, using Position and TextureUV only.");
                            updatePositionTexturedVB();
                        }
                        else
                        {
                            Console.WriteLine(sceneObject.ToString() + "[!] Point attributes ColorRGBA and TexturedUV were not found, using Position only.");
                            updatePositionOnlyVB();
                        }
                    }
                    break;
                // Unknown layouts only log. The buffer and format stay as before, although Count
                // and the grid reference were already replaced above.
                default:
                    Console.WriteLine(sceneObject.ToString() + "[!] " + sceneObject.PrefferedVertexAttributes + " not implemented yet, sorry.");
                    break;
            }
        }

        /// <summary>
        /// Rebuilds when the points have changed or the current buffer uses a different layout. The
        /// time is stored only after the create call returns, so a failed rebuild is retried on the
        /// next Update.
        /// </summary>
        private void updatePositionOnlyVB()
        {
            if (lmtPoints != unstructuredGrid.Points.ModificationTime ||
                vertexFormat != D3DUT.CustomVertex.PositionOnly.Format)
            {
                this.createPositionOnlyVB();

                lmtPoints = unstructuredGrid.Points.ModificationTime;

                Debug.WriteLine(">VertexBuffer changed - position");
            }
        }
        /// <summary>
        /// The format is assigned first because the buffer constructor below reads it. The old
        /// buffer is disposed before its replacement is allocated.
        /// </summary>
        private void createPositionOnlyVB()
        {
            this.vertexFormat = D3DUT.CustomVertex.PositionOnly.Format;
            if (this.vertexBuffer != null) this.vertexBuffer.Dispose();
            // Holds exactly Count vertices, write-only from the CPU side and in the managed pool.
            this.vertexBuffer = new D3DUT.VertexBuffer(typeof(D3DUT.CustomVertex.PositionOnly), Count, device, D3DUT.Usage.WriteOnly, vertexFormat, D3DUT.Pool.Managed);

            D3DUT.CustomVertex.PositionOnly[] vertD3DArr = new D3DUT.CustomVertex.PositionOnly[Count];
            Visualization.Point3D v;

            for (int i = 0; i < Count; i++)
            {
                // The grid points are cast to Point3D, and each coordinate is narrowed to float
                // for the GPU vertex.
                v = (Visualization.Point3D)this.unstructuredGrid.Points[i];
                vertD3DArr[i] = new D3DUT.CustomVertex.PositionOnly((float)v.X, (float)v.Y, (float)v.Z);
            }

            // Uploads the whole array starting at offset 0, replacing all buffer contents.
            this.vertexBuffer.SetData(vertD3DArr, 0, D3DUT.LockFlags.None);
        }

        private void updatePositionColoredVB()
        {
            // Fetched only to read its modification time. Update has already confirmed that the
            // attribute exists under this name.
            Visualization.UniformDataArray colors = unstructuredGrid.GetPointAttrs(sceneObject.ColorAttributeName);

            // Any change to positions or colors, or a different current layout, causes a full
            // rebuild; partial updates are never made.
            if (lmtPoints != unstructuredGrid.Points.ModificationTime ||
                lmtColor != colors.ModificationTime ||
                vertexFormat != D3DUT.CustomVertex.PositionColored.Format)
            {
                // Both times are recorded after the rebuild, so they describe the data now in the
                // buffer.
                this.createPositionColoredVB();

                lmtPoints = unstructuredGrid.Points.ModificationTime;
                lmtColor = colors.ModificationTime;

                Debug.WriteLine(">VertexBuffer changed - position+colors");
            }
        }
        /// <summary>
        /// Same allocation pattern as the position-only case, with a colored vertex type.
        /// </summary>
        private void createPositionColoredVB()
        {
            this.vertexFormat = D3DUT.CustomVertex.PositionColored.Format;
            if (this.vertexBuffer != null) this.vertexBuffer.Dispose();
            this.vertexBuffer = new D3DUT.VertexBuffer(typeof(D3DUT.CustomVertex.PositionColored), Count, device, D3DUT.Usage.WriteOnly, vertexFormat, D3DUT.Pool.Managed);

            D3DUT.CustomVertex.PositionColored[] vertD3DArr = new D3DUT.CustomVertex.PositionColored[Count];
            Visualization.Point3D v; Visualization.ColorRGBA c;
            // Colors are read with the same index as points, so the color array must hold at least
            // Count entries.
            Visualization.UniformDataArray colors = this.unstructuredGrid.GetPointAttrs(sceneObject.ColorAttributeName);

            //create D3D vertex buffer
            for (int i = 0; i < Count; i++)
            {
                v = (Visualization.Point3D)this.unstructuredGrid.Points[i];
                c = (Visualization.ColorRGBA)colors[i];

                // GetInt packs the color into the single integer the colored vertex stores as its
                // diffuse value.
                vertD3DArr[i] = new D3DUT.CustomVertex.PositionColored((float)v.X, (float)v.Y, (float)v.Z, c.GetInt());
            }
            this.vertexBuffer.SetData(vertD3DArr, 0, D3DUT.LockFlags.None);
        }

        private void updatePositionNormalVB()
        {
            // Fetched for its modification time; Update checked beforehand that the normal
            // attribute exists.
            Visualization.UniformDataArray normals = unstructuredGrid.GetPointAttrs(sceneObject.NormalAttributeName);

            // Rebuilds when positions, normals or the layout differ from what the buffer was built
            // with.
            if (lmtPoints != unstructuredGrid.Points.ModificationTime ||
                lmtNormal != normals.ModificationTime ||
                vertexFormat != D3DUT.CustomVertex.PositionNormal.Format)
            {
                this.createPositionNormalVB();

                lmtPoints = unstructuredGrid.Points.ModificationTime;
                lmtNormal = normals.ModificationTime;

                Debug.WriteLine(">VertexBuffer changed - position+normals");
            }
        }
        /// <summary>
        /// Disposes the old buffer and allocates a PositionNormal buffer of Count vertices.
        /// </summary>
        private void createPositionNormalVB()
        {
            this.vertexFormat = D3DUT.CustomVertex.PositionNormal.Format;
            if (this.vertexBuffer != null) this.vertexBuffer.Dispose();
            this.vertexBuffer = new D3DUT.VertexBuffer(typeof(D3DUT.CustomVertex.PositionNormal), Count, device, D3DUT.Usage.WriteOnly, vertexFormat, D3DUT.Pool.Managed);

            D3DUT.CustomVertex.PositionNormal[] vertD3DArr = new D3DUT.CustomVertex.PositionNormal[Count];
            Visualization.Point3D v; Visualization.Normal3D n;
            Visualization.UniformDataArray normals = this.unstructuredGrid.GetPointAttrs(sceneObject.NormalAttributeName);

            //create D3D vertex buffer
            for (int i = 0; i < Count; i++)
            {
                v = (Visualization.Point3D)this.unstructuredGrid.Points[i];
                // Normals are indexed in step with points, and each component is narrowed to
                // float.
                n = (Visualization.Normal3D)normals[i];
                vertD3DArr[i] = new D3DUT.CustomVertex.PositionNormal((float)v.X, (float)v.Y, (float)v.Z, (float)n.Nx, (float)n.Ny, (float)n.Nz);
            }

            this.vertexBuffer.SetData(vertD3DArr, 0, D3DUT.LockFlags.None);
        }

        private void updatePositionNormalColoredVB()
        {
            // Both arrays are looked up by name for their modification times; Update has already
            // confirmed that both exist.
            Visualization.UniformDataArray normals = unstructuredGrid.GetPointAttrs(sceneObject.NormalAttributeName);
            Visualization.UniformDataArray colors = unstructuredGrid.GetPointAttrs(sceneObject.ColorAttributeName);

            // Any of the three data times or the layout differing triggers one full rebuild.
            if (lmtPoints != unstructuredGrid.Points.ModificationTime ||
                lmtNormal != normals.ModificationTime ||
                lmtColor != colors.ModificationTime ||
                vertexFormat != D3DUT.CustomVertex.PositionNormalColored.Format)
            {
                // All three stored times are refreshed only after the rebuild succeeds.
                this.createPositionNormalColoredVB();

                lmtPoints = unstructuredGrid.Points.ModificationTime;
                lmtNormal = normals.ModificationTime;
                lmtColor = colors.ModificationTime;

                Debug.WriteLine(">VertexBuffer changed - position+normals+color");
            }
        }
        /// <summary>
        /// Builds vertices that carry position, normal and packed color.
        /// </summary>
        private void createPositionNormalColoredVB()
        {
            this.vertexFormat = D3DUT.CustomVertex.PositionNormalColored.Format;
            if (this.vertexBuffer != null) this.vertexBuffer.Dispose();
            this.vertexBuffer = new D3DUT.VertexBuffer(typeof(D3DUT.CustomVertex.PositionNormalColored), Count, device, D3DUT.Usage.WriteOnly, vertexFormat, D3DUT.Pool.Managed);

            D3DUT.CustomVertex.PositionNormalColored[] vertD3DArr = new D3DUT.CustomVertex.PositionNormalColored[Count];
            Visualization.Point3D v; Visualization.Normal3D n; Visualization.ColorRGBA c;
            Visualization.UniformDataArray normals = this.unstructuredGrid.GetPointAttrs(sceneObject.NormalAttributeName);
            // Normals and colors must each have at least Count entries, because both are read by
            // the point index.
            Visualization.UniformDataArray colors = this.unstructuredGrid.GetPointAttrs(sceneObject.ColorAttributeName);

            //create D3D vertex buffer
            for (int i = 0; i < Count; i++)
            {
                v = (Visualization.Point3D)this.unstructuredGrid.Points[i];
                n = (Visualization.Normal3D)normals[i];
                c = (Visualization.ColorRGBA)colors[i];
                // Components are narrowed to float, and the color is packed with GetInt.
                vertD3DArr[i] = new D3DUT.CustomVertex.PositionNormalColored((float)v.X, (float)v.Y, (float)v.Z, (float)n.Nx, (float)n.Ny, (float)n.Nz, c.GetInt());
            }

            this.vertexBuffer.SetData(vertD3DArr, 0, D3DUT.LockFlags.None);
        }

        private void updatePositionTexturedVB()
        {
            // Fetched for its modification time; the texture attribute was checked in Update.
            Visualization.UniformDataArray texCoordinates = unstructuredGrid.GetPointAttrs(sceneObject.TextureAttributeName);

            // Rebuilds when positions, texture coordinates or the layout have changed.
            if (lmtPoints != unstructuredGrid.Points.ModificationTime ||
                lmtTextureCoords != texCoordinates.ModificationTime ||
                vertexFormat != D3DUT.CustomVertex.PositionTextured.Format)
            {
                this.createPositionTexturedVB();

                lmtPoints = unstructuredGrid.Points.ModificationTime;
                lmtTextureCoords = texCoordinates.ModificationTime;

                Debug.WriteLine(">VertexBuffer changed - position+texture");
            }
        }
        /// <summary>
        /// Disposes the old buffer and allocates a PositionTextured buffer sized by Count.
        /// </summary>
        private void createPositionTexturedVB()
        {
            this.vertexFormat = D3DUT.CustomVertex.PositionTextured.Format;
            if (this.vertexBuffer != null) this.vertexBuffer.Dispose();
            this.vertexBuffer = new D3DUT.VertexBuffer(typeof(D3DUT.CustomVertex.PositionTextured), Count, device, D3DUT.Usage.WriteOnly, vertexFormat, D3DUT.Pool.Managed);

            D3DUT.CustomVertex.PositionTextured[] vertD3DArr = new D3DUT.CustomVertex.PositionTextured[Count];
            Visualization.Point3D v; Visualization.TextureCoord tc;
            Visualization.UniformDataArray texCoordinates = this.unstructuredGrid.GetPointAttrs(sceneObject.TextureAttributeName);

            //create D3D vertex buffer
            for (int i = 0; i < Count; i++)
            {
                v = (Visualization.Point3D)this.unstructuredGrid.Points[i];
                // Texture coordinates are indexed in step with points, and U and V are narrowed to
                // float.
                tc = (Visualization.TextureCoord)texCoordinates[i];
                vertD3DArr[i] = new D3DUT.CustomVertex.PositionTextured((float)v.X, (float)v.Y, (float)v.Z, (float)tc.U, (float)tc.V);
            }

            this.vertexBuffer.SetData(vertD3DArr, 0, D3DUT.LockFlags.None);
        }

        private void updatePositionNormalTexturedVB()
        {
            // Both arrays are looked up by name; their existence was checked in Update.
            Visualization.UniformDataArray normals = unstructuredGrid.GetPointAttrs(sceneObject.NormalAttributeName);
            Visualization.UniformDataArray texCoordinates = unstructuredGrid.GetPointAttrs(sceneObject.TextureAttributeName);

            // Compares positions, normals and texture coordinates against the stored times, plus
            // the current layout.
            if (lmtPoints != unstructuredGrid.Points.ModificationTime ||
                lmtNormal != normals.ModificationTime ||
                lmtTextureCoords != texCoordinates.ModificationTime ||
                vertexFormat != D3DUT.CustomVertex.PositionNormalTextured.Format)
            {
                this.createPositionNormalTexturedVB();

                lmtPoints = unstructuredGrid.Points.ModificationTime;
                lmtNormal = normals.ModificationTime;
                lmtTextureCoords = texCoordinates.ModificationTime;

                Debug.WriteLine(">VertexBuffer changed - position+normals+texture");
            }
        }
        /// <summary>
        /// Builds vertices with position, normal and one pair of texture coordinates.
        /// </summary>
        private void createPositionNormalTexturedVB()
        {
            this.vertexFormat = D3DUT.CustomVertex.PositionNormalTextured.Format;
            if (this.vertexBuffer != null) this.vertexBuffer.Dispose();
            this.vertexBuffer = new D3DUT.VertexBuffer(typeof(D3DUT.CustomVertex.PositionNormalTextured), Count, device, D3DUT.Usage.WriteOnly, vertexFormat, D3DUT.Pool.Managed);

            D3DUT.CustomVertex.PositionNormalTextured[] vertD3DArr = new D3DUT.CustomVertex.PositionNormalTextured[Count];
            Visualization.Point3D v; Visualization.Normal3D n; Visualization.TextureCoord tc;
            Visualization.UniformDataArray normals = this.unstructuredGrid.GetPointAttrs(sceneObject.NormalAttributeName);
            Visualization.UniformDataArray texCoordinates = this.unstructuredGrid.GetPointAttrs(sceneObject.TextureAttributeName);

            //create D3D vertex buffer
            for (int i = 0; i < Count; i++)
            {
                v = (Visualization.Point3D)this.unstructuredGrid.Points[i];
                n = (Visualization.Normal3D)normals[i];
                tc = (Visualization.TextureCoord)texCoordinates[i];
                // Eight floats per vertex, in this order: position, normal, then U and V.
                vertD3DArr[i] = new D3DUT.CustomVertex.PositionNormalTextured((float)v.X, (float)v.Y, (float)v.Z, (float)n.Nx, (float)n.Ny, (float)n.Nz, (float)tc.U, (float)tc.V);
            }

            this.vertexBuffer.SetData(vertD3DArr, 0, D3DUT.LockFlags.None);
        }

        private void updatePositionColoredTexturedVB()
        {
            // Both arrays are looked up by name; their existence was checked in Update.
            Visualization.UniformDataArray colors = unstructuredGrid.GetPointAttrs(sceneObject.ColorAttributeName);
            Visualization.UniformDataArray texCoordinates = unstructuredGrid.GetPointAttrs(sceneObject.TextureAttributeName);

            // Compares positions, colors and texture coordinates against the stored times, plus
            // the current layout.
            if (lmtPoints != unstructuredGrid.Points.ModificationTime ||
                lmtColor != colors.ModificationTime ||
                lmtTextureCoords != texCoordinates.ModificationTime ||
                vertexFormat != D3DUT.CustomVertex.PositionColoredTextured.Format)
            {
                this.createPositionColoredTexturedVB();

                lmtPoints = unstructuredGrid.Points.ModificationTime;
                lmtColor = colors.ModificationTime;
                lmtTextureCoords = texCoordinates.ModificationTime;

                Debug.WriteLine(">VertexBuffer changed - position+colors+texture");
            }
        }
        /// <summary>
        /// Builds vertices with position, packed color and texture coordinates.
        /// </summary>
        private void createPositionColoredTexturedVB()
        {
            this.vertexFormat = D3DUT.CustomVertex.PositionColoredTextured.Format;
            if (this.vertexBuffer != null) this.vertexBuffer.Dispose();
            this.vertexBuffer = new D3DUT.VertexBuffer(typeof(D3DUT.CustomVertex.PositionColoredTextured), Count, device, D3DUT.Usage.WriteOnly, vertexFormat, D3DUT.Pool.Managed);

            D3DUT.CustomVertex.PositionColoredTextured[] vertD3DArr = new D3DUT.CustomVertex.PositionColoredTextured[Count];
            Visualization.Point3D v; Visualization.ColorRGBA c; Visualization.TextureCoord tc;
            Visualization.UniformDataArray colors = this.unstructuredGrid.GetPointAttrs(sceneObject.ColorAttributeName);
            Visualization.UniformDataArray texCoordinates = this.unstructuredGrid.GetPointAttrs(sceneObject.TextureAttributeName);
            //create D3D vertex buffer
            for (int i = 0; i < Count; i++)
            {
                v = (Visualization.Point3D)this.unstructuredGrid.Points[i];
                c = (Visualization.ColorRGBA)colors[i];
                tc = (Visualization.TextureCoord)texCoordinates[i];
                // The color is packed with GetInt and placed between the position and the texture
                // coordinates.
                vertD3DArr[i] = new D3DUT.CustomVertex.PositionColoredTextured((float)v.X, (float)v.Y, (float)v.Z, c.GetInt(), (float)tc.U, (float)tc.V);
            }

            this.vertexBuffer.SetData(vertD3DArr, 0, D3DUT.LockFlags.None);
        }

        #region IDisposable Members

        /// <summary>
        /// Releases only the vertex buffer, if one was ever created. The device and scene object
        /// are not owned and are left alone.
        /// </summary>
        public void Dispose()
        {
            if (this.vertexBuffer != null)
                this.vertexBuffer.Dispose();
        }

        #endregion
    }
}
