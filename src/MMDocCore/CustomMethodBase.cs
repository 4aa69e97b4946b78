/*
 * Wraps a reflected method or constructor and derives two things from it: an identifier in XML
 * documentation comment form, and an XML description element. The constructor computes the generic
 * suffix and the bracketed parameter list once. Identifier, Name and AppendMethodBaseInfo then
 * read those cached strings. Subclasses override Identifier, Name and AppendMethodBaseInfo to add
 * constructor naming or return-type details.
 */
using System;
using System.Reflection;
using System.Xml;
using System.Text;

namespace Jaldefen.Fennonia.MMDocCore
{
	/// <summary>
	/// Summary of CustomMethod.
	/// </summary>
	public abstract class CustomMethodBase
	{
		protected MethodBase member;
		protected string parameters;
		/// <summary>
		/// Stays null for non-generic methods. For Foo&lt;T,U&gt; it becomes "&lt;T,U&gt;".
		/// </summary>
		protected string genericString;

		public CustomMethodBase(MethodBase member)
		{
			this.member = member;
			if(this.member.IsGenericMethod)
			{
				StringBuilder sb = new StringBuilder();
				Type[] genericTypes = this.member.GetGenericArguments();
				sb.Append("<");
				foreach(Type t in genericTypes)
				{
					sb.Append(t.Name + ",");

				}
				// Drops the trailing comma. A generic method has at least one generic argument, so
				// there is always one to remove.
				sb.Remove(sb.Length-1, 1);
				sb.Append(">");
				genericString = sb.ToString();

			}

			// Runs after genericString is set, although SetParameters itself reads only the
			// reflected member.
			SetParameters();
		}


		/// <summary>
		/// Gets string with types of all parameters in brackets of that method.
		/// </summary>
		private void SetParameters()
		{
			StringBuilder builder = new StringBuilder();
			// jestlize se nejedna o generickou metodu
			if( member.IsGenericMethod == false)
			{ 
				ParameterInfo[] paramInfo = member.GetParameters();
				if(paramInfo.Length > 0)
				{
					builder.Append('(');
					foreach (ParameterInfo param in paramInfo)
					{
						// Generic parameter types have no FullName, so ToString is used instead.
						// By-ref types end in '&', which becomes '@' as in XML doc IDs: ref int
						// gives "System.Int32@".
						builder.Append((param.ParameterType.FullName ?? param.ParameterType.ToString()).Replace('&','@')+ ",");
					}
					// Removes the last comma, giving for example "(System.String,System.Int32@)".
					// With no parameters, parameters stays null rather than "()".
					builder.Remove(builder.Length - 1, 1);
					builder.Append(")");
					parameters = builder.ToString();
				}
				else
					parameters = null;
			}
			else // jestlize jde o genericku metodu
			{
				// ziskani generickych argumentu
				Type[] genericTypes = member.GetGenericArguments();
				ParameterInfo[] paramInfo = member.GetParameters();
				if(paramInfo.Length > 0)
				{
					builder.Append('(');
					foreach (ParameterInfo param in paramInfo)
					{
						if(param.ParameterType.FullName != null)
						{
							builder.Append(param.ParameterType.FullName.Replace('&','@')+ ",");
						}
						else
						{
							// Open generic types such as List<T> have no FullName, so they are
							// encoded with method type-parameter indexes instead.
							builder.Append(GetGenericParaIdentifier(genericTypes, param) + ",");
						}
					}
					builder.Remove(builder.Length - 1, 1);
					builder.Append(")");
					parameters = builder.ToString();
				}
				else
					parameters = null;
			}		
		}


