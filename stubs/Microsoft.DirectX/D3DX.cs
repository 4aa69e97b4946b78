// Stand-in for Managed DirectX's D3DX part (Microsoft.DirectX.Direct3D): fonts, sprites, effects, texture/surface loaders and exceptions; nothing is drawn, a saved surface is a blank picture.
using System;
using System.Drawing;

namespace Microsoft.DirectX.Direct3D
{
	/// <summary>D3DX text font: draws nothing.</summary>
	public class Font : IDisposable
	{
		public Font(Device device, int height, int width, FontWeight weight, int miplevels, bool italic, CharacterSet charset, Precision outputPrecision, FontQuality quality, PitchAndFamily pitchFamily, string faceName)
		{
		}

		public bool Disposed { get; private set; }

		/// <summary>Draws nothing; returns the text height, 0.</summary>
		public int DrawText(Sprite sprite, string text, int x, int y, Color color)
		{
			return 0;
		}

		public void OnLostDevice()
		{
		}

		public void OnResetDevice()
		{
		}

		public void Dispose()
		{
			Disposed = true;
		}
	}

	/// <summary>D3DX sprite: draws nothing.</summary>
	public class Sprite : IDisposable
	{
		public Sprite(Device device)
		{
		}

		public bool Disposed { get; private set; }

		public void Begin(SpriteFlags flags)
		{
		}

		public void Draw2D(Texture srcTexture, Rectangle srcRectangle, SizeF destinationSize, PointF position, Color color)
		{
		}

		public void End()
		{
		}

		public void OnLostDevice()
		{
		}

		public void OnResetDevice()
		{
		}

		public void Dispose()
		{
			Disposed = true;
		}
	}

	/// <summary>D3DX effect: any source "compiles"; one pass, drawing nothing.</summary>
	public class Effect
	{
		private Effect()
		{
		}

		/// <summary>The include handler and the effect pool are not modelled (callers pass null).</summary>
		public static Effect FromString(Device device, string sourceData, object includeFile, string skipConstants, ShaderFlags flags, object pool)
		{
			return new Effect();
		}

		public string Technique { get; set; }

		public void SetValue(string parameter, Texture texture)
		{
		}

		public void SetValue(string parameter, int value)
		{
		}

		public void CommitChanges()
		{
		}

		/// <summary>Returns the number of passes, 1.</summary>
		public int Begin(FX flags)
		{
			return 1;
		}

		public void BeginPass(int pass)
		{
		}

		public void EndPass()
		{
		}

		public void End()
		{
		}

		public void OnLostDevice()
		{
		}

		public void OnResetDevice()
		{
		}
	}

	/// <summary>Texture loading and saving.</summary>
	public static class TextureLoader
	{
		/// <summary>A texture of the requested size, a size of 0 taken from the image file; a missing file or one that is no image throws.</summary>
		public static Texture FromFile(Device device, string srcFile, int width, int height, int mipLevels, Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
		{
			using (Image image = Image.FromFile(srcFile))
			{
				width = width == 0 ? image.Width : width;
				height = height == 0 ? image.Height : height;
			}
			return new Texture(device, width, height, mipLevels, usage, format, pool);
		}

		/// <summary>Saves nothing.</summary>
		public static void Save(string destFile, ImageFileFormat destFormat, Texture srcTexture)
		{
		}
	}

	/// <summary>Surface saving.</summary>
	public static class SurfaceLoader
	{
		/// <summary>Writes a PNG file of the surface's size; nothing is drawn, so the picture is blank.</summary>
		public static void Save(string destFile, ImageFileFormat destFormat, Surface srcSurface)
		{
			using (Bitmap picture = new Bitmap(srcSurface.Description.Width, srcSurface.Description.Height))
			{
				picture.Save(destFile, System.Drawing.Imaging.ImageFormat.Png);
			}
		}
	}

	/// <summary>The device was lost.</summary>
	public class DeviceLostException : Exception
	{
	}

	/// <summary>Out of video memory.</summary>
	public class OutOfVideoMemoryException : Exception
	{
	}

	/// <summary>Invalid call.</summary>
	public class InvalidCallException : Exception
	{
	}
}
