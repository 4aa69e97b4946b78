/*
 * A pipeline module that publishes a single Material through its "outMaterial" output port. Each
 * property setter edits that material and raises dataChanged. Execute passes false as SetOutput's
 * last argument when data has changed since the previous Execute, and true otherwise, then clears
 * the flag. WriteConfig and ReadConfig store the six properties under a "Properties" element, with
 * each color written as four space-separated invariant-culture numbers. DeepCopy gives the copy
 * its own Material.
 */
using System.Xml;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Core;
using System.ComponentModel;
using System.Globalization;
using System.Diagnostics;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	[PortInfo("outMaterial", "Generated Material.")]
	[ModuleInfo("Pat Sample", "Source of Material. Material can be applied on scene object.",IconName = "MaterialSource.ico")]
	public class MaterialSource : Module
	{
		/// <summary>
		/// Created once in the constructor; the same object is handed to SetOutput on every
		/// Execute.
		/// </summary>
		Material material;

		[
		Category("Material color"),
		Description("Ambient color.")
		]
		public ColorRGBA Ambient
		{
			get { return material.Ambient; }
			set { material.Ambient = value; dataChanged = true; }
		}

		[
		Category("Material color"),
		Description("Diffuse color.")
		]
		public ColorRGBA Diffuse
		{
			get { return material.Diffuse; }
			set { material.Diffuse = value; dataChanged = true; }
		}
		[
		Category("Material color"),
		Description("Emissive color.")
		]
		public ColorRGBA Emissive
		{
			get { return material.Emissive; }
			set { material.Emissive = value; dataChanged = true; }
		}
		[
		Category("Material color"),
		Description("Specular color.")
		]
		public ColorRGBA Specular
		{
			get { return material.Specular; }
			set { material.Specular = value; dataChanged = true; }
		}
		[
		DefaultValue(1f),
		Description("Value that specifies the sharpness of specular highlights.")		
		]
		public float SpecularSharpness
		{
			get { return material.SpecularSharpness; }
			set { material.SpecularSharpness = value; dataChanged = true; }
		}
		[
		DefaultValue(true),
		Description("Enable specular highlights.")
		]
		public bool SpecularEnable
		{
			get { return material.SpecularEnable; }
			set { material.SpecularEnable = value; dataChanged = true; }
		}
		/// <summary>
		/// Starts true, so the first Execute always goes down the changed branch.
		/// </summary>
		bool dataChanged = true;

		public MaterialSource()
		{
			// The port name must match the name used in Execute's SetOutput calls.
			this.AddOutPort("outMaterial",typeof(Material));
			material  = new Material();
		}

		public override void Execute()
		{
			// The flag is cleared only after publishing, so a setter call made between two Execute
			// runs is reported on the next run.
			if (dataChanged) { this.SetOutput("outMaterial", material, false); dataChanged = false; }
			else this.SetOutput("outMaterial", material, true);
		}

		/// <summary>
		/// Appends one "Properties" child to config. Each entry's "type" attribute holds the
		/// runtime type name, which ReadConfig ignores.
		/// </summary>
		public override void WriteConfig(XmlElement config)
		{
			//properties
			XmlElement properties = config.OwnerDocument.CreateElement("Properties");
			XmlElement ambient = config.OwnerDocument.CreateElement("Ambient");
			ambient.SetAttribute("type",material.Ambient.GetType().FullName);
			// Channels are written in red, green, blue, alpha order; for example, red 1, green
			// 0.5, blue 0 and alpha 1 give "1 0.5 0 1".
			ambient.InnerText = material.Ambient.Red.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + 
				material.Ambient.Green.ToString(CultureInfo.InvariantCulture.NumberFormat)+ " " + 
				material.Ambient.Blue.ToString(CultureInfo.InvariantCulture.NumberFormat)+ " " + 
				material.Ambient.Alpha.ToString(CultureInfo.InvariantCulture.NumberFormat);
			properties.AppendChild(ambient);

			XmlElement diffuse = config.OwnerDocument.CreateElement("Diffuse");
			diffuse.SetAttribute("type",material.Diffuse.GetType().FullName);
			diffuse.InnerText = material.Diffuse.Red.ToString(CultureInfo.InvariantCulture.NumberFormat) +" "+ 
				material.Diffuse.Green.ToString(CultureInfo.InvariantCulture.NumberFormat)+ " " +
				material.Diffuse.Blue.ToString(CultureInfo.InvariantCulture.NumberFormat)+ " " +
				material.Diffuse.Alpha.ToString(CultureInfo.InvariantCulture.NumberFormat);
			properties.AppendChild(diffuse);
			
			XmlElement emissive = config.OwnerDocument.CreateElement("Emissive");
			emissive.SetAttribute("type",material.Emissive.GetType().FullName);
			emissive.InnerText = material.Emissive.Red.ToString(CultureInfo.InvariantCulture.NumberFormat) +" "+ 
				material.Emissive.Green.ToString(CultureInfo.InvariantCulture.NumberFormat)+ " " +
				material.Emissive.Blue.ToString(CultureInfo.InvariantCulture.NumberFormat)+ " " +
				material.Emissive.Alpha.ToString(CultureInfo.InvariantCulture.NumberFormat);
			properties.AppendChild(emissive);

			XmlElement specular = config.OwnerDocument.CreateElement("Specular");
			specular.SetAttribute("type",material.Specular.GetType().FullName);
			specular.InnerText = material.Specular.Red.ToString(CultureInfo.InvariantCulture.NumberFormat) +" "+ 
				material.Specular.Green.ToString(CultureInfo.InvariantCulture.NumberFormat)+ " " +
				material.Specular.Blue.ToString(CultureInfo.InvariantCulture.NumberFormat)+ " " + 
				material.Specular.Alpha.ToString(CultureInfo.InvariantCulture.NumberFormat);
			properties.AppendChild(specular);
			
			XmlElement specularSharpness = config.OwnerDocument.CreateElement("SpecularSharpness");
			specularSharpness.SetAttribute("type",material.SpecularSharpness.GetType().FullName);
			specularSharpness.InnerText = material.SpecularSharpness.ToString(CultureInfo.InvariantCulture.NumberFormat);
			properties.AppendChild(specularSharpness);

			XmlElement specularOn = config.OwnerDocument.CreateElement("SpecularEnable");
			specularOn.SetAttribute("type",material.SpecularEnable.GetType().FullName);
			// Boolean formatting ignores the provider and writes "True" or "False".
			specularOn.InnerText = material.SpecularEnable.ToString(CultureInfo.InvariantCulture.NumberFormat);
			properties.AppendChild(specularOn);

			config.AppendChild(properties);
		}

		/// <summary>
		/// The foreach casts each child node to XmlElement, so every child of config, and of
		/// Properties, must be an element. Properties missing from the XML keep their current
		/// values.
		/// </summary>
		public override void ReadConfig(XmlElement config)
		{
			foreach (XmlElement i in config.ChildNodes)
			{
				//Properties
				if (i.Name == "Properties")
				{
					foreach (XmlElement j in i.ChildNodes)
					{
						switch (j.Name)
						{
							case "Ambient":
								material.Ambient = FromString.GetColorRGBA(j.InnerText);
								break;
							case "Diffuse":
								material.Diffuse = FromString.GetColorRGBA(j.InnerText);
								break;
							case "Emissive":
								material.Emissive = FromString.GetColorRGBA(j.InnerText);
								break;
							case "Specular":
								material.Specular = FromString.GetColorRGBA(j.InnerText);
								break;
							case "SpecularSharpness":
								material.SpecularSharpness = FromString.GetFloat(j.InnerText,1);
								break;
							case "SpecularEnable":
								material.SpecularEnable = FromString.GetBool(j.InnerText,true);
								break;
							// Unknown names are logged to the debug output and skipped, not
							// treated as errors.
							default:
								System.Diagnostics.Debug.WriteLine("Unreaded value:"+j.Name +" - "+ j.InnerText);
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces whatever base.DeepCopy left in the material field with Material.DeepCopy's
		/// result, so later edits to the copy's properties go to a separate Material.
		/// </summary>
		public override Module DeepCopy()
		{
			MaterialSource newModule = (MaterialSource)base.DeepCopy();
			newModule.material = (Material)this.material.DeepCopy() ;
			return newModule;
		}
	}
}
