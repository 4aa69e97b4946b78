// Stand-in for Jaldefen.Graphics.D3DUT: the device and its state, buffers (kept by the Microsoft.DirectX stand-in), vertex formats, font and enumerations; nothing is drawn.
using System;
using System.Collections.Generic;
using DX = Microsoft.DirectX.Direct3D;

namespace Jaldefen.Graphics.D3DUT
{
	/// <summary>The device a <see cref="Runtime"/> creates: keeps the state it is given, draws nothing.</summary>
	public class Device
	{
		internal Device()
		{
			Transform = new Transforms();
			RenderState = new RenderStates();
			Lights = new LightsCollection();
		}

		public Transforms Transform { get; private set; }

		public RenderStates RenderState { get; private set; }

		public LightsCollection Lights { get; private set; }

		public Material Material { get; set; }

		public VertexFormats VertexFormat { get; set; }

		public IndexBuffer Indices { get; set; }

		public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
		{
		}

		public void BeginScene()
		{
		}

		public void EndScene()
		{
		}

		public void Present()
		{
		}

		public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes)
		{
		}

		public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
		{
		}

		public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount)
		{
		}
	}

	/// <summary>World, view and projection matrices of a device.</summary>
	public class Transforms
	{
		public Matrix World { get; set; }

		public Matrix View { get; set; }

		public Matrix Projection { get; set; }
	}

	/// <summary>Render states of a device (kept only).</summary>
	public class RenderStates
	{
		public bool Lighting { get; set; }

		public bool ColorVertex { get; set; }

		public bool SpecularEnable { get; set; }

		public bool ZBufferEnable { get; set; }

		public bool NormalizeNormals { get; set; }

		public float PointSize { get; set; }

		public FillMode FillMode { get; set; }

		public Cull CullMode { get; set; }

		public ShadeMode ShadeMode { get; set; }
	}

	/// <summary>The device's lights; the same Light object per index.</summary>
	public class LightsCollection
	{
		private readonly Dictionary<int, Light> lights = new Dictionary<int, Light>();

		public Light this[int index]
		{
			get
			{
				Light light;
				if (!lights.TryGetValue(index, out light))
				{
					lights[index] = light = new Light();
				}
				return light;
			}
		}
	}

	/// <summary>A device light (kept only).</summary>
	public class Light
	{
		public LightType Type { get; set; }

		public Color Ambient { get; set; }

		public Color Diffuse { get; set; }

		public Color Specular { get; set; }

		public Vector3 Position { get; set; }

		public Vector3 Direction { get; set; }

		public float Falloff { get; set; }

		public float Range { get; set; }

		public float InnerConeAngle { get; set; }

		public float OuterConeAngle { get; set; }

		public float Attenuation0 { get; set; }

		public float Attenuation1 { get; set; }

		public float Attenuation2 { get; set; }

		public bool Enabled { get; set; }
	}

	/// <summary>Material colours of a device (kept only).</summary>
	public struct Material
	{
		public Color Ambient { get; set; }

		public Color Diffuse { get; set; }

		public Color Emissive { get; set; }

		public Color Specular { get; set; }

		public float SpecularSharpness { get; set; }
	}

	/// <summary>Vertex buffer: the Microsoft.DirectX stand-in's, taking this library's enumerations.</summary>
	public class VertexBuffer : DX.VertexBuffer
	{
		public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
			: base(typeVertexType, numVerts, null, DX.Usage.WriteOnly, 0, DX.Pool.Managed)
		{
		}

		/// <summary>Copies an array of vertices into the buffer, starting at a byte offset.</summary>
		public void SetData(object data, int lockAtOffset, LockFlags flags)
		{
			base.SetData(data, lockAtOffset, DX.LockFlags.None);
		}
	}

	/// <summary>Index buffer: the Microsoft.DirectX stand-in's, taking this library's enumerations.</summary>
	public class IndexBuffer : DX.IndexBuffer
	{
		public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool)
			: base(typeIndexType, numberIndices, null, DX.Usage.WriteOnly, DX.Pool.Managed)
		{
		}

		/// <summary>Copies an array of indices into the buffer, starting at a byte offset.</summary>
		public void SetData(object data, int lockAtOffset, LockFlags flags)
		{
			base.SetData(data, lockAtOffset, DX.LockFlags.None);
		}
	}

	/// <summary>The fixed-function vertex layouts.</summary>
	public static class CustomVertex
	{
		public struct PositionOnly
		{
			public float X, Y, Z;

			public PositionOnly(float x, float y, float z)
			{
				X = x;
				Y = y;
				Z = z;
			}

			public static VertexFormats Format
			{
				get
				{
					return VertexFormats.Position;
				}
			}
		}

		public struct PositionColored
		{
			public float X, Y, Z;
			public int Color;

			public PositionColored(float x, float y, float z, int color)
			{
				X = x;
				Y = y;
				Z = z;
				Color = color;
			}

			public static VertexFormats Format
			{
				get
				{
					return VertexFormats.Position | VertexFormats.Diffuse;
				}
			}
		}

		public struct PositionNormal
		{
			public float X, Y, Z, Nx, Ny, Nz;

			public PositionNormal(float x, float y, float z, float nx, float ny, float nz)
			{
				X = x;
				Y = y;
				Z = z;
				Nx = nx;
				Ny = ny;
				Nz = nz;
			}

			public static VertexFormats Format
			{
				get
				{
					return VertexFormats.Position | VertexFormats.Normal;
				}
			}
		}

		public struct PositionNormalColored
		{
			public float X, Y, Z, Nx, Ny, Nz;
			public int Color;

			public PositionNormalColored(float x, float y, float z, float nx, float ny, float nz, int color)
			{
				X = x;
				Y = y;
				Z = z;
				Nx = nx;
				Ny = ny;
				Nz = nz;
				Color = color;
			}

			public static VertexFormats Format
			{
				get
				{
					return VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse;
				}
			}
		}

		public struct PositionTextured
		{
			public float X, Y, Z, Tu, Tv;

			public PositionTextured(float x, float y, float z, float u, float v)
			{
				X = x;
				Y = y;
				Z = z;
				Tu = u;
				Tv = v;
			}

			public static VertexFormats Format
			{
				get
				{
					return VertexFormats.Position | VertexFormats.Texture1;
				}
			}
		}

		public struct PositionNormalTextured
		{
			public float X, Y, Z, Nx, Ny, Nz, Tu, Tv;

			public PositionNormalTextured(float x, float y, float z, float nx, float ny, float nz, float u, float v)
			{
				X = x;
				Y = y;
				Z = z;
				Nx = nx;
				Ny = ny;
				Nz = nz;
				Tu = u;
				Tv = v;
			}

			public static VertexFormats Format
			{
				get
				{
					return VertexFormats.Position | VertexFormats.Normal | VertexFormats.Texture1;
				}
			}
		}

		public struct PositionColoredTextured
		{
			public float X, Y, Z;
			public int Color;
			public float Tu, Tv;

			public PositionColoredTextured(float x, float y, float z, int color, float u, float v)
			{
				X = x;
				Y = y;
				Z = z;
				Color = color;
				Tu = u;
				Tv = v;
			}

			public static VertexFormats Format
			{
				get
				{
					return VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1;
				}
			}
		}
	}

	/// <summary>D3DX-like text font: draws nothing.</summary>
	public class Font
	{
		public Font(Device device, int height, int width, FontWeight weight, int miplevels, bool italic, CharacterSet charset, Precision outputPrecision, FontQuality quality, PitchAndFamily pitchFamily, string faceName)
		{
		}

		/// <summary>Draws nothing; returns the text height, 0. The sprite is always null in the callers.</summary>
		public int DrawText(object sprite, string text, int x, int y, Color color)
		{
			return 0;
		}
	}

	[Flags]
	public enum ClearFlags { Target = 1, ZBuffer = 2 }

	public enum PrimitiveType { PointList = 1, LineList = 2, LineStrip = 3, TriangleList = 4, TriangleStrip = 5, TriangleFan = 6 }

	[Flags]
	public enum VertexFormats { Position = 0x2, Normal = 0x10, Diffuse = 0x40, Texture1 = 0x100 }

	[Flags]
	public enum Usage { WriteOnly = 8 }

	public enum Pool { Managed = 1 }

	[Flags]
	public enum LockFlags { None = 0 }

	public enum LightType { Point = 1, Spot = 2, Directional = 3 }

	public enum FillMode { Point = 1, WireFrame = 2, Solid = 3 }

	public enum Cull { None = 1, Clockwise = 2, CounterClockwise = 3 }

	public enum ShadeMode { Flat = 1, Gouraud = 2 }

	public enum FontWeight { Light = 300 }

	public enum CharacterSet { Default = 1 }

	public enum Precision { Default = 0 }

	public enum FontQuality { Default = 0 }

	public enum PitchAndFamily { FixedPitch = 1 }
}
