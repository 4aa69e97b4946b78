/*
 * Describes a reflected property, including indexers, in the same identifier and XML-attribute
 * style used for methods. The constructor caches the bracketed index-parameter list.
 * AppendPropertyInfo writes the type, accessor and modifier attributes onto a caller-supplied
 * element.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Text;

namespace Jaldefen.Fennonia.MMDocCore
{
	/// <summary>
	/// Summary of CustomProperty.
	/// </summary>
	public class CustomPropertyInfo
	{
		protected PropertyInfo member;
		protected string parameters;

		public CustomPropertyInfo(PropertyInfo member)
		{
			this.member = member;
			SetParameters();
		}

		/// <summary>
		/// Stores indentity of property
		/// </summary>
		/// <example>System.Int32.Item(System.Int32,System.Int32)</example>
		internal virtual string Identifier
		{
			get
			{ 
				// An indexer gives "Ns.Type.Item(System.Int32,System.Int32)". An ordinary property
				// has parameters set to null, so it gives just "Ns.Type.Name".
				return member.DeclaringType + "." + member.Name + parameters; 
			}
		}

		private void SetParameters()
		{
			StringBuilder builder = new StringBuilder();
			// Only indexers have index parameters; for other properties the array is empty.
			ParameterInfo[] paramInfo = member.GetIndexParameters();
			if(paramInfo.Length > 0)
			{
				builder.Append('(');
				foreach (ParameterInfo param in paramInfo)
				{
					builder.Append(param.ParameterType.FullName + ",");
				}
				builder.Remove(builder.Length - 1, 1);
				builder.Append(")");
				parameters = builder.ToString();
			}
			else
				parameters = null;
		}


		/// <summary>
		/// Appends info.
		/// </summary>
		/// <param name="elem"></param>
		internal void AppendPropertyInfo(XmlElement elem)
		{
			// The name attribute holds the declaring type's full name, not the property
			// identifier.
			elem.SetAttribute("name", member.DeclaringType.FullName);
			elem.SetAttribute("shortname", member.Name);
			elem.SetAttribute("returns", member.PropertyType.FullName);


			MethodInfo innerMethod;
			MethodInfo setMethod;
			// Passing true includes non-public accessors, so a private setter still sets "set".
			if((innerMethod = member.GetGetMethod(true)) != null)
			{
				elem.SetAttribute("get", "get");
			}

			if((setMethod = member.GetSetMethod(true)) != null)
			{
				elem.SetAttribute("set", "set");
			}

			// When there is a setter, the modifiers are taken from it; otherwise they come from
			// the getter. A get-only property therefore uses its getter.
			if(setMethod != null)
			{
				innerMethod = setMethod;
			}

			if(innerMethod != null)
			{
				if(innerMethod.IsStatic == true)
				{ 
					elem.SetAttribute("static", "static");
				}

				if(innerMethod.IsAbstract == true)
				{
					elem.SetAttribute("abstract", "abstract");
				}
				if(innerMethod.IsFinal == true)
				{ 
					elem.SetAttribute("final", "final");
				}

				if(innerMethod.IsVirtual == true)
				{ 
					elem.SetAttribute("virtual", "virtual");
				}				
			}
		}
	}
}
