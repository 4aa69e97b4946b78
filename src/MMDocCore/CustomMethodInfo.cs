/*
 * Adds a return type and a static flag to the XML description that CustomMethodBase produces for
 * ordinary methods.
 */
using System.Reflection;
using System.Xml;

namespace Jaldefen.Fennonia.MMDocCore
{
	/// <summary>
	/// Summary of CustomMethod.
	/// </summary>
	public class CustomMethodInfo : CustomMethodBase
	{
		public CustomMethodInfo(MethodInfo member):base(member)
		{
		}

		internal override void AppendMethodBaseInfo(XmlElement elem)
		{
			// The base call writes the name, modifier flags and parameters before the method-only
			// attributes are added.
			base.AppendMethodBaseInfo(elem);
			elem.SetAttribute("returns", ReturnType);
			if(member.IsStatic == true)
			{ 
				elem.SetAttribute("static", "static");
			}
		}

		internal string ReturnType
		{
			// The cast cannot fail, because the only constructor accepts a MethodInfo.
			get{ return (member as MethodInfo).ReturnType.FullName; }
		}
	}
}
