// Stand-in for Managed DirectX (Microsoft.DirectX.Direct3D): the enumerations the project names, with Direct3D 9's values.
using System;

namespace Microsoft.DirectX.Direct3D
{
	/// <summary>
	/// Managed DirectX's ClearFlags also has Stencil (4), which this stub lacks. Only the target
	/// and depth buffers can be named here, and code that clears the stencil buffer will not
	/// compile against it.
	/// </summary>
	[Flags]
	public enum ClearFlags { Target = 1, ZBuffer = 2 }

	public enum PrimitiveType { PointList = 1, LineList = 2, LineStrip = 3, TriangleList = 4, TriangleStrip = 5, TriangleFan = 6 }

	[Flags]
	public enum VertexFormats { Position = 0x2, Normal = 0x10, Diffuse = 0x40, Texture1 = 0x100 }

	[Flags]
	public enum Usage { None = 0, RenderTarget = 1, WriteOnly = 8, Dynamic = 0x200, AutoGenerateMipMap = 0x400 }

	public enum Pool { Default = 0, Managed = 1 }

	[Flags]
	public enum LockFlags { None = 0 }

	public enum Format { Unknown = 0, A8R8G8B8 = 21, X8R8G8B8 = 22 }

	public enum DepthFormat { D32 = 71, D24S8 = 75, D24X8 = 77, D24X4S4 = 79, D16 = 80 }

	public enum DeviceType { Hardware = 1, Reference = 2 }

	[Flags]
	public enum CreateFlags { SoftwareVertexProcessing = 0x20, HardwareVertexProcessing = 0x40 }

	public enum MultiSampleType { None = 0 }

	public enum PresentInterval { Default = 0 }

	public enum SwapEffect { Discard = 1 }

	public enum BackBufferType { Mono = 0 }

	public enum LightType { Point = 1, Spot = 2, Directional = 3 }

	public enum FillMode { Point = 1, WireFrame = 2, Solid = 3 }

	public enum Cull { None = 1, Clockwise = 2, CounterClockwise = 3 }

	public enum ShadeMode { Flat = 1, Gouraud = 2 }

	public enum SamplerStageStates { AddressU = 1, AddressV = 2, MagFilter = 5, MinFilter = 6 }

	public enum TextureFilter { Linear = 2 }

	public enum TextureAddress { Border = 4 }

	[Flags]
	public enum Filter { Linear = 3 }

	public enum ImageFileFormat { Png = 3 }

	[Flags]
	public enum SpriteFlags { DoNotSaveState = 0x1, DoNotModifyRenderState = 0x2, AlphaBlend = 0x10 }

	[Flags]
	public enum FX { None = 0 }

	[Flags]
	public enum ShaderFlags { None = 0 }

	public enum FontWeight { Normal = 400 }

	public enum CharacterSet { Ansi = 0 }

	public enum Precision { Default = 0 }

	public enum FontQuality { Default = 0 }

	public enum PitchAndFamily { DefaultPitch = 0 }
}
