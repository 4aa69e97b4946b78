using System;
using Jaldefen.Fennonia.Numerics;
using d3dut = Jaldefen.Graphics.D3DUT;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Class representing light object in 3D scene.
	/// It is adapter for Jaldefen.Graphics.D3DUT.Light.
	/// Also update method for this class is fully specified in Jaldefen.Fennonia.Visualization.Light,
	/// thanks to this class can be update/set only when necessary.
	/// </summary>
	public class D3DUTLight
	{
		#region Class fields
		private d3dut.Color ambient;
		private d3dut.Color diffuse;
		private d3dut.Color specular;
		private d3dut.Vector3 position;
		private d3dut.Vector3 direction;

		private Light light;
		private long lmtLight;
		private d3dut.VertexBuffer vertexBuffer;
		private d3dut.Device device;
		#endregion

		#region Constructor

		/// <summary>
		/// Create instance of Jaldefen.Fennonia.UnstrGridRendering.D3DUTLight class.
		/// </summary>
		public D3DUTLight()
		{
			lmtLight = 0;
			device = null;
		}
		#endregion

		#region Public methods
		/// <summary>
		/// Method for updating Jaldefen.Fennonia.UnstrGridRendering.D3DUTLight class.
		/// Update is automatically called at the right time with no user intervention.
		/// Method is also called after parameters changed.
		/// </summary>
		/// <param name="device">The device currently used for rendering.</param>
		/// <param name="light">Light with properties (color etc.).</param>
		public void Update(d3dut.Device device, Light light)
		{
			// Colors and vectors are copied only when the source light reports a new modification
			// time.
			if (lmtLight != light.ModificationTime)
			{
				this.light = light;
				ambient = d3dut.Color.FromArgb(light.Ambient.Alpha, light.Ambient.Red, light.Ambient.Green, light.Ambient.Blue);
				diffuse = d3dut.Color.FromArgb(light.Diffuse.Alpha, light.Diffuse.Red, light.Diffuse.Green, light.Diffuse.Blue);
				specular = d3dut.Color.FromArgb(light.Specular.Alpha, light.Specular.Red, light.Specular.Green, light.Specular.Blue);
				position = new d3dut.Vector3((float)light.Position.X, (float)light.Position.Y, (float)light.Position.Z);
				direction = new d3dut.Vector3((float)light.Direction.X, (float)light.Direction.Y, (float)light.Direction.Z);
			}

			// is modified, needs to update vertexBuffer
			if (lmtLight != light.ModificationTime || this.device != device)
			{
				this.device = device;
				createVertexBuffer();
			}

			// Stored last so both checks above see the same change.
			lmtLight = light.ModificationTime;
		}
		#endregion
		#region SetLight method
		/// <summary>
		/// Set the properties of D3DUTLight class to the Jaldefen.Graphics.D3DUT.Device class.
		/// Also uses device's vertex buffer for drawing its position.
		/// Can be called only after Update method.
		/// </summary>
		/// <param name="device">Device to set lighting on.</param>
		/// <param name="id">Id of the light to set.</param>
		public void SetLight(d3dut.Device device, int id)
		{
			device.Lights[id].Type = light.Type;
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

			if (light.ShowLight)
			{
				// draw position of light into scene
				setRenderState();
				// Draws the light's position as a point, plus a line along its direction. These
				// render states stay set after SetLight returns.
				device.VertexFormat = d3dut.CustomVertex.PositionColored.Format;
				device.SetStreamSource(0, vertexBuffer, 0);
				device.DrawPrimitives(d3dut.PrimitiveType.PointList, 0, 1);
				// point light has no direction
				if (light.Type != d3dut.LightType.Point)
					device.DrawPrimitives(d3dut.PrimitiveType.LineList, 0, 1);
			}
		}
		#endregion

		#region Private methods
		private void setRenderState()
		{
			// vertex colors
			device.RenderState.Lighting = false;
			device.RenderState.ColorVertex = true;
			// Makes the light's position point visible as a 5-pixel dot.
			device.RenderState.PointSize = 5.0f;
		}
		private void createVertexBuffer()
		{
			// Releases the previous buffer before it is replaced.
			if (vertexBuffer != null)
				vertexBuffer.Dispose();
			// create vertex buffer
			vertexBuffer = new d3dut.VertexBuffer(typeof(d3dut.CustomVertex.PositionColored),
				2, device, d3dut.Usage.WriteOnly,
				d3dut.CustomVertex.PositionColored.Format, d3dut.Pool.Managed);

			// fill vertex buffer
			d3dut.CustomVertex.PositionColored[] vertices = new d3dut.CustomVertex.PositionColored[2];
			int index = 0;
			// position of source
			vertices[index++] = new d3dut.CustomVertex.PositionColored(position.X, position.Y, position.Z, diffuse.ToArgb());
			// infinity direction
			vertices[index++] = new d3dut.CustomVertex.PositionColored(position.X + direction.X, position.Y + direction.Y, position.Z + direction.Z, ambient.ToArgb());

			vertexBuffer.SetData(vertices, 0, d3dut.LockFlags.None);
		}
		#endregion
	}
}
