using Jaldefen.Graphics.D3DUT;
using System.Diagnostics;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    public class D3DUTMaterial
    {
        private Material material;
        private Jaldefen.Graphics.D3DUT.Material d3dutMaterial;
        private long lmtMaterial;

        public D3DUTMaterial()
        {
            lmtMaterial = 0;
        }

        public void Update(Fennonia.UnstrGridRendering.Material material, bool materialEnable)
        {
            if ((material != null) && (lmtMaterial != material.ModificationTime || !materialEnable))
            {
                this.material = material;

                if (materialEnable)
                {
                    d3dutMaterial = new Jaldefen.Graphics.D3DUT.Material();
                    d3dutMaterial.Ambient = Jaldefen.Graphics.D3DUT.Color.FromArgb(
                        (int)material.Ambient.Alpha,
                        (int)material.Ambient.Red,
                        (int)material.Ambient.Green,
                        (int)material.Ambient.Blue);
                    d3dutMaterial.Diffuse = Jaldefen.Graphics.D3DUT.Color.FromArgb(
                        (int)material.Diffuse.Alpha,
                        (int)material.Diffuse.Red,
                        (int)material.Diffuse.Green,
                        (int)material.Diffuse.Blue);
                    d3dutMaterial.Emissive = Jaldefen.Graphics.D3DUT.Color.FromArgb(
                        (int)material.Emissive.Alpha,
                        (int)material.Emissive.Red,
                        (int)material.Emissive.Green,
                        (int)material.Emissive.Blue);
                    d3dutMaterial.Specular = Jaldefen.Graphics.D3DUT.Color.FromArgb(
                        (int)material.Specular.Alpha,
                        (int)material.Specular.Red,
                        (int)material.Specular.Green,
                        (int)material.Specular.Blue);
                    d3dutMaterial.SpecularSharpness = material.SpecularSharpness;

                    lmtMaterial = material.ModificationTime;
                }
                else
                {
                    d3dutMaterial = new Jaldefen.Graphics.D3DUT.Material();
                    lmtMaterial = 0;
                }

                Debug.WriteLine(">> Material - update: " + lmtMaterial);
            }
        }

        public void SetMaterial(Jaldefen.Graphics.D3DUT.Device device)
        {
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