		/// <summary>
		/// Gets identifier for generic parameters of method.
		/// </summary>
		/// <param name="genericArgs">Generic arguments of method.</param>
		/// <param name="pi">Parameter of method.</param>
		/// <returns></returns>
		private string GetGenericParaIdentifier(Type[] genericArgs, ParameterInfo pi)
		{
			//pi.ToString() - Int32[T,S] get
			string piStr = pi.ToString();
			// The arity is read from the digits after the backtick, for example "List`1" gives 1.
			// A type name without a backtick, such as a bare T, yields an empty string.
			int numGenericArgs = 0, index = 0;
			// najiti poctu generickych argumentu ve vytvarenem parametru
			int backtickIndex = pi.ParameterType.Name.IndexOf('`');
			if(backtickIndex >= 0)
			{
				numGenericArgs = System.Convert.ToInt32(pi.ParameterType.Name.Substring(backtickIndex+1));
			}
			else
				return string.Empty;


			// Tries each run of arity-many consecutive method type arguments, starting at every
			// position. The first run whose names appear bracketed in the parameter's text wins.
			for(int i = 0; i < genericArgs.Length; i++)
			{
				StringBuilder genericParameterType = new StringBuilder();
				StringBuilder genericParameterIdentifier = new StringBuilder();
				index = 0; // pocitadlo pridanych argumentu
				while(index < numGenericArgs && i + index < genericArgs.Length)
				{
					genericParameterType.Append(genericArgs[i + index] + ",");
					genericParameterIdentifier.Append("``" + (i + index) + ","); // cislovani generickych argumentu metody
					index++;
				}

				genericParameterType.Remove(genericParameterType.Length-1, 1);
				genericParameterIdentifier.Remove(genericParameterIdentifier.Length-1, 1);
				if(piStr.Contains("["+genericParameterType.ToString()+"]") == true)
				{
					// Worked trace for Foo<T>(List<T> x): piStr is
					// "System.Collections.Generic.List`1[T] x", the window "T" matches "[T]", and
					// the result is "System.Collections.Generic.List{``0}".
					return pi.ParameterType.Namespace + "." + pi.ParameterType.Name.Substring(0, pi.ParameterType.Name.IndexOf('`')) + "{" + genericParameterIdentifier + "}";

				}
			}

			// No window matched, so this parameter's slot in the list is empty.
			return string.Empty;
		
		}

		
		private string ParaToString(ParameterInfo para)
		{
			string res = string.Empty;
			if(para.ParameterType.IsByRef)
			{
				res += para.IsOut == true ? "out " : "ref ";
			}

			if(para.GetCustomAttributes(typeof(ParamArrayAttribute), false).Length > 0)
			{
				res += "params ";
			}

			res += para.ParameterType.FullName;

			if(para.IsOptional == true && para.DefaultValue != null)
			{
				res = res + "=" + para.DefaultValue.ToString();
			}

			return res;
		}
		
		/// <summary>
		/// Fills elem with "mi" children for the declaring type (dt) and the short name (n), the
		/// name and shortname attributes, modifier flags and a parameters child. Identifier and
		/// Name are virtual, so constructors get their #ctor forms here.
		/// </summary>
		internal virtual void  AppendMethodBaseInfo(XmlElement elem)
		{
			XmlDocument owner;
			owner = elem.OwnerDocument;
			XmlElement elemMi;
			elemMi = owner.CreateElement("mi");
			elemMi.InnerText =  DeclaringType;
			elemMi.SetAttribute("name", "dt");
			elem.AppendChild(elemMi);

			elemMi = owner.CreateElement("mi");
			elemMi.InnerText =  Name;
			elemMi.SetAttribute("name", "n");
			elem.AppendChild(elemMi);

			elem.SetAttribute("name", Identifier);
			elem.SetAttribute("shortname", Name);
			// jde o generickou metodu
			if(member.IsGenericMethod == true)
			{
				StringBuilder builder = new StringBuilder(); 
				Type[] types = member.GetGenericArguments();
				foreach(Type t in types)
				{
					Type[] constraints = t.GetGenericParameterConstraints();
					if(constraints.Length > 0)
					{
						// Only the first constraint of each type argument is recorded, for example
						// "T : System.IComparable". Unconstrained arguments are left out, so the
						// attribute can be an empty string.
						builder.Append(string.Concat(t.Name, " : ", t.GetGenericParameterConstraints()[0], ","));
					}
				}
				if(builder.Length > 0)
				{
					builder.Remove(builder.Length-1, 1);
				}
				elem.SetAttribute("genericTypes", builder.ToString());
			}

			if(member.IsAbstract == true)
			{ 
				elem.SetAttribute("abstract", "abstract");
			}

			if(member.IsFinal == true)
			{ 
				elem.SetAttribute("final", "final");
			}

			if(member.IsVirtual == true)
			{ 
				elem.SetAttribute("virtual", "virtual");
			}

			// Always appends a parameters element, even when it is empty.
			elem.AppendChild(XmlParameters(owner));
		}

