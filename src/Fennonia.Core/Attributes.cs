using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Describes a module: its author, what it does, its category and icon.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
	public class ModuleInfoAttribute : Attribute
	{
		/// <summary>Resource name of the icon of modules that name none.</summary>
		private const string DefaultIconName = "Jaldefen.Fennonia.Core.fennonia_module.ico";

		private string author = "";
		private string desc = "";
		private string category = "";
		private string iconName;

		public ModuleInfoAttribute()
		{
		}

		/// <summary>
		/// The author and description are passed positionally. Category and IconName are set as
		/// named arguments.
		/// </summary>
		public ModuleInfoAttribute(string author, string description)
		{
			this.author = author;
			desc = description;
		}

		/// <summary>The author.</summary>
		public string Name
		{
			get { return author; }
			set { author = value; }
		}

		/// <summary>What the module does.</summary>
		public string Desc
		{
			get { return desc; }
			set { desc = value; }
		}

		/// <summary>The group the module is listed in.</summary>
		public string Category
		{
			get { return category; }
			set { category = value; }
		}

		/// <summary>Name of the icon resource, relative to the module's namespace.</summary>
		public string IconName
		{
			get { return iconName; }
			set { iconName = value; }
		}

		private static ModuleInfoAttribute Of(Type type)
		{
			// This returns null when the type has no ModuleInfo, and every getter below falls back
			// on that.
			return (ModuleInfoAttribute)GetCustomAttribute(type, typeof(ModuleInfoAttribute));
		}

		public static string GetDescription(Type type)
		{
			ModuleInfoAttribute info = Of(type);
			return info == null ? string.Empty : info.Desc;
		}

		public static string GetAuthor(Type type)
		{
			ModuleInfoAttribute info = Of(type);
			return info == null ? string.Empty : info.Name;
		}

		/// <summary>The version of the library the module is in.</summary>
		public static string GetDate(Type type)
		{
			return type.Assembly.GetName().Version.ToString();
		}

		/// <summary>The category of the module, "General" when none is given.</summary>
		public static string GetModuleType(Type type)
		{
			ModuleInfoAttribute info = Of(type);
			// A missing attribute and an empty Category both map to "General".
			return info == null || info.Category == "" ? "General" : info.Category;
		}

		/// <summary>The icon's name, or <see cref="DefaultIconName"/> for a module without one.</summary>
		public static string GetIconName(Type type)
		{
			ModuleInfoAttribute info = Of(type);
			return info == null || string.IsNullOrEmpty(info.IconName) ? DefaultIconName : info.IconName;
		}

		/// <summary>The module's icon, from the resources of its library.</summary>
		public static Icon GetIcon(Type type)
		{
			string iconName = GetIconName(type);
			// The default icon is loaded from the core library. Any other icon is loaded from the
			// module's library under its namespace, so in namespace Examples an IconName of
			// "edge.ico" is looked up as "Examples.edge.ico".
			Stream stream = iconName == DefaultIconName
				? typeof(ModuleInfoAttribute).Assembly.GetManifestResourceStream(DefaultIconName)
				: type.Assembly.GetManifestResourceStream(type.Namespace + "." + iconName);
			// A named icon that is missing from the resources falls back to the default one.
			if (stream == null)
				stream = typeof(ModuleInfoAttribute).Assembly.GetManifestResourceStream(DefaultIconName);
			return new Icon(stream);
		}
	}

	/// <summary>
	/// Describes one port of a module.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class PortInfoAttribute : Attribute
	{
		private string name;
		private string description;

		public PortInfoAttribute(string portName, string description)
		{
			name = portName;
			this.description = description;
		}

		public string Name
		{
			get { return name; }
		}

		public string Description
		{
			get { return description; }
		}

		/// <summary>Sets the description when the second argument names the port's type.</summary>
		public string Info
		{
			get { return description; }
			set { description = value; }
		}

		public static PortInfoAttribute[] GetPorts(Type type)
		{
			// This gives an empty array when the type declares no ports.
			return (PortInfoAttribute[])GetCustomAttributes(type, typeof(PortInfoAttribute));
		}

		/// <summary>The description of the named port, or null.</summary>
		public static string GetDescriptionByName(Type moduleType, string portName)
		{
			// Several PortInfo attributes may carry the same name, and the first match wins.
			foreach (PortInfoAttribute port in GetPorts(moduleType))
				if (port.Name == portName)
					return port.Description;
			return null;
		}
	}

	/// <summary>
	/// Describes a data type that travels on ports.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false)]
	public class DataObjectAttribute : Attribute
	{
		private string description;

		public DataObjectAttribute(string description)
		{
			this.description = description;
		}

		public string Description
		{
			get { return description; }
		}

		public static string GetDescription(Type type)
		{
			DataObjectAttribute info = (DataObjectAttribute)GetCustomAttribute(type, typeof(DataObjectAttribute));
			return info == null ? string.Empty : info.Description;
		}
	}
}
