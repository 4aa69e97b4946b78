// Stand-in for Managed DirectX (Microsoft.DirectX.Direct3D): surfaces, textures, vertex/index buffers (buffers and locked textures keep typed arrays) and the CustomVertex formats.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX.Direct3D
{
	/// <summary>Base of the device resources: only tracks disposal.</summary>
	public abstract class Resource : IDisposable
	{
		public bool Disposed { get; private set; }

		public void Dispose()
		{
			Disposed = true;
		}
	}

	/// <summary>A surface; only its size is known.</summary>
	public class Surface : Resource
	{
		internal Surface(int width, int height)
		{
			Description = new SurfaceDescription { Width = width, Height = height };
		}

		public SurfaceDescription Description { get; private set; }
	}

	public struct SurfaceDescription
	{
		public int Width { get; set; }

		public int Height { get; set; }
	}

	/// <summary>A 2-D texture; its size is known and the texels locked into it are kept.</summary>
	public class Texture : Resource
	{
		private readonly int width, height;
		private Array texels;

		/// <summary>A texture holding a copy of a bitmap (its size is kept).</summary>
		public Texture(Device device, Bitmap image, Usage usage, Pool pool)
		{
			width = image.Width;
			height = image.Height;
		}

		public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>Level 0 has the texture's size, each further level half of it.</summary>
		public Surface GetSurfaceLevel(int level)
		{
			return new Surface(Math.Max(1, width >> level), Math.Max(1, height >> level));
		}

		/// <summary>The texels: an array of the type and length asked for, the same one at each lock.</summary>
		public Array LockRectangle(Type typeLock, int level, LockFlags flags, params int[] ranks)
		{
			if (texels == null)
			{
				texels = Array.CreateInstance(typeLock, ranks);
			}
			return texels;
		}

		public void UnlockRectangle(int level)
		{
		}
	}

	/// <summary>Vertex buffer: an array of the vertex type and count asked for.</summary>
	public class VertexBuffer : Resource
	{
		private readonly Array data;

		public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
		{
			data = Array.CreateInstance(typeVertexType, numVerts);
		}

		/// <summary>Copies an array of vertices into the buffer, starting at a byte offset.</summary>
		public void SetData(object data, int lockAtOffset, LockFlags flags)
		{
			Copy((Array)data, this.data, lockAtOffset);
		}

		/// <summary>The buffer's own array (of the vertex type), as the callers lock from offset 0.</summary>
		public Array Lock(int offsetToLock, LockFlags flags)
		{
			return data;
		}

		public void Unlock()
		{
		}

		internal static void Copy(Array source, Array target, int byteOffset)
		{
			int start = byteOffset / Marshal.SizeOf(target.GetType().GetElementType());
			Array.Copy(source, 0, target, start, Math.Min(source.Length, target.Length - start));
		}
	}

	/// <summary>Index buffer: an array of ushort or int of the count asked for.</summary>
	public class IndexBuffer : Resource
	{
		private readonly Array data;

		public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool)
		{
			data = Array.CreateInstance(typeIndexType, numberIndices);
		}

		/// <summary>Count times the index size (2 for ushort, 4 for int).</summary>
		public int SizeInBytes
		{
			get
			{
				return data.Length * Marshal.SizeOf(data.GetType().GetElementType());
			}
		}

		/// <summary>Copies an array of indices into the buffer, starting at a byte offset.</summary>
		public void SetData(object data, int lockAtOffset, LockFlags flags)
		{
			VertexBuffer.Copy((Array)data, this.data, lockAtOffset);
		}
	}

	/// <summary>The fixed-function vertex layouts.</summary>
	public static class CustomVertex
	{
		public struct PositionOnly
		{
			public float X, Y, Z;

			public PositionOnly(float xvalue, float yvalue, float zvalue)
			{
				X = xvalue;
				Y = yvalue;
				Z = zvalue;
			}
		}

		public struct PositionColored
		{
			public float X, Y, Z;
			public int Color;

			public PositionColored(float xvalue, float yvalue, float zvalue, int c)
			{
				X = xvalue;
				Y = yvalue;
				Z = zvalue;
				Color = c;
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

			public PositionNormal(float xvalue, float yvalue, float zvalue, float nxvalue, float nyvalue, float nzvalue)
			{
				X = xvalue;
				Y = yvalue;
				Z = zvalue;
				Nx = nxvalue;
				Ny = nyvalue;
				Nz = nzvalue;
			}
		}

		public struct PositionNormalColored
		{
			public float X, Y, Z, Nx, Ny, Nz;
			public int Color;

			public PositionNormalColored(float xvalue, float yvalue, float zvalue, float nxvalue, float nyvalue, float nzvalue, int c)
			{
				X = xvalue;
				Y = yvalue;
				Z = zvalue;
				Nx = nxvalue;
				Ny = nyvalue;
				Nz = nzvalue;
				Color = c;
			}
		}

		public struct PositionTextured
		{
			public float X, Y, Z, Tu, Tv;

			public PositionTextured(float xvalue, float yvalue, float zvalue, float u, float v)
			{
				X = xvalue;
				Y = yvalue;
				Z = zvalue;
				Tu = u;
				Tv = v;
			}

			/// <summary>X, Y and Z as a vector.</summary>
			public Vector3 Position
			{
				get
				{
					return new Vector3(X, Y, Z);
				}
				set
				{
					X = value.X;
					Y = value.Y;
					Z = value.Z;
				}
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

			public PositionNormalTextured(float xvalue, float yvalue, float zvalue, float nxvalue, float nyvalue, float nzvalue, float u, float v)
			{
				X = xvalue;
				Y = yvalue;
				Z = zvalue;
				Nx = nxvalue;
				Ny = nyvalue;
				Nz = nzvalue;
				Tu = u;
				Tv = v;
			}
		}

		public struct PositionColoredTextured
		{
			public float X, Y, Z;
			public int Color;
			public float Tu, Tv;

			public PositionColoredTextured(float xvalue, float yvalue, float zvalue, int c, float u, float v)
			{
				X = xvalue;
				Y = yvalue;
				Z = zvalue;
				Color = c;
				Tu = u;
				Tv = v;
			}
		}
	}
}
