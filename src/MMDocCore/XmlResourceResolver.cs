using System;
using System.Xml;
using System.IO;
using System.Reflection;

namespace Jaldefen.Fennonia.MMDocCore
{
	///<summary>
	/// Class resolves xslt external resources embedded in GUI assembly.
	///</summary>
	///<remarks>
	/// Class provides resolving only external resources prefixed by res.
	///</remarks>
	///<example>
	/// XmlResourceResolver resolver = new XmlResourceResolver();
	/// settings.XmlResolver = resolver;
	///</example>
	public class XmlResourceResolver : XmlUrlResolver
	{
		#region ATTRIBUTES

		/// <summary>
		/// Place where resources for xslt are situated.
		/// </summary>
		private string resourceNamespace;

		#endregion

		#region METHODS

		#region CONSTRUCTORS

		public XmlResourceResolver(string resourceNamespace)
		{
			this.resourceNamespace = resourceNamespace;
		}

		#endregion

        /// <summary>
        /// Override method resolves only external resources in embeded resources.
        /// </summary>
        /// <remarks>Inherited from base class and overrides GetEntity method</remarks>
        /// <param name="absoluteUri"></param>
        /// <param name="role"></param>
        /// <param name="ofObjectToReturn"></param>
        /// <returns></returns>
		public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
		{
			Stream input;
			switch(absoluteUri.Scheme.ToLower())
			{
				// Resources come from the assembly that holds this class; "res:style.xsl" with
				// namespace "A.B" looks up "A.B.style.xsl".
				case "res": input = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNamespace+"."+absoluteUri.AbsolutePath); break;
				// Other schemes go to XmlUrlResolver, asking for a Stream.
				default: input = (Stream)base.GetEntity(absoluteUri, role, Type.GetType("System.IO.Stream")); break;
			}

			// Callers asking for an XmlReader get the stream wrapped in one; all others get the
			// stream itself.
			if(ofObjectToReturn == typeof(XmlReader))
				return new XmlTextReader(input);
			
			return input;
		}

		/// <summary>
		/// Override method and provides resolving external URIs.
		/// </summary>
		/// <remarks>Inherited from base class and override ResolveUri method</remarks>
		/// <param name="baseUri"></param>
		/// <param name="relativeUri"></param>
		/// <returns></returns>
		public override Uri ResolveUri(Uri baseUri, string relativeUri)
		{
			// "res:" URIs are returned as they are so they are not combined with baseUri; this
			// prefix check is case-sensitive, while GetEntity lowercases the scheme.
			if(relativeUri.StartsWith("res:"))
				return new Uri(relativeUri);
			
			return base.ResolveUri(baseUri, relativeUri);
		}

		#endregion
	}
}
