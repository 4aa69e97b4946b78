// Stand-in for Managed DirectX (Microsoft.DirectX.Direct3D): the device, its state holders and the adapter queries; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Microsoft.DirectX.Direct3D
{
	/// <summary>Direct3D device: keeps the state it is given, draws nothing, never gets lost.</summary>
	public class Device : IDisposable
	{
		private PresentParameters present;

		public Device(int adapter, DeviceType deviceType, IntPtr renderWindowHandle, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
		{
			present = presentationParameters[0];
			Transform = new Transforms();
			RenderState = new RenderStates();
			Lights = new LightsCollection();
		}

		/// <summary>Whether resources hook the device events (kept only).</summary>
		public static bool IsUsingEventHandlers { get; set; }

		/// <summary>Raised by <see cref="Reset"/> before the back buffers change.</summary>
		public event EventHandler DeviceLost;

		/// <summary>Raised by <see cref="Reset"/> after the back buffers changed.</summary>
		public event EventHandler DeviceReset;

		public Transforms Transform { get; private set; }

		public RenderStates RenderState { get; private set; }

		public LightsCollection Lights { get; private set; }

		public Material Material { get; set; }

		public VertexFormats VertexFormat { get; set; }

		public IndexBuffer Indices { get; set; }

		/// <summary>Takes new presentation parameters (e.g. a new back buffer size), raising DeviceLost then DeviceReset.</summary>
		public void Reset(params PresentParameters[] presentationParameters)
		{
			DeviceLost?.Invoke(this, EventArgs.Empty);
			present = presentationParameters[0];
			DeviceReset?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Always true with result 0 (D3D_OK): the device is never lost.</summary>
		public bool CheckCooperativeLevel(out int result)
		{
			result = 0;
			return true;
		}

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

		/// <summary>A surface of the back buffer's size.</summary>
		public Surface GetRenderTarget(int renderTargetIndex)
		{
			return new Surface(present.BackBufferWidth, present.BackBufferHeight);
		}

		public void SetRenderTarget(int renderTargetIndex, Surface renderTarget)
		{
		}

		/// <summary>A surface of the back buffer's size.</summary>
		public Surface GetBackBuffer(int swapChain, int backBuffer, BackBufferType type)
		{
			return new Surface(present.BackBufferWidth, present.BackBufferHeight);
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

		public void SetTexture(int stage, Texture texture)
		{
		}

		public void SetSamplerState(int stage, SamplerStageStates state, int value)
		{
		}

		public void Dispose()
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

		public FillMode FillMode { get; set; }

		public Cull CullMode { get; set; }

		public ShadeMode ShadeMode { get; set; }

		public bool NormalizeNormals { get; set; }

		public bool ColorVertex { get; set; }

		public float PointSize { get; set; }

		public bool SpecularEnable { get; set; }

		public bool AlphaBlendEnable { get; set; }

		public bool AlphaTestEnable { get; set; }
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

	/// <summary>How a device or swap chain presents.</summary>
	public class PresentParameters
	{
		public int BackBufferCount { get; set; }

		public int BackBufferWidth { get; set; }

		public int BackBufferHeight { get; set; }

		public Format BackBufferFormat { get; set; }

		public int FullScreenRefreshRateInHz { get; set; }

		public MultiSampleType MultiSample { get; set; }

		public PresentInterval PresentationInterval { get; set; }

		public bool Windowed { get; set; }

		public SwapEffect SwapEffect { get; set; }

		public bool EnableAutoDepthStencil { get; set; }

		public DepthFormat AutoDepthStencilFormat { get; set; }

		public IntPtr DeviceWindowHandle { get; set; }
	}

	/// <summary>An additional swap chain (one more window) of a device.</summary>
	public class SwapChain : IDisposable
	{
		private readonly PresentParameters present;

		public SwapChain(Device device, PresentParameters presentationParameters)
		{
			present = presentationParameters;
		}

		public bool Disposed { get; private set; }

		/// <summary>A surface of this chain's back buffer size.</summary>
		public Surface GetBackBuffer(int backBuffer, BackBufferType backBufferType)
		{
			return new Surface(present.BackBufferWidth, present.BackBufferHeight);
		}

		public void Present()
		{
		}

		public void Dispose()
		{
			Disposed = true;
		}
	}

	/// <summary>Adapter queries: one default adapter that supports everything asked.</summary>
	public static class Manager
	{
		public static AdapterListCollection Adapters { get; } = new AdapterListCollection();

		public static bool CheckDeviceType(int adapter, DeviceType checkType, Format displayFormat, Format backBufferFormat, bool windowed)
		{
			return true;
		}

		public static bool CheckDepthStencilMatch(int adapter, DeviceType deviceType, Format adapterFormat, Format renderTargetFormat, DepthFormat depthStencilFormat)
		{
			return true;
		}

		/// <summary>Capabilities of a software device (no hardware T&amp;L, vertex shader 0.0).</summary>
		public static Caps GetDeviceCaps(int adapter, DeviceType deviceType)
		{
			return new Caps();
		}
	}

	/// <summary>The adapters: just the default one.</summary>
	public class AdapterListCollection
	{
		public AdapterInformation Default { get; } = new AdapterInformation();

		public int Count
		{
			get
			{
				return 1;
			}
		}

		public AdapterInformation this[int index]
		{
			get
			{
				return Default;
			}
		}
	}

	public class AdapterInformation
	{
		public int Adapter
		{
			get
			{
				return 0;
			}
		}

		/// <summary>X8R8G8B8 at 60 Hz.</summary>
		public DisplayMode CurrentDisplayMode
		{
			get
			{
				return new DisplayMode { Format = Format.X8R8G8B8, RefreshRate = 60 };
			}
		}
	}

	public struct DisplayMode
	{
		public Format Format { get; set; }

		public int RefreshRate { get; set; }
	}

	public struct Caps
	{
		public DeviceCaps DeviceCaps
		{
			get
			{
				return new DeviceCaps();
			}
		}

		public Version VertexShaderVersion
		{
			get
			{
				return new Version(0, 0);
			}
		}
	}

	public struct DeviceCaps
	{
		public bool SupportsHardwareTransformAndLight
		{
			get
			{
				return false;
			}
		}
	}
}
