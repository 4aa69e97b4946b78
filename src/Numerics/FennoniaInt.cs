using System;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics {
	
	[DataObject("This structure encapsulates a single integer value and implements the IDataObject interface.")]
	public struct FennoniaInt : IDataObject {
		
		// this datatype only stores a single value.
		public int Value;
        
		public FennoniaInt (int val) {
			Value = val;
		}
		
		/// <summary>
		/// Serializes the <see cref="FennoniaInt"/> to XML.
		/// </summary>
		/// <param name="xmlTextWriter">The XML writer.</param>
		public void WriteData(XmlTextWriter xmlTextWriter) {
			// Writing with Globals.nfi, the same provider ReadData parses with, lets the text read
			// back as the same number whatever the thread's culture.
			xmlTextWriter.WriteString(Value.ToString(Globals.nfi));
		}

		/// <summary>
		/// Deserializes the <see cref="FennoniaInt"/> from XML.
		/// </summary>
		/// <param name="xmlTextReader">The XML reader.</param>
		public void ReadData(XmlTextReader xmlTextReader) {

			String s = xmlTextReader.ReadString().Trim();
			// Trim drops whitespace around the number. int.Parse throws on empty or non-numeric
			// text and on values outside the int range.
			Value = int.Parse(s, Globals.nfi);
		}
		
		public IDataObject DeepCopy() {
			return new FennoniaInt(Value);
		}
		
		public bool CheckConsistence () {
			return true;
		}

		public override string ToString() {
			return "FennoniaInt: " + Value;
		}
		
		/// <summary>
		/// This returns false unless both arguments are FennoniaInt, so null or any other type
		/// never equals a FennoniaInt.
		/// </summary>
		public static bool Equals(object a, object b) {
            return ((a is FennoniaInt) && (b is FennoniaInt) && (((FennoniaInt)a).Value == ((FennoniaInt)b).Value));
        }

		public override bool Equals(object obj) {
			return Equals( this, obj );
		}
        
		public override int GetHashCode() {
            // The hash is the value itself, so equal instances always hash alike.
            return this.Value;
		}

		public String[] LibNames {
			// this is when the projecs are under the same assembly
			get {
				return new String[] {
					Globals.GetLibraryName(this.GetType()) };
			}
		}

		public static implicit operator int (FennoniaInt i) {
			return i.Value;
		}
		public static implicit operator FennoniaInt (int i) {
			return new FennoniaInt (i);
		}

		public static bool operator == (FennoniaInt a, FennoniaInt b) {
			return FennoniaInt.Equals(a, b);
		}
		public static bool operator != (FennoniaInt a, FennoniaInt b) {
			return !(a == b);
		}
		/// <summary>
		/// In the default unchecked context, int.MaxValue plus one wraps to int.MinValue.
		/// </summary>
		public static FennoniaInt operator ++ (FennoniaInt a) {
			return new FennoniaInt (a.Value + 1);
		}
		public static FennoniaInt operator -- (FennoniaInt a) {
			return new FennoniaInt (a.Value - 1);
		}
	}
}
