using System;
using System.Xml;
using System.Collections;

namespace Jaldefen.Fennonia.MMDocCore
{
	/// <summary>
	/// Summary for reading, transforming and excluding sections from xml comments.
	/// </summary>
	public class XmlComments
	{
		#region ATTIBUTES

		/// <summary>
		/// Methods comments section
		/// </summary>
		protected Hashtable methods = new Hashtable();

		/// <summary>
		/// Properties comments section
		/// </summary>
		protected Hashtable properties = new Hashtable();

		/// <summary>
		/// Fields comments section
		/// </summary>
		protected Hashtable fields = new Hashtable();

		/// <summary>
		/// Events comments section
		/// </summary>
		protected Hashtable events = new Hashtable();
		
		#endregion

		#region METHODS
		
		#region CONTRUCTORS

		public XmlComments(Type type, XmlDocument sourceDoc, XmlDocument targetDoc)
		{
			this.ReadComments(type, sourceDoc, targetDoc);
		}

		#endregion

		/// <summary>
		/// Reads comments section of each type - methods etc. and store that info to Hashtable collection.
		/// </summary>
		/// <remarks>
		/// Xml documentation comments contains sections for each type so for corect reading parent node has to be estimated 
		/// and final section - hashtable has to be found.
		/// </remarks>
		/// <param name="type">Type of entry</param>
		/// <param name="sourceDoc">source comments</param>
		/// <param name="chiefdoc">target comments</param>
		protected void ReadComments(Type type, XmlDocument sourceDoc, XmlDocument chiefdoc)
		{	
			
			// The source must be an XML documentation file whose root holds a members element.
			XmlNode node = sourceDoc.DocumentElement.SelectSingleNode("members");
			XmlElement elEntry;
			string name;
			// These are the documentation ID prefixes for properties, methods, fields and events.
			// Constructors (#ctor) are M: entries and land in methods, while T: entries are not
			// collected.
			string propertyIdentifier = "P:" + type.FullName;
			string methodIdentifier = "M:" + type.FullName;
			string fieldIdentifier = "F:" + type.FullName;
			string eventIdentifier = "E:" + type.FullName;

			foreach (XmlNode n in node.ChildNodes)
			{
				// Skips whitespace, comment and other non-element children.
				if(n is XmlElement)
				{
					elEntry = (XmlElement)n;
					name = elEntry.GetAttribute("name");
					if(name.StartsWith(methodIdentifier) == true)
					{
						// The entry is imported so it belongs to the target document and can be
						// appended there, leaving the source untouched. Hashtable.Add throws
						// ArgumentException if the same name occurs twice.
						this.methods.Add(name, (XmlElement)chiefdoc.ImportNode(elEntry, true));
					}
					else if(name.StartsWith(propertyIdentifier) == true)
					{
						this.properties.Add(name, (XmlElement)chiefdoc.ImportNode(elEntry, true));
					}
					else if(name.StartsWith(fieldIdentifier) == true)
					{
						this.fields.Add(name, (XmlElement)chiefdoc.ImportNode(elEntry, true));
					}
					else if(name.StartsWith(eventIdentifier) == true)
					{
						this.events.Add(name, (XmlElement)chiefdoc.ImportNode(elEntry, true));
					}
				} // if elEntry
			}// for		

		}
		#endregion

		#region PROPERTIES

		public Hashtable Methods
		{
			get
			{
				return this.methods;
			}
		}

		public Hashtable Properties
		{
			get
			{
				return this.properties;
			}
		}

		public Hashtable Fields
		{
			get
			{
				return this.fields;
			}
		}

		public Hashtable Events
		{
			get
			{
				return this.events;
			}
		}
		#endregion
	}
}
