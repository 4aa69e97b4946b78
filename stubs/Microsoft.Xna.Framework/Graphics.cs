// Stand-in for XNA Framework 3.x (Microsoft.Xna.Framework.Graphics): Color (Black, R, G, B), MultiSampleType, FillMode and CullMode with XNA 3.1's values.

namespace Microsoft.Xna.Framework.Graphics
{
	/// <summary>Packed RGBA colour.</summary>
	public struct Color
	{
		private readonly uint packedValue;

		private Color(uint packedValue)
		{
			this.packedValue = packedValue;
		}

		/// <summary>Opaque black (R 0, G 0, B 0, A 255).</summary>
		public static Color Black
		{
			get
			{
				return new Color(0xFF000000);
			}
		}

		/// <summary>Red component, 0-255.</summary>
		public byte R
		{
			get
			{
				return (byte)packedValue;
			}
		}

		/// <summary>Green component, 0-255.</summary>
		public byte G
		{
			get
			{
				return (byte)(packedValue >> 8);
			}
		}

		/// <summary>Blue component, 0-255.</summary>
		public byte B
		{
			get
			{
				return (byte)(packedValue >> 16);
			}
		}

		/// <summary>As XNA: {R:0 G:0 B:0 A:255}.</summary>
		public override string ToString()
		{
			return string.Format("{{R:{0} G:{1} B:{2} A:{3}}}", packedValue & 0xFF, (packedValue >> 8) & 0xFF, (packedValue >> 16) & 0xFF, packedValue >> 24);
		}
	}

	/// <summary>Full-scene antialiasing sample counts.</summary>
	public enum MultiSampleType { None = 0, NonMaskable = 1, TwoSamples = 2, FourSamples = 4, EightSamples = 8, SixteenSamples = 16 }

	public enum FillMode { Point = 1, WireFrame = 2, Solid = 3 }

	public enum CullMode { None = 1, CullClockwiseFace = 2, CullCounterClockwiseFace = 3 }
}
