/*
 * Converts an application material into a Direct3D material and applies it, rebuilding only when
 * the source material's modification time changes. Update must run first; SetMaterial then copies
 * the cached result and the specular switch to a device.
 */
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
  public class MaterialWrapper
  {
    private Jaldefen.Fennonia.UnstrGridRendering.Material material;
    private Microsoft.DirectX.Direct3D.Material d3dMaterial;

    private long lmtMaterial = 0;

    public MaterialWrapper() { }

    /// <summary>
    /// A null material changes nothing. With materialEnable false the wrapper stores a
    /// default-constructed material and resets the stored time to 0 on every call, so the next
    /// enabled call rebuilds.
    /// </summary>
    public void Update(Jaldefen.Fennonia.UnstrGridRendering.Material material, bool materialEnable )
    {
      if (material != null && (lmtMaterial != material.ModificationTime || !materialEnable))
      {
        this.material = material;    

        if (materialEnable)
        {
          d3dMaterial = new Microsoft.DirectX.Direct3D.Material();

          d3dMaterial.Ambient = System.Drawing.Color.FromArgb(
            material.Ambient.Alpha,
            material.Ambient.Red,
            material.Ambient.Green,
            material.Ambient.Blue);
          d3dMaterial.Diffuse = System.Drawing.Color.FromArgb(
            material.Diffuse.Alpha,
            material.Diffuse.Red,
            material.Diffuse.Green,
            material.Diffuse.Blue);
          d3dMaterial.Emissive = System.Drawing.Color.FromArgb(
            material.Emissive.Alpha,
            material.Emissive.Red,
            material.Emissive.Green,
            material.Emissive.Blue);
          d3dMaterial.Specular = System.Drawing.Color.FromArgb(
            material.Specular.Alpha,
            material.Specular.Red,
            material.Specular.Green,
            material.Specular.Blue);
          d3dMaterial.SpecularSharpness = material.SpecularSharpness;


          lmtMaterial = material.ModificationTime;
        }
        else
        {
          d3dMaterial = new Microsoft.DirectX.Direct3D.Material();
          lmtMaterial = 0;
        }
      }
    }

    public void SetMaterial(Device device)
    {
      // Specular
      if (material == null)
      {
        device.RenderState.SpecularEnable = false;
      }
      else
      {
        // Specular follows the stored material even when Update was called with materialEnable
        // false, because the material is stored in either case.
        device.RenderState.SpecularEnable = material.SpecularEnable;
      }
      device.Material = d3dMaterial;
    }
  }
}
