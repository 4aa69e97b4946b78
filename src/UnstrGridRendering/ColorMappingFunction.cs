/*
 * Maps a scalar to an opaque RGBA colour through one of three ramps, chosen by the Functions
 * value. The byte and int overloads scale their input by 1/256 and pass it to the float overload.
 * The float overload dispatches to a grey ramp, an inverted grey ramp or a hue sweep built through
 * an HSV-to-RGB conversion. Any other enum value falls back to grey.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using System.Xml;
using Jaldefen.Fennonia.Numerics;


namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// The selected ramp is the instance's only state, and new instances start with Grey.
	/// </summary>
	class ColorMappingFunction : Jaldefen.Fennonia.Core.DataObject
	{
		FunctionEnum functions;

		public virtual FunctionEnum Functions
		{
			get { return functions; }
			set { functions = value; }
		}
		
		public ColorMappingFunction()
		{
			functions = FunctionEnum.Grey;
		}

		/// <summary>
		/// Divides by 256, not 255, so the top byte 255 maps to about 0.996 and never quite reaches
		/// the end of the ramp.
		/// </summary>
		public virtual ColorRGBA GetColor(byte value)
		{
			return GetColor(value / 256f);
		}

		/// <summary>
		/// Uses the same scaling as the byte overload; ints outside 0..255 give floats outside
		/// 0..1, which the grey ramps clamp.
		/// </summary>
		public virtual ColorRGBA GetColor(int value)
		{
			return GetColor(value / 256f);
		}

		public virtual ColorRGBA GetColor(float value)
		{
            switch (functions)
			{
				case FunctionEnum.Grey:
					return GreyColor(value);
				case FunctionEnum.GreyInverse:
					return GreyColorInverse(value);
				case FunctionEnum.BlueToRed:
					return BlueToRed(value);
			}
            // Reached for any enum value that has no case above.
            return GreyColor(value);
		}

		private ColorRGBA GreyColor(float value)
		{
			// Scales to 0..255, clamps, then truncates: 0.5 gives 127.5, which becomes 127.
			value *= 255.0f;

			value = Math.Min(255.0f, value);
			value = Math.Max(0.0f, value);

			ColorRGBA color = new ColorRGBA();

			byte scaled = (byte)value;
			color.Red = scaled;
			color.Green = scaled;
			color.Blue = scaled;
			color.Alpha = 255;

			return color;
		}

		private ColorRGBA GreyColorInverse(float value)
		{
			value *= 255.0f;

			value = Math.Min(255.0f, value);
			value = Math.Max(0.0f, value);

			ColorRGBA color = new ColorRGBA();

			// Inverts after clamping, so 0.5 gives 255 - 127.5 = 127.5, truncated to 127, and 0
			// gives white.
			byte scaled = (byte)(255.0f - value);
			color.Red = scaled;
			color.Green = scaled;
			color.Blue = scaled;
			color.Alpha = 255;

			return color;
		}

		private ColorRGBA BlueToRed(float value)
		{
			// Hue falls from 300 at 0 to 0 at 1, while saturation and value both grow as the
			// square root. So 0 is black, 1 is pure red (255, 0, 0), and 0.25 gives hue 225 with
			// saturation and value 0.5.
			return hsvtorgb(360f - (60f + 300f * value), (float)Math.Sqrt(value), (float)Math.Sqrt(value));
		}

		private ColorRGBA hsvtorgb(float h, float s, float v)
		{
			ColorRGBA color = new ColorRGBA();
			color.Alpha = 255;

			// i is the 60-degree hue sector and f the position inside it; p, q and t are the
			// channel levels that the branches below assign per sector. Example h = 225: i = 3, f
			// = 0.75.
			float i = (int)(h / 60.0f) % 6;
			float f = h / 60.0f - i;
			float p = v * (1.0f - s);
			float q = v * (1.0f - f * s);
			float t = v * (1.0f - (1.0f - f) * s);

			if (i == 0.0f)
			{ 
				color.Red = (byte)(255.0f * v);
				color.Green = (byte)(255.0f * t);
				color.Blue = (byte)(255.0f * p);
			}
			else if (i == 1.0f)
			{
                color.Red = (byte)(255.0f * q);
                color.Green = (byte)(255.0f * v);
                color.Blue = (byte)(255.0f * p);
			}
			else if (i == 2.0f)
			{
                color.Red = (byte)(255.0f * p);
                color.Green = (byte)(255.0f * v);
                color.Blue = (byte)(255.0f * t);
			}
			else if (i == 3.0f)
			{
                color.Red = (byte)(255.0f * p);
                color.Green = (byte)(255.0f * q);
                color.Blue = (byte)(255.0f * v);
			}
			else if (i == 4.0f)
			{
                color.Red = (byte)(255.0f * t);
                color.Green = (byte)(255.0f * p);
                color.Blue = (byte)(255.0f * v);
			}
			else
			{
                // Sector 5, for hues from 300 up to 360.
                color.Red = (byte)(255.0f * v);
                color.Green = (byte)(255.0f * p);
                color.Blue = (byte)(255.0f * q);
			}

			return color;
        }

		#region implement abstract methods

		/// <summary>
		/// No field can hold an invalid state, so every instance passes.
		/// </summary>
		public override bool CheckConsistence()
		{
			return true;
		}

		public override IDataObject DeepCopy()
		{
			// Copies the selected ramp, which is the only state.
			ColorMappingFunction copy = new ColorMappingFunction();
			copy.functions = functions;
			return copy;
		}

		public override void ReadData(System.Xml.XmlTextReader xmlTextReader)
		{
		}

		public override void WriteData(System.Xml.XmlTextWriter xmlTextWriter)
		{
		}

		#endregion
	}
}
