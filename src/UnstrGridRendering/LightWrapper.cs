/*
 * Caches a scene light's colors, position and direction as Direct3D types and copies them into a
 * device light slot. It can also draw a marker: a point at the light and, for non-point lights, a
 * line toward position + direction. Update must run before SetLight so the light reference, cached
 * values and vertex buffer exist. Change detection compares the light's ModificationTime with the
 * last converted one.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using VLight = Jaldefen.Fennonia.UnstrGridRendering.Light;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    public class LightWrapper
    {
        #region Attributes
        Color ambient;
        Color diffuse;
        Color specular;

        //### Vector3 is simple 3D vector structure.
        Vector3 position;
        Vector3 direction;

        VLight light;
        /// <summary>
        /// Starts at 0, so the first Update converts any light whose ModificationTime is not 0.
        /// </summary>
        long lmtLight;
        VertexBuffer vertexBuffer;
        Device device;
        #endregion
        #region Methods
        public LightWrapper() { lmtLight = 0; device = null; }

        public void Update(Device device, VLight light)
        {
            if (lmtLight != light.ModificationTime)
            {
                this.light = light;
                ambient = Color.FromArgb(light.Ambient.Alpha, light.Ambient.Red, light.Ambient.Green, light.Ambient.Blue);
                diffuse = Color.FromArgb(light.Diffuse.Alpha, light.Diffuse.Red, light.Diffuse.Green, light.Diffuse.Blue);
                specular = Color.FromArgb(light.Specular.Alpha, light.Specular.Red, light.Specular.Green, light.Specular.Blue);
                position = new Vector3((float)light.Position.X, (float)light.Position.Y, (float)light.Position.Z);
                direction = new Vector3((float)light.Direction.X, (float)light.Direction.Y, (float)light.Direction.Z);
            }

            // lmtLight is stored only after both checks, so the change test above and this one
            // both compare against the old time. A new device alone rebuilds the buffer without
            // reconverting colors.
            if (lmtLight != light.ModificationTime || this.device != device)
            {
                this.device = device;
                createVertexBuffer();
                lmtLight = light.ModificationTime;
            }
        }

        public void SetLight(Device device, int id)
        {
            // Light type is cast by numeric value. Colors, position and direction come from the
            // cache; the remaining fields are read from the light at call time.
            device.Lights[id].Type = (Microsoft.DirectX.Direct3D.LightType)light.Type;
            device.Lights[id].Ambient = ambient;
            device.Lights[id].Diffuse = diffuse;
            device.Lights[id].Specular = specular;
            device.Lights[id].Position = position;
            device.Lights[id].Direction = direction;
            device.Lights[id].Falloff = light.Falloff;
            device.Lights[id].Range = light.Range;
            device.Lights[id].InnerConeAngle = light.InnerConeAngle;
            device.Lights[id].OuterConeAngle = light.OuterConeAngle;
            device.Lights[id].Attenuation0 = light.Attenuation0;
            device.Lights[id].Attenuation1 = light.Attenuation1;
            device.Lights[id].Attenuation2 = light.Attenuation2;
            device.Lights[id].Enabled = light.Enabled;

            // The render states set here are not restored, so draws that follow inherit disabled
            // lighting and a 5-pixel point size. Vertex 0 is drawn as the point; the line uses
            // vertices 0 and 1.
            if (light.ShowLight)
            {
                setRenderState();
                device.VertexFormat = CustomVertex.PositionColored.Format;
                device.SetStreamSource(0, vertexBuffer, 0);
                device.DrawPrimitives(PrimitiveType.PointList, 0, 1);
                if ((Microsoft.DirectX.Direct3D.LightType)light.Type != Microsoft.DirectX.Direct3D.LightType.Point)
                {
                    device.DrawPrimitives(PrimitiveType.LineList, 0, 1);
                }
            }
        }

        private void setRenderState()
        {
            device.RenderState.Lighting = false;
            device.RenderState.ColorVertex = true;
            device.RenderState.PointSize = 5;
        }

        private void createVertexBuffer()
        {
            if (vertexBuffer != null) vertexBuffer.Dispose();
            // Any previous buffer is disposed first. The line runs from the position to position +
            // direction, so its length equals the direction's length. For example, position
            // (1,2,3) and direction (0,0,−1) put vertex 1 at (1,2,2).
            vertexBuffer = new VertexBuffer(typeof(CustomVertex.PositionColored),
                                            2, device, Usage.WriteOnly, CustomVertex.PositionColored.Format,
                                            Pool.Managed);
            CustomVertex.PositionColored[] data = new CustomVertex.PositionColored[2];
            int i = 0;
            data[i++] = new CustomVertex.PositionColored(
                position.X, position.Y, position.Z, diffuse.ToArgb());
            data[i++] = new CustomVertex.PositionColored(
                position.X + direction.X, position.Y + direction.Y,
                position.Z + direction.Z, ambient.ToArgb());
            vertexBuffer.SetData(data, 0, LockFlags.None);
        }
        #endregion
    }
}
