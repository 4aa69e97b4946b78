using System;
using System.ComponentModel;
using System.Xml;
using Jaldefen.Fennonia.Core;
using DataObjectAttribute = Jaldefen.Fennonia.Core.DataObjectAttribute;

namespace Jaldefen.Fennonia.Strings
{
	/// <summary>
	/// An FENNONIA representation of a string. Encapsulates a single string and implements the <see cref="IDataObject"/>
	/// interface.
	/// </summary>
	[DataObjectAttribute("An FENNONIA representation of a string. Encapsulates a single string and implements the IDataObject interface.")]
	public class FennoniaString : IDataObject
	{
		/// <summary>
		/// The encapsulated string.
		/// </summary>
		public string Value;

		/// <summary>
		/// Default constructor; the encapsulated string is left unset.
		/// </summary>
		public FennoniaString() {}

		/// <summary>
		/// Constructs the string out of a standard C# string.
		/// </summary>
		/// <param name="val">string</param>
		public FennoniaString(string val)
		{
			Value = val;
		}

		#region Stringability

		/// <summary>
		/// Reads the string from the CDATA node that follows the current position of the reader.
		/// </summary>
		/// <param name="xmlTextReader">XML document from where the string is read.</param>
		public void ReadData(XmlTextReader xmlTextReader)
		{
			// The first Read steps onto the CDATA node written by WriteData, whose text becomes
			// Value. The second Read moves past that node so the caller continues after the
			// string.
			xmlTextReader.Read();
			Value = xmlTextReader.Value;
			xmlTextReader.Read();
		}

		/// <summary>
		/// Writes the contained string to an XML as a CDATA node.
		/// </summary>
		/// <param name="xmlTextWriter">XML document to which the contained string is be written.</param>
		public void WriteData(XmlTextWriter xmlTextWriter)
		{
			// forbid writing CDATA sections that contain the ]]>-sequence - they cannot be written as CDATA
			if (Value.IndexOf("]]>") != -1)
				throw new FennoniaException(this, "String that contains ']]>' as a substring cannot be serialized to XML");
			
			// Value must be set before writing, because the ']]>' check above dereferences it.
			xmlTextWriter.WriteCData(Value);
		}
		#endregion Stringability

		/// <summary>
		/// Copies the object.
		/// </summary>
		/// <returns>A new object encapsulating the same string.</returns>
		public IDataObject DeepCopy()
		{
			return new FennoniaString(Value);
		}

		/// <summary>
		/// Checks if the object invariant is preserved.
		/// </summary>
		/// <returns>Always returns true.</returns>
		public bool CheckConsistence()
		{
			return true;
		}

		/// <summary>
		/// Returns the contained string prefixed with the type name.
		/// </summary>
		/// <returns>string representation of the object</returns>
		public override string ToString()
		{
			return "FennoniaString: " + Value;
		}

		/// <summary>
		/// Compares with another object.
		/// </summary>
		/// <param name="a">First object to be compared</param>
		/// <param name="b">Object to compare with</param>
		/// <returns>True if both objects are null, or of type FennoniaString and the the string encapsulated in the objects is
		/// the same, false otherwise</returns>
		public static bool Equals(Object a, Object b)
		{
			// Both parameters are typed object, so a == b compares references and does not call
			// this class's operator ==. This makes two nulls or the same instance equal. Otherwise
			// both must be FennoniaString with equal Value, and two wrappers with unset Value
			// compare equal.
			return a == b || a is FennoniaString && b is FennoniaString
				&& (a as FennoniaString).Value == (b as FennoniaString).Value;
		}

		/// <summary>
		/// True if the contained strings are the same, false otherwise.
		/// </summary>
		/// <param name="obj">Object to compare with</param>
		/// <returns>True if both objects are of type FennoniaString and the the string encapsulated in the objects is
		/// the same, false otherwise</returns>
		public override bool Equals(object obj)
		{
			// Resolves to the static two-argument Equals above, so the rules stated there apply.
			return FennoniaString.Equals(this, obj);
		}

		/// <summary>
		/// Hashcode based on the contained string.
		/// </summary>
		/// <returns>Hash code of the contained string</returns>
		public override int GetHashCode()
		{
			// Strings with equal Value give equal hash codes, which keeps this consistent with
			// Equals.
			return this.Value.GetHashCode();
		}

		/// <summary>
		/// See <see cref="IDataObject.LibNames"/>. This <c>FennoniaString</c> is part of a library whose name is
		/// obtained from <see cref="Globals.GetLibraryName"/>.
		/// </summary>
		public string[] LibNames
		{
			get
			{
				// A new one-element array is built on every get.
				return new string[] {Globals.GetLibraryName(this.GetType())};
			}
		}

		#region operators

		/// <summary>
		/// Implicit conversion to standard C# string type that gets the value of the encapsulated string.
		/// </summary>
		/// <param name="s">FENNONIA string object to cast.</param>
		/// <returns>The encapsulated string.</returns>
		public static implicit operator string(FennoniaString s)
		{
			// s must not be null, because the conversion reads its Value.
			return s.Value;
		}

		/// <summary>
		/// Implicit conversion to an FennoniaString from a standard C# string type.
		/// </summary>
		/// <param name="s">string to cast</param>
		/// <returns>A new FennoniaString encapsulating the given string.</returns>
		public static implicit operator FennoniaString(string s)
		{
			// Every conversion allocates a new wrapper, so the result never shares identity with
			// another object.
			return new FennoniaString(s);
		}

		/// <summary>
		/// Goes through the static Equals, so null operands are handled there without recursing
		/// into this operator.
		/// </summary>
		public static bool operator ==(FennoniaString a, FennoniaString b)
		{
			return FennoniaString.Equals(a ,b);
		}

		public static bool operator !=(FennoniaString a, FennoniaString b)
		{
			return !(a == b);
		}

		#endregion
	}
}
