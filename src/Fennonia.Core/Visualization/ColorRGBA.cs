using System;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Visualization
{
	/// <summary>
	/// A colour with transparency, one byte per component (255 = full intensity, opaque).
	/// </summary>
	[DataObject("A colour with transparency.")]
	public class ColorRGBA : IDataObject
	{
		/// <summary>
		/// Alpha starts at 255, so the parameterless constructor gives opaque black.
		/// </summary>
		private byte red, green, blue, alpha = 255;

		public ColorRGBA()
		{
		}

		/// <summary>An opaque colour from components 0..1.</summary>
		public ColorRGBA(float r, float g, float b)
			: this(r, g, b, 1f)
		{
		}

		/// <summary>A colour from components 0..1; values outside are clamped.</summary>
		public ColorRGBA(float r, float g, float b, float a)
		{
			red = ToByte(r);
			green = ToByte(g);
			blue = ToByte(b);
			alpha = ToByte(a);
		}

		public ColorRGBA(byte r, byte g, byte b, byte a)
		{
			red = r;
			green = g;
			blue = b;
			alpha = a;
		}

		private static byte ToByte(float f)
		{
			// The value is clamped to 0..1 and then scaled. Math.Round rounds halves to even: 0.5
			// gives 127.5, which rounds to 128; 2f is clamped and gives 255.
			return (byte)Math.Round(Math.Max(0f, Math.Min(1f, f)) * 255);
		}

		public byte Red
		{
			get { return red; }
			set { red = value; }
		}

		public byte Green
		{
			get { return green; }
			set { green = value; }
		}

		public byte Blue
		{
			get { return blue; }
			set { blue = value; }
		}

		public byte Alpha
		{
			get { return alpha; }
			set { alpha = value; }
		}

		/// <summary>The red component, 0..1.</summary>
		public float RedF
		{
			get { return red / 255f; }
		}

		/// <summary>The green component, 0..1.</summary>
		public float GreenF
		{
			get { return green / 255f; }
		}

		/// <summary>The blue component, 0..1.</summary>
		public float BlueF
		{
			get { return blue / 255f; }
		}

		/// <summary>The colour packed as ARGB, one byte each.</summary>
		public int GetInt()
		{
			// An alpha of 128 or more sets the sign bit, so opaque colours come out negative.
			// Opaque white is -1.
			return (alpha << 24) | (red << 16) | (green << 8) | blue;
		}

		public static implicit operator System.Drawing.Color(ColorRGBA c)
		{
			return System.Drawing.Color.FromArgb(c.alpha, c.red, c.green, c.blue);
		}

		/// <summary>Writes "r g b a".</summary>
		public void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteString(red + " " + green + " " + blue + " " + alpha);
		}

		public void ReadData(XmlTextReader xmlTextReader)
		{
			int[] c = XmlData.Ints(xmlTextReader.ReadString());
			// The casts keep only the low 8 bits, so an out-of-range 256 reads as 0 and -1 as 255.
			red = (byte)c[0];
			green = (byte)c[1];
			blue = (byte)c[2];
			alpha = (byte)c[3];
		}

		public IDataObject DeepCopy()
		{
			return new ColorRGBA(red, green, blue, alpha);
		}

		public bool CheckConsistence()
		{
			return true;
		}

		public string[] LibNames
		{
			get { return new string[] { Globals.GetLibraryName(typeof(ColorRGBA)) }; }
		}

		public override string ToString()
		{
			return red + " " + green + " " + blue + " " + alpha;
		}
	}
}
