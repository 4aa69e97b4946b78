/*
 * Builds and caches a Direct3D vertex buffer from the points of a scene object's unstructured
 * grid, plus whichever normal, color and texture attributes the object asks for and the grid
 * holds. Update picks a vertex layout, falling back to a smaller one with a console warning when a
 * named attribute is missing. An update helper then compares stored modification times and the
 * current format to decide whether the matching create helper must replace the buffer.
 * SetVertexBuffer binds the result to stream 0, so Update must run before it.
 */
using System;
using Microsoft.DirectX.Direct3D;

using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
  public class VertexBufferWrapper : IDisposable
  {
    /// <summary>
    /// Null until the first rebuild; each create helper disposes the previous buffer before
    /// assigning a new one, so at most one buffer is held at a time.
    /// </summary>
    private VertexBuffer vertexBuffer = null;
    private SceneObject sceneObject;
    private Microsoft.DirectX.Direct3D.Device device;

    /// <summary>
    /// Layout of the buffer currently held; the update helpers compare it with the layout they
    /// need, so a change of layout forces a rebuild even when no data changed.
    /// </summary>
    private VertexFormats vertexFormat;

    /// <summary>
    /// Number of vertices, taken from the point count on each Update whose grid has points; every
    /// create helper sizes both the buffer and its staging array by it.
    /// </summary>
    private int count;
    public int Count { get { return count; } }

    private UnstrGrid unstructuredGrid;

    /// <summary>
    /// Modification times seen at the last rebuild, one per data source, starting at 0. They are
    /// shared by all layouts and a helper refreshes only the sources it used; a stale value left by
    /// another layout does no harm because the format check forces a rebuild on any layout switch.
    /// </summary>
    private long lmtPoints = 0;
    private long lmtTextureCoords = 0;
    private long lmtColor = 0;
    private long lmtNormal = 0;



    public VertexBufferWrapper() { }

    /// <summary>
    /// Binds the buffer and its matching fixed-function vertex format to stream 0 with no offset;
    /// before any buffer has been built it does nothing, leaving the device's previous binding in
    /// place.
    /// </summary>
    public void SetVertexBuffer()
    {
      if (vertexBuffer != null)
      {
        device.VertexFormat = vertexFormat;
        device.SetStreamSource(0, vertexBuffer, 0);
      }
    }

    public void Update( Device device, SceneObject sceneObject )
    {
      this.device = device;
      this.sceneObject = sceneObject;

      // With no points it returns after storing the device and scene object, so Count, the cached
      // grid and any earlier buffer keep their previous values.
      if ( sceneObject.UnstructuredGrid.Points == null )
        return;
      count = sceneObject.UnstructuredGrid.Points.Count;
      unstructuredGrid = sceneObject.UnstructuredGrid;

      // Each combined layout tries the full set first, then each single optional attribute, then
      // position only; for example Normal3DColorRGBA with only colors present builds a
      // Position|Diffuse buffer and logs that normals were missing.
      switch (sceneObject.PrefferedVertexAttributes)
      {
        case VertexAttributes.None:
          updatePositionOnlyVB();
          break;
        case VertexAttributes.ColorRGBA:
          // ContainsPointAttrs is checked first so the helper only runs when the grid reports the
          // named array.
          if (unstructuredGrid.ContainsPointAttrs(sceneObject.ColorAttributeName) )
            updatePositionColoredVB();
          else
          {
            Console.WriteLine(sceneObject + "[!] Point attributes ColorRGBA were not found, using Position only.");
            updatePositionOnlyVB();
          }
          break;
        case VertexAttributes.Normal3D:
          if (unstructuredGrid.ContainsPointAttrs(sceneObject.NormalAttributeName) )
            updatePositionNormalVB();
          else
          {
            Console.WriteLine(sceneObject + "[!] Point attributes Normal3D were not found, using Position only.");
            updatePositionOnlyVB();
          }
          break;
        case VertexAttributes.Normal3DColorRGBA:
          if (unstructuredGrid.ContainsPointAttrs(sceneObject.NormalAttributeName) )
          {
            if (unstructuredGrid.ContainsPointAttrs(sceneObject.ColorAttributeName) )
              updatePositionNormalColoredVB();
            else
            {
              Console.WriteLine(sceneObject + "[!] Point attributes ColorRGBA were not found, using Position and Normal3D only.");
              updatePositionNormalVB();
            }
          }
          else if (unstructuredGrid.ContainsPointAttrs(sceneObject.ColorAttributeName) )
          {
            Console.WriteLine(sceneObject + "[!] Point attributes Normal3D were not found, using Position and ColorRGBA only.");
            updatePositionColoredVB();
          }
          else
          {
            Console.WriteLine(sceneObject + "[!] Point attributes Normal3D and ColorRGBA were not found, using Position only.");
            updatePositionOnlyVB();
          }
          break;
        case VertexAttributes.TextureUV:
          if (unstructuredGrid.ContainsPointAttrs(sceneObject.TextureAttributeName) )
            updatePositionTexturedVB();
          else
          {
            Console.WriteLine(sceneObject + "[!] Point attributes TextureCoord were not found, using Position only.");
            updatePositionOnlyVB();
          }
          break;
        case VertexAttributes.Normal3DTextureUV:
          if (unstructuredGrid.ContainsPointAttrs(sceneObject.NormalAttributeName) )
          {
            if (unstructuredGrid.ContainsPointAttrs(sceneObject.TextureAttributeName) )
              updatePositionNormalTexturedVB();
            else
            {
              Console.WriteLine(sceneObject + "[!] Point attributes TextureCoord were not found, using Position and Normal3D only.");
              updatePositionNormalVB();
            }
          }
          else if (unstructuredGrid.ContainsPointAttrs(sceneObject.TextureAttributeName) )
          {
            Console.WriteLine(sceneObject + "[!] Point attributes Normal3D were not found, using Position and TextureCoord only.");
            updatePositionTexturedVB();
          }
          else
          {
            Console.WriteLine(sceneObject + "[!] Point attributes Normal3D and TexturedUV were not found, using Position only.");
            updatePositionOnlyVB();
          }
          break;
        case VertexAttributes.ColorRGBATextureUV:
          if (unstructuredGrid.ContainsPointAttrs(sceneObject.ColorAttributeName) )
          {
            if (unstructuredGrid.ContainsPointAttrs(sceneObject.TextureAttributeName) )
              updatePositionColoredTexturedVB();
            else
            {
              Console.WriteLine(sceneObject + "[!] Point attributes TextureCoord were not found, using Position and ColorRGBA only.");
              updatePositionColoredVB();
            }
          }
          else if (unstructuredGrid.ContainsPointAttrs(sceneObject.TextureAttributeName) )
          {
            Console.WriteLine(sceneObject + "[!] Point attributes ColorRGBA were not found, using Position and TextureCoord only.");
            updatePositionTexturedVB();
          }
          else
          {
            Console.WriteLine(sceneObject + "[!] Point attributes ColorRGBA and TexturedUV were not found, using Position only.");
            updatePositionOnlyVB();
          }
          break;

        default:
          // Unknown layouts only log a message; no buffer is built or replaced, so a buffer from
          // an earlier Update, if any, is still what SetVertexBuffer binds.
          Console.WriteLine(sceneObject + "[!] " + sceneObject.PrefferedVertexAttributes + " not implemented yet, sorry.");
          break;
      }
    }

    // #################################################################

    private void updatePositionOnlyVB()
    {
      // Rebuilds when the points changed since the last rebuild or the held buffer is not
      // position-only. For example, after a colored build at point time 7, a None request with
      // point time still 7 rebuilds because the format differs; a second None request then skips.
      if (lmtPoints != unstructuredGrid.Points.ModificationTime || vertexFormat != VertexFormats.Position)
      {
        createPositionOnlyVB();
        lmtPoints = unstructuredGrid.Points.ModificationTime;
      }
    }

    private void createPositionOnlyVB()
    {
      vertexFormat = VertexFormats.Position;
      // Disposed before replacement because each rebuild allocates a fresh buffer rather than
      // writing into the old one, whose size or format may differ.
      if (vertexBuffer != null) vertexBuffer.Dispose();
      // The managed pool has Direct3D keep a system-memory copy, so the buffer survives a device
      // reset without being rebuilt here; WriteOnly matches the buffer only ever being filled,
      // never read back.
      vertexBuffer = new VertexBuffer(
        typeof( CustomVertex.PositionOnly ), Count, device,
        Usage.WriteOnly, vertexFormat,
        Pool.Managed );

      // Staging array filled on the CPU and then copied in one SetData call; coordinates are
      // narrowed to float because the vertex struct stores single precision.
      CustomVertex.PositionOnly[] vertices = new CustomVertex.PositionOnly[ Count ];
      for ( int i = 0; i < Count; i++ )
      {
        // Each point must be a Point3D, otherwise the cast throws.
        Point3D posI = (Point3D) unstructuredGrid.Points[i];
        vertices[ i ] = new CustomVertex.PositionOnly(
          (float) posI.X,
          (float) posI.Y,
          (float) posI.Z );
      }
      // Writes the whole array from offset 0, replacing every vertex.
      vertexBuffer.SetData( vertices, 0, LockFlags.None );
    }


    // Position + ColorRGBA
    private void updatePositionColoredVB()
    {
      // Fetched here only to read its modification time; the create helper fetches it again to
      // copy the values.
      UniformDataArray colors = unstructuredGrid.GetPointAttrs(sceneObject.ColorAttributeName);

      // A change in points, colors or layout triggers a full rebuild; colors changing alone still
      // re-copies every position too.
      if (lmtPoints != unstructuredGrid.Points.ModificationTime || lmtColor != colors.ModificationTime || vertexFormat != (VertexFormats.Position | VertexFormats.Diffuse))
      {
        createPositionColoredVB();
        lmtPoints = unstructuredGrid.Points.ModificationTime;
        lmtColor = colors.ModificationTime;
      }
    }

    private void createPositionColoredVB()
    {
      vertexFormat = VertexFormats.Position | VertexFormats.Diffuse;
      if (vertexBuffer != null) vertexBuffer.Dispose();
      vertexBuffer = new VertexBuffer(
        typeof( CustomVertex.PositionColored ), Count, device,
        Usage.WriteOnly, vertexFormat,
        Pool.Managed );

      CustomVertex.PositionColored[] vertices = new CustomVertex.PositionColored[ Count ];
      UniformDataArray colors = unstructuredGrid.GetPointAttrs(sceneObject.ColorAttributeName);
      for (int i = 0; i < Count; i++)
      {
        Point3D    posI = (Point3D)    unstructuredGrid.Points[i];
        // Colors are indexed with the same i as points, so the color array must hold at least
        // Count ColorRGBA entries; GetInt supplies the packed 32-bit diffuse value.
        ColorRGBA colI = (ColorRGBA) colors[i];

        vertices[i] = new CustomVertex.PositionColored(
          (float)posI.X,
          (float)posI.Y,
          (float)posI.Z,
          colI.GetInt() );
      }
      vertexBuffer.SetData( vertices, 0, LockFlags.None );
    }

    // Position + Normal3D
    private void updatePositionNormalVB()
    {
      UniformDataArray normals = unstructuredGrid.GetPointAttrs(sceneObject.NormalAttributeName);

      // Position and normal layouts rebuild when points, normals or the format differ.
      if (lmtPoints != unstructuredGrid.Points.ModificationTime || lmtNormal != normals.ModificationTime || vertexFormat != (VertexFormats.Position | VertexFormats.Normal))
      {
        createPositionNormalVB();
        lmtPoints = unstructuredGrid.Points.ModificationTime;
        lmtNormal = normals.ModificationTime;
      }
    }

    private void createPositionNormalVB()
    {
      vertexFormat = VertexFormats.Position | VertexFormats.Normal;

      if (vertexBuffer != null) vertexBuffer.Dispose();
      vertexBuffer = new VertexBuffer(
        typeof( CustomVertex.PositionNormal ), Count, device,
        Usage.WriteOnly, vertexFormat,
        Pool.Managed );

      CustomVertex.PositionNormal[] vertices = new CustomVertex.PositionNormal[Count];
      UniformDataArray normals = unstructuredGrid.GetPointAttrs(sceneObject.NormalAttributeName);
      for (int i = 0; i < Count; i++)
      {
        Point3D    posI = (Point3D)    unstructuredGrid.Points[i];
        // Normals likewise must hold at least Count Normal3D entries; their components are
        // narrowed to float like the positions.
        Normal3D normI = (Normal3D) normals[i];

        vertices[i] = new CustomVertex.PositionNormal(
          (float) posI.X,
          (float) posI.Y,
          (float) posI.Z,
          (float) normI.Nx,
          (float) normI.Ny,
          (float) normI.Nz );
      }

      vertexBuffer.SetData( vertices, 0, LockFlags.None );
    }

    // Position + Normal3D + ColorRGBA
    private void updatePositionNormalColoredVB()
    {
      UniformDataArray normals = unstructuredGrid.GetPointAttrs(sceneObject.NormalAttributeName);
      UniformDataArray colors  = unstructuredGrid.GetPointAttrs(sceneObject.ColorAttributeName);

      // Three sources plus the layout are checked; a change to any one of them rebuilds all three
      // channels.
      if (lmtPoints!= unstructuredGrid.Points.ModificationTime || 
          lmtNormal != normals.ModificationTime || 
          lmtColor  != colors.ModificationTime || vertexFormat != (VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Normal))
      {
        createPositionNormalColoredVB();
        lmtPoints = unstructuredGrid.Points.ModificationTime;
        lmtNormal = normals.ModificationTime;
        lmtColor  = colors.ModificationTime;
      }
    }

    private void createPositionNormalColoredVB()
    {
      // These flags and the struct type passed to the buffer describe the same layout; changing
      // one without the other would make SetVertexBuffer bind a format that does not match the
      // stored vertices.
      vertexFormat = VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Normal;
      if (vertexBuffer != null) vertexBuffer.Dispose();
      vertexBuffer = new VertexBuffer(
        typeof( CustomVertex.PositionNormalColored ), Count, device,
        Usage.WriteOnly, vertexFormat,
        Pool.Managed );

      CustomVertex.PositionNormalColored[] vertices = new CustomVertex.PositionNormalColored[ Count ];
      UniformDataArray normals = unstructuredGrid.GetPointAttrs(sceneObject.NormalAttributeName);
      UniformDataArray colors  = unstructuredGrid.GetPointAttrs(sceneObject.ColorAttributeName);
      for (int i = 0; i < Count; i++)
      {
        Point3D    posI = (Point3D)    unstructuredGrid.Points[i];
        Normal3D normI = (Normal3D) normals[i];
        ColorRGBA colI = (ColorRGBA) colors[i];

        vertices[i] = new CustomVertex.PositionNormalColored(
          (float) posI.X,
          (float) posI.Y,
          (float) posI.Z,
          (float) normI.Nx,
          (float) normI.Ny,
          (float) normI.Nz,
          colI.GetInt() );
      }
      vertexBuffer.SetData( vertices, 0, LockFlags.None );
    }

    // Position + TextureCoord
    private void updatePositionTexturedVB()
    {
      UniformDataArray texture = unstructuredGrid.GetPointAttrs(sceneObject.TextureAttributeName);
      // Rebuilds on a change of points, texture coordinates or layout.
      if (lmtPoints != unstructuredGrid.Points.ModificationTime || lmtTextureCoords != texture.ModificationTime || vertexFormat != (VertexFormats.Position | VertexFormats.Texture1))
      {
        createPositionTexturedVB();
        lmtPoints = unstructuredGrid.Points.ModificationTime;
        lmtTextureCoords = texture.ModificationTime;
      }
    }

    private void createPositionTexturedVB()
    {
      vertexFormat = VertexFormats.Position | VertexFormats.Texture1;

      if (vertexBuffer != null) vertexBuffer.Dispose();
      vertexBuffer = new VertexBuffer(
        typeof( CustomVertex.PositionTextured ), Count, device,
        Usage.WriteOnly, vertexFormat,
        Pool.Managed );

      CustomVertex.PositionTextured[] vertices = new CustomVertex.PositionTextured[ Count ];
      UniformDataArray texture = unstructuredGrid.GetPointAttrs(sceneObject.TextureAttributeName);
      for (int i = 0; i < Count; i++)
      {
        Point3D    posI = (Point3D)    unstructuredGrid.Points[i];
        // Texture coordinates must be TextureCoord entries indexed in step with the points; U and
        // V fill the single coordinate set declared by Texture1.
        TextureCoord texI = (TextureCoord) texture[i];

        vertices[i] = new CustomVertex.PositionTextured(
          (float) posI.X,
          (float) posI.Y,
          (float) posI.Z,
          (float) texI.U,
          (float) texI.V );
      }
      vertexBuffer.SetData( vertices, 0, LockFlags.None );
    }

    // Position + Normal3D + TextureCoord
    private void updatePositionNormalTexturedVB()
    {
      UniformDataArray normals = unstructuredGrid.GetPointAttrs(sceneObject.NormalAttributeName);
      UniformDataArray texture = unstructuredGrid.GetPointAttrs(sceneObject.TextureAttributeName);

      // Normals and texture coordinates together; lmtColor is left untouched since this layout has
      // no color.
      if (lmtPoints != unstructuredGrid.Points.ModificationTime || 
          lmtNormal != normals.ModificationTime || 
          lmtTextureCoords != texture.ModificationTime || vertexFormat != (VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1))
      {
        createPositionNormalTexturedVB();
        lmtPoints = unstructuredGrid.Points.ModificationTime;
        lmtNormal = normals.ModificationTime;
        lmtTextureCoords = texture.ModificationTime;
      }
    }

    private void createPositionNormalTexturedVB()
    {
      vertexFormat = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;

      if (vertexBuffer != null) vertexBuffer.Dispose();
      vertexBuffer = new VertexBuffer(
        typeof( CustomVertex.PositionNormalTextured ), Count, device,
        Usage.WriteOnly, vertexFormat,
        Pool.Managed );

      CustomVertex.PositionNormalTextured[] vertices = new CustomVertex.PositionNormalTextured[Count];
      UniformDataArray normals = unstructuredGrid.GetPointAttrs(sceneObject.NormalAttributeName);
      UniformDataArray texture = unstructuredGrid.GetPointAttrs(sceneObject.TextureAttributeName);
      for (int i = 0; i < Count; i++)
      {
        Point3D    posI = (Point3D)    unstructuredGrid.Points[i];
        Normal3D normI = (Normal3D) normals[i];
        TextureCoord texI = (TextureCoord) texture[i];

        vertices[i] = new CustomVertex.PositionNormalTextured(
          (float) posI.X,
          (float) posI.Y,
          (float) posI.Z,
          (float) normI.Nx,
          (float) normI.Ny,
          (float) normI.Nz,
          (float) texI.U,
          (float) texI.V );
      }

      vertexBuffer.SetData( vertices, 0, LockFlags.None );
    }

    // Position + ColorRGBA + TextureCoord
    private void updatePositionColoredTexturedVB()
    {
      // Colors are fetched for their times; lmtNormal is not consulted since this layout carries
      // no normals.
      UniformDataArray colors = unstructuredGrid.GetPointAttrs(sceneObject.ColorAttributeName);
      UniformDataArray texture = unstructuredGrid.GetPointAttrs(sceneObject.TextureAttributeName);

      if (lmtPoints!= unstructuredGrid.Points.ModificationTime || 
          lmtColor  != colors.ModificationTime || 
          lmtTextureCoords != texture.ModificationTime || vertexFormat != (VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1))
      {
        createPositionColoredTexturedVB();
        lmtPoints = unstructuredGrid.Points.ModificationTime;
        lmtColor  = colors.ModificationTime;
        lmtTextureCoords = texture.ModificationTime;
      }
    }

    private void createPositionColoredTexturedVB()
    {
      vertexFormat = VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1;
      if (vertexBuffer != null) vertexBuffer.Dispose();
      vertexBuffer = new VertexBuffer(
        typeof( CustomVertex.PositionColoredTextured ), Count, device,
        Usage.WriteOnly, vertexFormat,
        Pool.Managed );

      CustomVertex.PositionColoredTextured[] vertices = new CustomVertex.PositionColoredTextured[ Count ];
      UniformDataArray colors = unstructuredGrid.GetPointAttrs(sceneObject.ColorAttributeName);
      UniformDataArray texture = unstructuredGrid.GetPointAttrs(sceneObject.TextureAttributeName);
      for (int i = 0; i < Count; i++)
      {
        Point3D    posI = (Point3D)    unstructuredGrid.Points[i];
        ColorRGBA colI = (ColorRGBA) colors[i];
        TextureCoord texI = (TextureCoord) texture[i];

        // Argument order is position, packed color, then U and V.
        vertices[i] = new CustomVertex.PositionColoredTextured(
          (float) posI.X,
          (float) posI.Y,
          (float) posI.Z,
          colI.GetInt(),
          (float) texI.U,
          (float) texI.V );
      }
      vertexBuffer.SetData( vertices, 0, LockFlags.None );
    }

    // #################################################################

    public void Dispose()
    {
      // Releases the buffer if one was built; the device passed to Update is not disposed here.
      if (vertexBuffer != null)
        vertexBuffer.Dispose();
    }
  }
}
