/*
 * Converts a scene Material into a D3DUT device material and applies it to a device. Update
 * rebuilds the device material only when the source's modification time differs from the cached
 * one, or whenever material is disabled. SetMaterial then sets the specular switch and assigns the
 * prepared material, so Update must have run with a non-null material first.
 */
using Jaldefen.Graphics.D3DUT;
using System.Diagnostics;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    public class D3DUTMaterial
    {
        private Material material;
        private Jaldefen.Graphics.D3DUT.Material d3dutMaterial;
        /// <summary>
        /// Modification time of the material last converted. Zero marks "nothing converted" or
        /// "disabled", so the next enabled Update rebuilds.
        /// </summary>
        private long lmtMaterial;

        public D3DUTMaterial()
        {
            lmtMaterial = 0;
        }

        public void Update(Fennonia.UnstrGridRendering.Material material, bool materialEnable)
        {
            // A null material changes nothing. Otherwise it rebuilds on a time change, or on every
            // disabled call; for example, cached 5 with source time 5 and enabled skips the
            // rebuild.
            if ((material != null) && (lmtMaterial != material.ModificationTime || !materialEnable))
            {
                this.material = material;

                if (materialEnable)
                {
                    d3dutMaterial = new Jaldefen.Graphics.D3DUT.Material();
                    d3dutMaterial.Ambient = Jaldefen.Graphics.D3DUT.Color.FromArgb(
                        material.Ambient.Alpha,
                        material.Ambient.Red,
                        material.Ambient.Green,
                        material.Ambient.Blue);
                    d3dutMaterial.Diffuse = Jaldefen.Graphics.D3DUT.Color.FromArgb(
                        material.Diffuse.Alpha,
                        material.Diffuse.Red,
                        material.Diffuse.Green,
                        material.Diffuse.Blue);
                    d3dutMaterial.Emissive = Jaldefen.Graphics.D3DUT.Color.FromArgb(
                        material.Emissive.Alpha,
                        material.Emissive.Red,
                        material.Emissive.Green,
                        material.Emissive.Blue);
                    d3dutMaterial.Specular = Jaldefen.Graphics.D3DUT.Color.FromArgb(
                        material.Specular.Alpha,
                        material.Specular.Red,
                        material.Specular.Green,
                        material.Specular.Blue);
                    d3dutMaterial.SpecularSharpness = material.SpecularSharpness;

                    lmtMaterial = material.ModificationTime;
                }
                else
                {
                    // Disabled: a default material is used and the cache is reset to 0, so
                    // re-enabling rebuilds even if the source is unchanged, unless its time is
                    // itself 0.
                    d3dutMaterial = new Jaldefen.Graphics.D3DUT.Material();
                    lmtMaterial = 0;
                }

                Debug.WriteLine(">> Material - update: " + lmtMaterial);
            }
        }

        public void SetMaterial(Jaldefen.Graphics.D3DUT.Device device)
        {
            // Specular follows the source material's flag; with no material seen yet it stays off.
            if (material == null)
            {
                device.RenderState.SpecularEnable = false;
            }
            else
            {
                device.RenderState.SpecularEnable = material.SpecularEnable;
            }

            device.Material = d3dutMaterial;
        }
    }
}
