/*
 * Wraps a double (Scalar) and an int (Integer) as value-type data objects. Each stores its number
 * as the text of the current XML element, formatted with Globals.nfi and parsed back after
 * trimming whitespace. Each copies itself by value and converts implicitly to and from its
 * primitive, so arithmetic code can mix both forms.
 */
using System;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics
{
	/// <summary>
	/// A single real number.
	/// </summary>
	[DataObject("A single real number.")]
	public struct Scalar : IDataObject
	{
		public double Value;

		public Scalar(double value)
		{
			Value = value;
		}

		public void WriteData(XmlTextWriter xmlTextWriter)
		{
			// The "R" round-trip format writes enough digits for ReadData to parse back the
			// identical double, so 0.1 reads back with exactly the same bits.
			xmlTextWriter.WriteString(Value.ToString("R", Globals.nfi));
		}

		public void ReadData(XmlTextReader xmlTextReader)
		{
			// Whitespace around the element text is dropped before parsing; text that is not a
			// number makes double.Parse throw.
			Value = double.Parse(xmlTextReader.ReadString().Trim(), Globals.nfi);
		}

		public IDataObject DeepCopy()
		{
			return new Scalar(Value);
		}

		public bool CheckConsistence()
		{
			// Only NaN fails and infinities pass, so 1 / 0 gives a consistent Scalar while 0 / 0
			// does not.
			return !double.IsNaN(Value);
		}

		public string[] LibNames
		{
			get { return new string[] { Globals.GetLibraryName(typeof(Scalar)) }; }
		}

		public override bool Equals(object obj)
		{
			return obj is Scalar && ((Scalar)obj).Value == Value;
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public override string ToString()
		{
			return Value.ToString(Globals.nfi);
		}

		public static implicit operator double(Scalar s)
		{
			return s.Value;
		}

		public static implicit operator Scalar(double d)
		{
			return new Scalar(d);
		}

		public static Scalar operator +(Scalar a, Scalar b)
		{
			return new Scalar(a.Value + b.Value);
		}

		public static Scalar operator /(Scalar a, Scalar b)
		{
			return new Scalar(a.Value / b.Value);
		}
	}

	/// <summary>
	/// A single integer number.
	/// </summary>
	[DataObject("A single integer number.")]
	public struct Integer : IDataObject
	{
		public int Value;

		public Integer(int value)
		{
			Value = value;
		}

		public void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteString(Value.ToString(Globals.nfi));
		}

		public void ReadData(XmlTextReader xmlTextReader)
		{
			// Text that is not an integer, or lies outside the int range, makes int.Parse throw.
			Value = int.Parse(xmlTextReader.ReadString().Trim(), Globals.nfi);
		}

		public IDataObject DeepCopy()
		{
			return new Integer(Value);
		}

		public bool CheckConsistence()
		{
			return true;
		}

		public string[] LibNames
		{
			get { return new string[] { Globals.GetLibraryName(typeof(Integer)) }; }
		}

		public override bool Equals(object obj)
		{
			return obj is Integer && ((Integer)obj).Value == Value;
		}

		public override int GetHashCode()
		{
			return Value;
		}

		public override string ToString()
		{
			return Value.ToString(Globals.nfi);
		}

		public static implicit operator int(Integer i)
		{
			return i.Value;
		}

		public static implicit operator Integer(int i)
		{
			return new Integer(i);
		}

		public static Integer operator ++(Integer i)
		{
			return new Integer(i.Value + 1);
		}
	}
}
