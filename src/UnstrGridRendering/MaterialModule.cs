/*
 * Exposes one Material's four colors, specular sharpness and specular toggle as editable
 * properties, and sends that Material on the outMaterial port each time Execute runs. Every
 * property setter writes straight into the material field and raises dataChanged. Execute reads
 * that flag to choose the last argument of SetOutput, then clears it. WriteConfig and ReadConfig
 * store and restore the same six values as child elements of a Properties element, and DeepCopy
 * gives the copied module the result of material.DeepCopy().
 */
using System.ComponentModel;
using System.Globalization;
using System.Xml;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Source of Material. 
	/// Generate material and set it on output port. 
	/// The material than can be attached to the Scene module
	/// </summary>
	
	[ModuleInfo("Pat Example", "Source of Material. Material can be applied on scene object.", IconName="MaterialModule.ico")]
	[PortInfo("outMaterial", "Generated Material.")]
	public class MaterialModule : Module
	{
		/// <summary>
		/// Created in the constructor and reassigned only on the copy inside DeepCopy, so every
		/// property reads and writes this one instance and Execute sends this same reference each
		/// time.
		/// </summary>
		private Material material;

		#region API

		/// <summary>
		/// Ambient color.
		/// </summary>
		[Category("Material color")]
		[Description("Ambient color.")]
		public ColorRGBA Ambient
		{
			get
			{
				return material.Ambient;
			}
			set
			{
				material.Ambient = value;
				// Each setter raises this flag, so the next Execute passes false to SetOutput once
				// and then clears it.
				dataChanged = true;
			}
		}

		/// <summary>
		/// Diffuse color.
		/// </summary>
		[Category("Material color")]
		[Description("Diffuse color.")]
		public ColorRGBA Diffuse
		{
			get
			{
				return material.Diffuse;
			}
			set
			{
				material.Diffuse = value;
				dataChanged = true;
			}
		}

		/// <summary>
		/// Emissive color.
		/// </summary>
		[Category("Material color")]
		[Description("Emissive color.")]
		public ColorRGBA Emissive
		{
			get
			{
				return material.Emissive;
			}
			set
			{
				material.Emissive = value;
				dataChanged = true;
			}
		}

		/// <summary>
		/// Specular color.
		/// </summary>
		[Category("Material color")]
		[Description("Specular color.")]
		public ColorRGBA Specular
		{
			get
			{
				return material.Specular;
			}
			set
			{
				material.Specular = value;
				dataChanged = true;
			}
		}

		/// <summary>
		/// Value that specifies the sharpness of specular highlights.
		/// </summary>
		[DefaultValue(1.0f)]
		[Description("Value that specifies the sharpness of specular highlights.")]
		public float SpecularSharpness
		{
			get
			{
				return material.SpecularSharpness;
			}
			set
			{
				material.SpecularSharpness = value;
				dataChanged = true;
			}
		}

		/// <summary>
		/// Enable specular highlights.
		/// </summary>
		[DefaultValue(true)]
		[Description("Enable specular highlights.")]
		public bool SpecularEnable
		{
			get
			{
				return material.SpecularEnable;
			}
			set
			{
				material.SpecularEnable = value;
				dataChanged = true;
			}
		}

		#endregion // API

		/// <summary>
		/// Starts true so the first Execute after construction passes false. ReadConfig writes into
		/// material directly and leaves this flag as it is.
		/// </summary>
		private bool dataChanged = true;


		public MaterialModule()
		{
			// SetOutput in Execute and the PortInfo attribute on the class use the same port name.
			AddOutPort("outMaterial", typeof(Material));

			material = new Material();
		}

		public override void Execute()
		{
			// Passes false only on the first call after construction or a property change, and
			// true on every later call until another setter runs; the same material reference goes
			// out either way.
			if (dataChanged == true)
			{
				SetOutput("outMaterial", material, false);
				dataChanged = false;
			}
			else
			{
				SetOutput("outMaterial", material, true);
			}
		}

		/// <summary>
		/// Write module configuration.
		/// </summary>
		/// <param name="config">XML element to write the configuration into</param>
		public override void WriteConfig(XmlElement config)
		{
			// Each value becomes one child of Properties, named after its property and carrying a
			// type attribute with the CLR full name, e.g. System.Single for SpecularSharpness.
			XmlElement properties = config.OwnerDocument.CreateElement("Properties");

			XmlElement ambient = config.OwnerDocument.CreateElement("Ambient");
			ambient.SetAttribute("type", material.Ambient.GetType().FullName);
			// Channels are written in red, green, blue, alpha order, separated by spaces, with the
			// invariant culture, so Red 1, Green 0.5, Blue 0, Alpha 1 becomes "1 0.5 0 1" whatever
			// the machine's decimal separator.
			ambient.InnerText = material.Ambient.Red.ToString(NumberFormatInfo.InvariantInfo) + " "
				+ material.Ambient.Green.ToString(NumberFormatInfo.InvariantInfo) + " "
				+ material.Ambient.Blue.ToString(NumberFormatInfo.InvariantInfo) + " "
				+ material.Ambient.Alpha.ToString(NumberFormatInfo.InvariantInfo);
			properties.AppendChild(ambient);

			XmlElement diffuse = config.OwnerDocument.CreateElement("Diffuse");
			diffuse.SetAttribute("type", material.Diffuse.GetType().FullName);
			diffuse.InnerText = material.Diffuse.Red.ToString(NumberFormatInfo.InvariantInfo) + " "
				+ material.Diffuse.Green.ToString(NumberFormatInfo.InvariantInfo) + " "
				+ material.Diffuse.Blue.ToString(NumberFormatInfo.InvariantInfo) + " "
				+ material.Diffuse.Alpha.ToString(NumberFormatInfo.InvariantInfo);
			properties.AppendChild(diffuse);

			XmlElement emissive = config.OwnerDocument.CreateElement("Emissive");
			emissive.SetAttribute("type", material.Emissive.GetType().FullName);
			emissive.InnerText = material.Emissive.Red.ToString(NumberFormatInfo.InvariantInfo) + " "
				+ material.Emissive.Green.ToString(NumberFormatInfo.InvariantInfo) + " "
				+ material.Emissive.Blue.ToString(NumberFormatInfo.InvariantInfo) + " "
				+ material.Emissive.Alpha.ToString(NumberFormatInfo.InvariantInfo);
			properties.AppendChild(emissive);


			XmlElement specular = config.OwnerDocument.CreateElement("Specular");
			specular.SetAttribute("type", material.Specular.GetType().FullName);
			specular.InnerText = material.Specular.Red.ToString(NumberFormatInfo.InvariantInfo) + " "
				+ material.Specular.Green.ToString(NumberFormatInfo.InvariantInfo) + " "
				+ material.Specular.Blue.ToString(NumberFormatInfo.InvariantInfo) + " "
				+ material.Specular.Alpha.ToString(NumberFormatInfo.InvariantInfo);
			properties.AppendChild(specular);


			XmlElement specularSharpness = config.OwnerDocument.CreateElement("SpecularSharpness");
			specularSharpness.SetAttribute("type", material.SpecularSharpness.GetType().FullName);
			specularSharpness.InnerText = material.SpecularSharpness.ToString(NumberFormatInfo.InvariantInfo);
			properties.AppendChild(specularSharpness);


			XmlElement specularEnable = config.OwnerDocument.CreateElement("SpecularEnable");
			specularEnable.SetAttribute("type", material.SpecularEnable.GetType().FullName);
			// Boolean.ToString ignores the format provider and writes True or False.
			specularEnable.InnerText = material.SpecularEnable.ToString(NumberFormatInfo.InvariantInfo);
			properties.AppendChild(specularEnable);


			// Properties is attached only after all six children are built, as the last child of
			// config.
			config.AppendChild(properties);
		}

		/// <summary>
		/// Read module configuration.
		/// </summary>
		/// <param name="config">XML element to read the configuration from</param>
		public override void ReadConfig(XmlElement config)
		{
			// The foreach casts every child node to XmlElement, so config and Properties must hold
			// only element nodes. If there are several Properties elements, later ones overwrite
			// earlier values.
			foreach (XmlElement item in config.ChildNodes)
			{
				if (item.Name == "Properties")
				{
					foreach (XmlElement child in item.ChildNodes)
					{
						// Unknown names are skipped and missing ones leave the current material
						// value unchanged, so a partial config changes only the values it lists.
						switch (child.Name)
						{
							case "Ambient":
								material.Ambient = FromString.GetColorRGBA(child.InnerText);
								break;
							case "Diffuse":
								material.Diffuse = FromString.GetColorRGBA(child.InnerText);
								break;
							case "Emissive":
								material.Emissive = FromString.GetColorRGBA(child.InnerText);
								break;
							case "Specular":
								material.Specular = FromString.GetColorRGBA(child.InnerText);
								break;
							case "SpecularSharpness":
								// The second arguments, 1.0f here and true below, equal the
								// DefaultValue attributes on SpecularSharpness and SpecularEnable.
								material.SpecularSharpness = FromString.GetFloat(child.InnerText, 1.0f);
								break;
							case "SpecularEnable":
								material.SpecularEnable = FromString.GetBool(child.InnerText, true);
								break;
						}//switch
					}//foreach
				}
			}//foreach
		}



		public override Module DeepCopy()
		{
			// The copy's material field then holds what material.DeepCopy() returns, not whatever
			// base.DeepCopy left there.
			MaterialModule copiedModule = (MaterialModule)base.DeepCopy();

			copiedModule.material = (Material)material.DeepCopy();

			return copiedModule;
		}
	}

}