		private XmlElement XmlParameters(XmlDocument doc)
		{
			ParameterInfo[] parameters = member.GetParameters();
			XmlElement elemPara = doc.CreateElement("parameters");
			if(parameters.Length > 0)
			{
				for(int i = 0; i < parameters.Length; i++)
				{
					elemPara.AppendChild(XmlParameter(doc, parameters[i]));
				}
			}
			return elemPara;
		}

		/// <summary>
		/// Creates xml-element for parameter info.
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="para"></param>
		/// <returns></returns>
		private XmlElement XmlParameter(XmlDocument doc, ParameterInfo para)
		{
			string modifier = string.Empty;
			bool isParams = false, isOptional = false;
			string defaultValue = string.Empty;


			if(para.ParameterType.IsByRef)
			{
				modifier = para.IsOut == true ? "out" : "ref";
			}

			if(para.GetCustomAttributes(typeof(ParamArrayAttribute), false).Length > 0)
			{
				isParams = true;
			}

			// An optional parameter whose default is null is not marked optional here.
			if(para.IsOptional == true && para.DefaultValue != null)
			{
				isOptional = true;
				defaultValue = para.DefaultValue.ToString();
			}

            XmlElement xml;
			xml = doc.CreateElement("parameter");
			xml.SetAttribute("name", para.Name);
			// osetreni pro genericke typy
			if(para.ParameterType.FullName != null)
			{
			    xml.SetAttribute("type", para.ParameterType.FullName);
			}
			else // jde o genericky misto plneho jmena je dany nejakym pismenem, proto je tedy nutne jmeno 
			     // genericke tridy ziskat odlisnym zpusobem
			{
				// For types without a FullName, the type name is built from the namespace, the
				// underlying type's name and this method's generic suffix. That suffix is null,
				// and so adds nothing, for non-generic methods.
				xml.SetAttribute("type", para.ParameterType.Namespace + "." + para.ParameterType.UnderlyingSystemType.Name + genericString); 
			}

			if(modifier != string.Empty) 
			{ 
				xml.SetAttribute("modifier", modifier); 
			}

			if(isParams == true) 
			{ 
				xml.SetAttribute("params", "params"); 
			}

			if(isOptional == true) 
			{ 
				xml.SetAttribute("optional", "optional"); 
				xml.SetAttribute("defaultValue", defaultValue); 
			}




			return xml;
		}


		protected string Parameters
		{
			get
			{
				// Appends a terminating semicolon, so a method with no parameters yields "();" and
				// one taking an int yields "(System.Int32);".
				if(parameters == null) return "();";
				return parameters + ";";
			}
		}

		/// <summary>
		/// Property which represents unique identifier of the method.
		/// </summary>
		/// <example>MMDoc.Gui.Helpers.Path.ToAbsolutePath(global::System.String,global::System.String)</example>
		internal virtual string Identifier
		{
			// Generic methods also get "``" plus the arity, for example
			// "Ns.Type.Foo``1(System.Collections.Generic.List{``0})". Parameterless methods get no
			// brackets, because parameters is null.
			get { 
				if(member.IsGenericMethod == false)
					return member.DeclaringType + "." + member.Name + parameters; 
				else
					return member.DeclaringType + "." + member.Name + "``" + member.GetGenericArguments().Length + parameters;
			}
		}

		internal virtual string Name
		{
			get 
			{
				if(member.IsGenericMethod == false)
					return member.Name; 
				else
					return member.Name + genericString;
			}
		}

		protected string DeclaringType
		{
			get
			{
				return member.DeclaringType.FullName;
			}
		}
	}
}
