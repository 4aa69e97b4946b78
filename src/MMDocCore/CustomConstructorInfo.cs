/*
 * Describes a reflected constructor using the XML-documentation naming form, where a constructor's
 * member name is "#ctor" and its short name is the declaring type's name.
 */
using System.Reflection;

namespace Jaldefen.Fennonia.MMDocCore
{
	/// <summary>
	/// Customizes class system ConstructorInfo.
	/// </summary>
	public class CustomConstructorInfo:CustomMethodBase
	{
		private const string XML_CONSTRUCTOR_NAME = "#ctor";


		public CustomConstructorInfo(ConstructorInfo member):base(member)
		{
		}

		internal override string Identifier
		{
			// For example, a constructor taking one int gives "Ns.Foo.#ctor(System.Int32)". A
			// parameterless constructor has parameters set to null, so the identifier ends at
			// "#ctor" with no brackets.
			get{ return member.DeclaringType + "." + XML_CONSTRUCTOR_NAME + parameters; }
		}

		internal override string Name 
		{
			get { return member.DeclaringType.Name; }
		}
	}
}
