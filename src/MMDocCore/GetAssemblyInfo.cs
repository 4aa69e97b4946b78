using System;
using System.Reflection;
using System.Drawing;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MMDocCore
{
	/// <summary> Information class about assembly in external dlls described by attributes. </summary>
	public class GetAssemblyInfo
	{
		/// <summary> Default icon name. </summary>
		public const string DEFAULT_ICONNAME = "Jaldefen.Fennonia.MMDocCore.MMDoc.ico";

		private static object [] GetInfo(string assembly, Type type)
		{
			try 
			{ 
				Assembly ass = Assembly.LoadFrom(assembly);
				return ass.GetCustomAttributes(type, false);
			} 
			catch(Exception) 
			{
				throw new FennoniaException(typeof(GetAssemblyInfo), "Cannot read attributes from file "+assembly);
			} 
		}

		/// <summary> Get company name. </summary>
		/// <param name="assembly"> Path to assembly. </param>
		/// <returns> Assembly's company name. </returns>
		public static string GetCompany(string assembly)
		{
			object [] att = GetInfo(assembly, typeof(AssemblyCompanyAttribute));
			if(att.Length>0) { return ((AssemblyCompanyAttribute)att[0]).Company; }			
			else {return "";}
		} // GetConpany

		/// <summary> Get description. </summary>
		/// <param name="assembly"> Path to assembly. </param>
		/// <returns> Assembly's description. </returns>
		public static string GetDescription(string assembly)
		{
			object [] att = GetInfo(assembly, typeof(AssemblyDescriptionAttribute));
			if(att.Length>0){ return ((AssemblyDescriptionAttribute)att[0]).Description; }			
			else {return "";}
		} // GetDescription

		/// <summary> Get copyright. </summary>
		/// <param name="assembly"> Path to assembly. </param>
		/// <returns> Assembly's copyright. </returns>
		public static string GetCopyright(string assembly)
		{		
			object [] att = GetInfo(assembly, typeof(AssemblyCopyrightAttribute));
			if(att.Length>0) 
			{ 
				return ((AssemblyCopyrightAttribute)att[0]).Copyright; 
			}			
			else 
			{
				return "";
			}
		} // GetCopyright

		/// <summary> Get title. </summary>
		/// <param name="assembly"> Path to assembly. </param>
		/// <returns> Assembly's title. </returns>
		public static string GetTitle(string assembly)
		{
			object [] att = GetInfo(assembly, typeof(AssemblyTitleAttribute));
			if(att.Length>0) 
			{ 
				return ((AssemblyTitleAttribute)att[0]).Title; 
			}			
			else 
			{
				return "";
			}
		} // GetTitle	

		/// <summary> Get version. </summary>
		/// <param name="assembly"> Path to assembly. </param>
		/// <returns> Assembly's version. </returns>
		public static string GetVersion(string assembly)
		{
			Assembly ass;
			string version;
			try
			{
				ass = Assembly.LoadFrom(assembly);
				version = ass.FullName.Split(',')[1].Split('=')[1].Trim();
			}
			catch(System.IO.IOException)
			{
				throw new FennoniaException(typeof(GetAssemblyInfo), "Cannot read attributes from file "+assembly);
			}
			catch(Exception)
			{
				version = string.Empty;
			}
			return version;
		} // GetVersion	

		/// <summary> Get .net version. </summary>
		/// <param name="assembly"> Path to assebly. </param>
		/// <returns> .Net version of the assembly, or exception if the assembly is not found. </returns>
		public static string GetRuntimeVersion(string assembly)
		{
			try
			{
				Assembly ass = Assembly.LoadFrom(assembly);
				return ass.ImageRuntimeVersion.Substring(1);
			}
			catch(Exception)
			{
				throw new FennoniaException(typeof(GetAssemblyInfo), "Cannot read attributes from file "+assembly);
			}
		} // GetRuntimeVersion	

		/// <summary> Get icon from assembly. </summary>
		/// <param name="assembly"> Name of file with icon. </param>
		/// <returns> Icon. </returns>
		public static Icon GetIcon(string assembly)
		{
			try
			{
				Assembly ass = Assembly.LoadFrom(assembly);
				Type [] types = ass.GetTypes();
				Icon ic = ass.GetManifestResourceStream(types[0], "App.ico") != null ? new Icon(types[0],"App.ico") : null;
				if(ic!=null) 
					return ic;
				else
				{ // get default icon
					System.IO.Stream icon= Assembly.GetExecutingAssembly().GetManifestResourceStream(DEFAULT_ICONNAME);
					return new Icon(icon);
				}
			}
			catch(Exception)
			{
				throw new FennoniaException(typeof(GetAssemblyInfo), "Can't get assembly icon from "+assembly);
			}
		}
	} // GetAssemblyInfo 

}
