using System;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Collections;
using System.ComponentModel;

using Jaldefen.Fennonia.Core;
using Module = Jaldefen.Fennonia.Core.Module;

namespace Jaldefen.Fennonia.MMDocCore
{
	/// <summary>
	/// Summary of XmlBlock.
	/// </summary>
	public class XmlModule : XmlBaseEntity
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="type"></param>
		public XmlModule(Type type, Options options) : base(type, options)
		{
			XmlDataDocument doc = new XmlDataDocument();

			chief = doc.CreateElement("module");
			chief.SetAttribute("name", type.FullName);
			chief.SetAttribute("namespace", type.Namespace);
			chief.SetAttribute("shortname", type.Name);
			AppendAttributes();
		}

		public void SaveModuleIcon(string savedir)
		{
			try
			{
				string iconName = ModuleInfoAttribute.GetIconName(type);

				// if module has no icon set module sets default icon in its init-function e.g DefaultLoad
				// AssemblyDesc => Jaldefen.Fennonia.Modules.DefaultLoad
				if (iconName.Equals("Jaldefen.Fennonia.Core.fennonia_module.ico"))
					return;

                // create iconname in namespace
				string iconFile =  type.Namespace + "." + iconName;
                // get the correct size for the icon
                Icon icon = ModuleInfoAttribute.GetIcon(type);
                // The icon is resized to 32x32 before it is saved.
                icon = new Icon(icon, new Size(32, 32));
                // get stream and save Icon-file
				Stream stream = File.Create(Path.Combine(savedir, iconFile)); 
				icon.Save(stream);
				stream.Close();
                // get the relative path for the icon
				chief.SetAttribute("icon", iconFile);
			}
			catch (Exception)
			{
                // if there are problems e.g. when saving build in a web service, such exceptions are silent
				new FennoniaException(this, "Icon of module " + type.FullName + " cannot be saved.");
				// Any failure ends with only a warning, and the icon attribute stays unset.
				Report.AddIf(options.ShowWarnings, "WARNING: Icon of module " + type.FullName + " cannot be saved.", Report.INDENT);
			}
		}

		private Hashtable Attributes2Hashtable()
		{
			Hashtable ht = new Hashtable(4);

			string description = ModuleInfoAttribute.GetDescription(type);
			if(description == string.Empty)
			{
				Report.AddIf(options.ShowWarnings, "WARNING: Module " + type.FullName + " has no description. ModuleInfo attribute missing or description is empty string.", Report.INDENT);
			}
			ht.Add("Description", description);

			string author = ModuleInfoAttribute.GetAuthor(type);
			if(author == string.Empty)
			{
				Report.AddIf(options.ShowWarnings, "WARNING: Module " + type.FullName + " has no author. ModuleInfoattribute missing or author is empty string.", Report.INDENT);
			}
			ht.Add("Author", ModuleInfoAttribute.GetAuthor(type));
			ht.Add("Version", ModuleInfoAttribute.GetDate(type));
			ht.Add("Type of module", ModuleInfoAttribute.GetModuleType(type));

			return ht;

		}

		protected override void AppendAttributes() 
		{ 
			XmlDocument xmlDoc = chief.OwnerDocument;
			XmlElement elemMod;
			XmlElement elemPorts;

			// Add Module-Attribute-Infos
			Hashtable attributes = Attributes2Hashtable();
			// Hashtable enumeration does not follow insertion order, so the order of the modatt
			// elements is not fixed.
			foreach(DictionaryEntry entry in attributes)
			{
				elemMod = xmlDoc.CreateElement("modatt");
				elemMod.SetAttribute("name", entry.Key.ToString());
				elemMod.InnerText = entry.Value.ToString();
				chief.AppendChild(elemMod);
			}

			// Add information about block's ports.
			if(type.IsAbstract == false) // if a module is abstract class it cannot be instance and so Port classes does not contain item !
			{
				elemPorts = xmlDoc.CreateElement("ports");
				PortInfoAttribute[] portsAtt = PortInfoAttribute.GetPorts(type);
				// The type must have a public parameterless constructor, or this throws out of the
				// XmlModule constructor, because AppendAttributes runs there.
				Module block = (Module)Activator.CreateInstance(type);
				PortInfoAttribute foundAtt;
				foreach (Port p in block.InPorts)
				{
					elemMod = xmlDoc.CreateElement("port");
					elemMod.SetAttribute("name", p.Name);
					elemMod.SetAttribute("type", "in");

					// A port without a matching PortInfo is still listed, with empty text.
					if((foundAtt = IsPortContainedInAttributes(p, portsAtt)) != null)
					{
						elemMod.InnerText = foundAtt.Description;
					}
					else
					{
						Report.AddIf(options.ShowWarnings, "WARNING: Module " + type.FullName + " has no PortInfo attribute for port named " + p.Name + ".", Report.INDENT);
					}
					elemPorts.AppendChild(elemMod);
				}

				foreach (Port p in block.OutPorts)
				{
					elemMod = xmlDoc.CreateElement("port");
					elemMod.SetAttribute("name", p.Name);
					elemMod.SetAttribute("type", "out");

					if((foundAtt = IsPortContainedInAttributes(p, portsAtt)) != null) 
					{
						elemMod.InnerText = foundAtt.Description;
					}
					else
					{
						Report.AddIf(options.ShowWarnings, "WARNING: Module " + type.FullName + " has no PortInfo attribute for port named " + p.Name + ".", Report.INDENT);
					}
					elemPorts.AppendChild(elemMod);
				} // for

				chief.AppendChild(elemPorts);
			} // if module is not abstract class
		}

