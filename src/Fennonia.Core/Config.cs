using System;
using System.IO;
using System.Xml;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Settings of a program, kept in its application configuration file beside it
	/// (<c>&lt;configuration&gt;&lt;appSettings&gt;&lt;add key="..." value="..."/&gt;</c>).
	/// </summary>
	public abstract class AbstractConfig
	{
		/// <summary>Guards the file against the threads of the program.</summary>
		private static readonly object fileLock = new object();
		/// <summary>
		/// This is the application configuration file of the running program.
		/// </summary>
		private string file;
		/// <summary>
		/// The document is kept in memory. SetKeyValueLocked reloads it from disk before every
		/// change.
		/// </summary>
		private XmlDocument doc = new XmlDocument();

		protected AbstractConfig()
		{
			file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
			bool exists;
			// Only reading the file is locked. Load runs afterwards on the in-memory document.
			lock (fileLock)
			{
				exists = File.Exists(file);
				if (exists)
					doc.Load(file);
			}
			if (exists)
				Load();
			else
			{
				// A new file gets a configuration root, any sections from MakeXmlSchema, then
				// appSettings. Init fills in the defaults and Save writes them out.
				XmlElement root = doc.CreateElement("configuration");
				doc.AppendChild(root);
				XmlNode schema = MakeXmlSchema();
				if (schema != null)
					root.AppendChild(doc.ImportNode(schema, true));
				root.AppendChild(doc.CreateElement("appSettings"));
				Init();
				Save();
			}
		}

		/// <summary>Sets the defaults; called when the file is missing.</summary>
		protected virtual void Init()
		{
		}

		/// <summary>Reads the settings; called after the file is loaded.</summary>
		protected virtual void Load()
		{
		}

		/// <summary>The sections that a new file starts with.</summary>
		protected virtual XmlNode MakeXmlSchema()
		{
			return null;
		}

		/// <summary>Writes the settings into the file.</summary>
		public virtual void Save()
		{
			lock (fileLock)
				Write();
		}

		/// <summary>Writes the document through a new file, so that other programs never read half of it.</summary>
		private void Write()
		{
			// The process id in the temporary name keeps two processes from writing the same
			// temporary file.
			string temp = file + "." + System.Diagnostics.Process.GetCurrentProcess().Id + ".tmp";
			doc.Save(temp);
			// File.Replace needs an existing target, so the first write moves the file into place
			// instead.
			if (File.Exists(file))
				File.Replace(temp, file, null);
			else
				File.Move(temp, file);
		}

		/// <summary>The value of the appSettings key, or null.</summary>
		public string GetAppSettingsEntry(string key)
		{
			lock (fileLock)
			{
				// This returns the first matching add element, or null when there is none.
				XmlElement add = (XmlElement)doc.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']");
				return add == null ? null : add.GetAttribute("value");
			}
		}

		public bool GetAppSettingsBoolValue(string key, bool defaultValue)
		{
			string value = GetAppSettingsEntry(key);
			// bool.Parse accepts only "true" or "false", in any case, and throws on anything else.
			return value == null ? defaultValue : bool.Parse(value);
		}

		/// <summary>Sets an appSettings key and saves the file.</summary>
		public void SetAppSettingsEntry(string key, object value)
		{
			// The invariant format makes numbers read back the same under any culture.
			SetKeyValue("appSettings", key, Convert.ToString(value, Globals.nfi));
		}

		/// <summary>Sets a key of a section and saves the file.</summary>
		public void SetKeyValue(string section, string key, string value)
		{
			lock (fileLock)
				SetKeyValueLocked(section, key, value);
		}

		private void SetKeyValueLocked(string section, string key, string value)
		{
			// Reloading first keeps changes written to the file since it was loaded, rather than
			// overwriting them with the old document.
			if (File.Exists(file))
				doc.Load(file);
			XmlElement sectionElement = (XmlElement)doc.DocumentElement.SelectSingleNode(section);
			if (sectionElement == null)
				sectionElement = (XmlElement)doc.DocumentElement.AppendChild(doc.CreateElement(section));
			XmlElement add = (XmlElement)sectionElement.SelectSingleNode("add[@key='" + key + "']");
			if (add == null)
			{
				add = doc.CreateElement("add");
				add.SetAttribute("key", key);
				sectionElement.AppendChild(add);
			}
			add.SetAttribute("value", value);
			Write();
		}
	}

	/// <summary>
	/// Settings of the core: the folders of module libraries ("lib-paths", separated by ';').
	/// </summary>
	public class CoreConfig : AbstractConfig
	{
		private const string XML_LIBPATHS = "lib-paths";

		public string[] LibPaths
		{
			get
			{
				string value = GetAppSettingsEntry(XML_LIBPATHS);
				// Empty entries are dropped, so "a;;b;" gives { "a", "b" }.
				return value == null ? new string[0] : value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			}
			set { SetKeyValue("appSettings", XML_LIBPATHS, string.Join(";", value)); }
		}
	}
}
