/*
 * Holds the lighting material of a scene object: four colours, a specular sharpness and a specular
 * on/off flag. Every property setter stamps the modification time so that readers of this object
 * can notice a change. DeepCopy, WriteData and ReadData cover the same six values. WriteData
 * writes one <material> element whose children are named after the values, and ReadData matches
 * those same child names.
 */
using System.Text;
using System.Xml;
using System.Globalization;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Material of a SceneObject: its colours and specular highlights.
	/// </summary>
	[DataObject("Defines the material of a scene object: colours and specular highlights.")]
	public class Material : DataObject
	{
		private ColorRGBA ambient;
		private ColorRGBA diffuse;
		private ColorRGBA emissive;
		private ColorRGBA specular;
		private float specularSharpness;
		private bool specularEnable;

		public ColorRGBA Ambient
		{
			get { return ambient; }
			set
			{
				ambient = value;
				// Each setter stamps the time. Code that assigns the fields directly skips the
				// stamp: the constructor and DeepCopy do this, and ReadData stamps only once,
				// after its whole loop.
				UpdateModificationTime();
			}
		}

		public ColorRGBA Diffuse
		{
			get { return diffuse; }
			set
			{
				diffuse = value;
				UpdateModificationTime();
			}
		}

		public ColorRGBA Emissive
		{
			get { return emissive; }
			set
			{
				emissive = value;
				UpdateModificationTime();
			}
		}

		public ColorRGBA Specular
		{
			get { return specular; }
			set
			{
				specular = value;
				UpdateModificationTime();
			}
		}

		/// <summary>
		/// Sharpness of specular highlights.
		/// </summary>
		public float SpecularSharpness
		{
			get { return specularSharpness; }
			set
			{
				specularSharpness = value;
				UpdateModificationTime();
			}
		}

		/// <summary>
		/// Enables specular highlights.
		/// </summary>
		public bool SpecularEnable
		{
			get { return specularEnable; }
			set
			{
				specularEnable = value;
				UpdateModificationTime();
			}
		}

		/// <summary>
		/// White material without emission, specular highlights of sharpness 1.
		/// </summary>
		public Material()
		{
			ambient = new ColorRGBA(1.0f, 1.0f, 1.0f);
			diffuse = new ColorRGBA(1.0f, 1.0f, 1.0f);
			emissive = new ColorRGBA(0.0f, 0.0f, 0.0f);
			specular = new ColorRGBA(1.0f, 1.0f, 1.0f);
			specularSharpness = 1.0f;
			specularEnable = true;
		}

		public override IDataObject DeepCopy()
		{
			Material result = new Material();
			// Each colour is copied through its own DeepCopy rather than assigned, so the copy
			// gets ColorRGBA objects of its own.
			result.ambient = (ColorRGBA)ambient.DeepCopy();
			result.diffuse = (ColorRGBA)diffuse.DeepCopy();
			result.emissive = (ColorRGBA)emissive.DeepCopy();
			result.specular = (ColorRGBA)specular.DeepCopy();
			result.specularSharpness = specularSharpness;
			result.specularEnable = specularEnable;
			return result;
		}

		/// <summary>
		/// Reads what <see cref="WriteData"/> wrote, up to the end of &lt;material&gt;.
		/// </summary>
		public override void ReadData(XmlTextReader xmlTextReader)
		{
			// Reads node by node until </material> or the end of the input. Unknown elements are
			// skipped. An element that is absent leaves that value as it was before the call, not
			// as the constructor default. Names are matched case-sensitively, exactly as WriteData
			// spells them. The "type" attribute that WriteData writes is never read here.
			while (xmlTextReader.Read())
			{
				if (xmlTextReader.NodeType == XmlNodeType.Element)
				{
					switch (xmlTextReader.Name)
					{
						case "ambient":
							ambient = ReadColor(xmlTextReader);
							break;
						case "diffuse":
							diffuse = ReadColor(xmlTextReader);
							break;
						case "emissive":
							emissive = ReadColor(xmlTextReader);
							break;
						case "specular":
							specular = ReadColor(xmlTextReader);
							break;
						case "specularsharpness":
							// The 1.0f here and the true below match the constructor's defaults
							// and are handed to FromString with the element's text.
							specularSharpness = FromString.GetFloat(xmlTextReader.ReadString(), 1.0f);
							break;
						case "specularenable":
							specularEnable = FromString.GetBool(xmlTextReader.ReadString(), true);
							break;
					}
				}
				// Without this check the loop would go on reading the elements that follow the
				// material in the same document.
				if (xmlTextReader.NodeType == XmlNodeType.EndElement && xmlTextReader.Name == "material")
					break;
			}
			UpdateModificationTime();
		}

		public override void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("material");
			WriteColor(xmlTextWriter, "ambient", ambient);
			WriteColor(xmlTextWriter, "diffuse", diffuse);
			WriteColor(xmlTextWriter, "emissive", emissive);
			WriteColor(xmlTextWriter, "specular", specular);
			xmlTextWriter.WriteStartElement("specularsharpness");
			xmlTextWriter.WriteAttributeString("type", specularSharpness.GetType().FullName);
			// Formatted with the invariant culture, so a sharpness of 2.5 is written as "2.5"
			// whatever the machine's locale.
			xmlTextWriter.WriteString(specularSharpness.ToString(CultureInfo.InvariantCulture.NumberFormat));
			xmlTextWriter.WriteEndElement();
			xmlTextWriter.WriteStartElement("specularenable");
			xmlTextWriter.WriteAttributeString("type", specularEnable.GetType().FullName);
			// bool.ToString writes "True" or "False".
			xmlTextWriter.WriteString(specularEnable.ToString());
			xmlTextWriter.WriteEndElement();
			xmlTextWriter.WriteEndElement();
		}

		/// <summary>
		/// Called with the reader on the wrapping element (for example &lt;ambient&gt;). A new
		/// ColorRGBA is built and then reads its own data from that position.
		/// </summary>
		private static ColorRGBA ReadColor(XmlTextReader xmlTextReader)
		{
			ColorRGBA color = new ColorRGBA();
			color.ReadData(xmlTextReader);
			return color;
		}

		/// <summary>
		/// Wraps the colour's own XML in an element named after its slot. ReadData later switches
		/// on that name to pick the field.
		/// </summary>
		private static void WriteColor(XmlTextWriter xmlTextWriter, string name, ColorRGBA color)
		{
			xmlTextWriter.WriteStartElement(name);
			xmlTextWriter.WriteAttributeString("type", color.GetType().FullName);
			color.WriteData(xmlTextWriter);
			xmlTextWriter.WriteEndElement();
		}

		public override string ToString()
		{
			// Gives one "Name: value" line per value, each ending in \r\n. The colour lines use
			// ColorRGBA's own ToString.
			StringBuilder sb = new StringBuilder(GetType().FullName + ":\r\n");
			sb.Append("Ambient: " + ambient + "\r\n");
			sb.Append("Diffuse: " + diffuse + "\r\n");
			sb.Append("Emissive: " + emissive + "\r\n");
			sb.Append("Specular: " + specular + "\r\n");
			sb.Append("SpecularSharpness: " + specularSharpness + "\r\n");
			sb.Append("SpecularEnable: " + specularEnable + "\r\n");
			return sb.ToString();
		}
	}
}