		/// <summary>
		/// Returns the first attribute whose Name equals the port name exactly, or null if none
		/// matches.
		/// </summary>
		private static PortInfoAttribute IsPortContainedInAttributes(Port port, PortInfoAttribute[] attPorts)
		{
			foreach(PortInfoAttribute attPort in attPorts)
			{
				if(port.Name.Equals(attPort.Name))
					return attPort;
			}
			return null;
		}

		public override void AppendComments(XmlDocument xml)
		{
			base.AppendComments(xml);
			XmlNode node = ModuleMethodsComment(xml);
			if (node != null)
			{
				chief.AppendChild(node);
			}

			node = GuiPropertiesToXml();
			if (node != null)
			{
				chief.AppendChild(node);
			}

			// classes' comments
			XmlComments comments = new XmlComments(type, xml, chief.OwnerDocument);
			AppendEvents(comments.Events);
		}

		private XmlNode ModuleMethodsComment(XmlDocument doc)
		{
			// Method member ids in the comments file look like
			// "M:Ns.Mod.InvokeSetup(System.Int32)"; only names starting with the prefix plus
			// "InvokeSetup" are kept, and they are cut to "InvokeSetup(System.Int32)".
			string startName = "M:" + type.FullName + "."; // v comments.xml "M:System.Boolean"

			string identifier;
			XmlDocument chiefDoc = chief.OwnerDocument;
			XmlElement elemMet = chiefDoc.CreateElement("methods");
			XmlElement elem;
			XmlNode members;
			try
			{
				// vytvoreni stromove struktury pro vsechny uzly 'member' dokumentu doc
				members = doc.DocumentElement.SelectSingleNode("members");
				int count = 0;
				foreach (XmlElement node in members.SelectNodes("member"))
				{	
					identifier = node.GetAttribute("name");
					if(identifier.StartsWith(startName + "InvokeSetup"))
					{
						identifier = identifier.Substring(startName.Length);
						// A deep import is needed because a node from another document cannot be
						// appended here; the original attributes are dropped before the short name
						// is set.
						elem = (XmlElement)chiefDoc.ImportNode(node, true);
						elem.RemoveAllAttributes();
						elem.SetAttribute("name",identifier);
						elemMet.AppendChild(elem);
						count++;
					}
				}

				// Null tells the caller to append nothing when no matching method exists.
				if(count > 0)
				{
					return elemMet;
				}	

				return null; // nejsou nalezeny zadne metody v pozadovanem jmennem prostoru
			}
			catch (IOException e)
			{
				throw new FennoniaException(this, e.Message);
			}
		}

		/// <summary>
		/// Gets all module instance's public properties.
		/// </summary>
		/// <returns>Hashtabel of PropertyInfo items.</returns>
		protected Hashtable GetGuiPublicProperties()
		{
			Hashtable guiProperties = new Hashtable();
			// get all class' properties
			PropertyInfo[] infos  = type.GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public);
			DescriptionAttribute[] descriptions;
			BrowsableAttribute[] browsables;

			foreach(PropertyInfo pinfo in infos) // for each property
			{
				descriptions = (DescriptionAttribute[])pinfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
				browsables = (BrowsableAttribute[])pinfo.GetCustomAttributes(typeof(BrowsableAttribute), false);
				//if description attribute is set
				if(descriptions.Length > 0)
				{
					// if browsable is not set in atribute or browsable is set to true
					if(browsables.Length > 0 && browsables[0].Browsable == true || browsables.Length < 1)
					{
						guiProperties.Add(pinfo.ToString(), pinfo);
					}
				}
			}

			return guiProperties;
		}

		/// <summary>
		/// Transform Hashtable of PropertyInfo to (stripped) XmlDocument.
		/// </summary>
		/// <returns>(stripped) XmlDocument</returns>
		protected XmlElement GuiPropertiesToXml()
		{
			XmlElement member, members;
			Hashtable guiProperties = GetGuiPublicProperties();

			if(guiProperties.Count < 1)
				return null;

			members = chief.OwnerDocument.CreateElement("guiproperties");
			foreach(PropertyInfo pinfo in guiProperties.Values)
			{
				member = chief.OwnerDocument.CreateElement("property");
				member.SetAttribute("name", pinfo.Name); 
				// Index 0 exists because only properties with at least one DescriptionAttribute
				// were collected.
				member.InnerText = ((DescriptionAttribute[])pinfo.GetCustomAttributes(typeof(DescriptionAttribute), false))[0].Description;
				members.AppendChild(member);
			}

			return members;
		}
	}
}
