/*
 * Holds one light's type, colours, position, direction, range, cone angles and three attenuation
 * terms. Setters validate ranges and bump the modification time, which consumers can compare to
 * see that the light changed. CheckConsistence re-tests the same rules together, plus a rule that
 * no setter enforces: at least one attenuation term must be above zero. WriteData emits a <light>
 * element with one typed child per field, and ReadData parses it back until </light>. Both use the
 * same lowercase element names, so the two must change together.
 */
using System;
using System.Text;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Graphics.D3DUT;
using System.Xml;
using System.Xml.Schema;
using System.Diagnostics;
using System.Globalization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// Serializable data object; DeepCopy, LibNames, ReadData and WriteData override the DataObject
    /// members.
    /// </summary>
    [DataObjectAttribute("Defines a set of lighting properties.")]
    public class Light : DataObject
    {
        #region Data elements

        /// <summary>
        /// Kept in fields so DeepCopy and ReadData can assign them without running the setter
        /// checks or bumping the modification time.
        /// </summary>
        private LightType type;

        private ColorRGBA ambient;
        private ColorRGBA diffuse;
        private ColorRGBA specular;

        private Vector3D position;
        private Vector3D direction;

        private float falloff;
        private float range;
        private float innerConeAngle;
        private float outerConeAngle;
        private float attenuation0;
        private float attenuation1;
        private float attenuation2;

        /// <summary>
        /// showLight, unlike the other fields, does not take part in the modification-time tracking
        /// done by the setters.
        /// </summary>
        private bool enabled;
        private bool showLight;
        #endregion

        #region Properties
        public LightType Type
        {
            get { return type; }

            // Each successful set records a new modification time.
            set 
            { 
                type = value;
                UpdateModificationTime();
            }
        }

        public ColorRGBA Ambient
        {
            get { return ambient; }

            set
            {
                ambient = value;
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

        public ColorRGBA Specular
        {
            get { return specular; }

            set
            {
                specular = value;
                UpdateModificationTime();
            }
        }

        public Vector3D Position
        {
            get { return position; }

            set
            {
                position = value;
                UpdateModificationTime();
            }
        }

        public Vector3D Direction
        {
            get { return direction; }

            set
            {
                direction = value;
                UpdateModificationTime();
            }
        }

        /// <summary>
        /// Not range-checked, unlike Range and the angle and attenuation setters.
        /// </summary>
        public float Falloff
        {
            get { return falloff; }

            set
            {
                falloff = value;
                UpdateModificationTime();
            }
        }

        public float Range
        {
            get { return range; }

            //.0 <  Range < inf
            set
            {
                // Rejects zero, negatives and NaN, since NaN > 0 is false. The exception is thrown
                // before UpdateModificationTime, so a rejected value leaves both the field and the
                // time unchanged.
                if (value > 0.0f)
                    range = value;
                else
                    throw new FennoniaException(this, "Range of light must be greater then zero.");

                UpdateModificationTime();
            }
        }
        
        public float InnerConeAngle
        {
            get { return innerConeAngle; }

            //0 <= InnerConeAngle <= OuterConeAngle
            set
            {
                // Checked against the current OuterConeAngle, so to widen both, set the outer
                // angle first. With the default outer π/4 (about 0.785), 0.5 is accepted and 1.0
                // throws.
                if ((value >= 0.0f) && (value <= OuterConeAngle))
                    innerConeAngle = value;
                else
                    throw new FennoniaException(this, "This value must be in the range of 0 through the value specified by OuterConeAngle.");

                UpdateModificationTime();
            }
        }

        public float OuterConeAngle
        {
            get { return outerConeAngle; }

            //0 <= OuterConeAngle <= PI
            set
            {
                // Float compared with Math.PI as a double; 0 and π are both allowed.
                if ((value >= 0.0f) && (value <= Math.PI))
                    outerConeAngle = value;
                else
                    throw new FennoniaException(this, "This value must fall between 0 and pi.");

                UpdateModificationTime();
            }
        }

        public float Attenuation0
        {
            get { return attenuation0; }

            //Attenuation0 >= 0
            set
            {
                // Zero is allowed per term; CheckConsistence additionally requires at least one of
                // the three to be positive.
                if (value >= 0.0f)
                    attenuation0 = value;
                else
                    throw new FennoniaException(this, "Attenuation constant 0 can\'t be less then zero.");

                UpdateModificationTime();
            }
        }

        public float Attenuation1
        {
            get { return attenuation1; }

            //Attenuation1 >= 0
            set
            {
                if (value >= 0.0f)
                    attenuation1 = value;
                else
                    throw new FennoniaException(this, "Attenuation constant 1 can\'t be less then zero.");

                UpdateModificationTime();
            }
        }

        public float Attenuation2
        {
            get { return attenuation2; }

            //Attenuation2 >= 0
            set
            {
                if (value >= 0.0f)
                    attenuation2 = value;
                else
                    throw new FennoniaException(this, "Attenuation constant 2 can\'t be less then zero.");

                UpdateModificationTime();
            }
        }

        public bool Enabled
        {
            get { return enabled; }

            set
            {
                enabled = value;
                UpdateModificationTime();
            }
        }

        public bool ShowLight
        {
            get { return showLight; }

            // Changes only the field; the modification time stays as it was.
            set
            {
                showLight = value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The defaults satisfy every setter rule and CheckConsistence: a white directional light
        /// pointing down -Y, with range 100, cones π/8 inside π/4, and constant-only attenuation 1,
        /// 0, 0. ReadData falls back to these same values for most scalars.
        /// </summary>
        public Light() : base()
        {
            type = LightType.Directional;

            // Ambient
            ambient = new Fennonia.Visualization.ColorRGBA(0.0f, 0.0f, 0.0f);
                        
            // Diffuse
            diffuse = new Fennonia.Visualization.ColorRGBA(1.0f, 1.0f, 1.0f);

            // Specular
            specular = new Fennonia.Visualization.ColorRGBA(1.0f, 1.0f, 1.0f);

            // Position
            position = new Fennonia.Numerics.Vector3D(
                0.0f, 0.0f, 0.0f);

            // Direction
            direction = new Fennonia.Numerics.Vector3D(
                0.0f, -1.0f, 0.0f);

            // Falloff
            falloff = 1.0f;

            // Range
            range = 100.0f;

            // InnerConeAngle
            innerConeAngle = (float)(Math.PI / 8.0);

            // OuterConeAngle
            outerConeAngle = (float)(Math.PI / 4.0);

            // Attenuation0
            attenuation0 = 1.0f;

            // Attenuation1
            attenuation1 = 0.0f;
            
            // Attenuation2
            attenuation2 = 0.0f;

            // Enabled
            enabled = true;

            // ShowLight
            showLight = false;

            // Stamps the new object so a consumer sees a time differing from its initial cache.
            UpdateModificationTime();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Uses &amp;= rather than early return, so every nested object's CheckConsistence is still
        /// called after a failure. The result is true only if all rules hold.
        /// </summary>
        public override bool CheckConsistence()
        {
            bool result = true;

            result &= ambient.CheckConsistence();
            result &= diffuse.CheckConsistence();
            result &= specular.CheckConsistence();

            result &= position.CheckConsistence();
            result &= direction.CheckConsistence();
            result &= (range > 0.0f);
 
            result &= ((innerConeAngle >= 0.0f) && (innerConeAngle <= OuterConeAngle));
            result &= ((outerConeAngle >= 0.0f) && (outerConeAngle <= Math.PI));
            result &= ((attenuation0 >= 0.0f));
            result &= ((attenuation1 >= 0.0f));
            result &= ((attenuation2 >= 0.0f));
            
            // Rejects the all-zero case that the individual setters accept: attenuation 0, 0, 0
            // fails here even though each value passed its own setter.
            result &= ((attenuation0 > 0.0f) || (attenuation1 > 0.0f) || (attenuation2 > 0.0f)); 

            return result;
        }

        /// <summary>
        /// Starts from a default Light and overwrites every field directly, so no setter checks run
        /// and the copy keeps the modification time its constructor gave it. Colour and vector
        /// members are deep-copied, so the two lights share no nested objects.
        /// </summary>
        public override IDataObject DeepCopy()
        {
            Light result = new Light();

            result.type = type;
            result.ambient = (ColorRGBA)ambient.DeepCopy();
            result.diffuse = (ColorRGBA)diffuse.DeepCopy();
            result.specular = (ColorRGBA)specular.DeepCopy();
            result.position = (Vector3D)position.DeepCopy();
            result.direction = (Vector3D)direction.DeepCopy();
            result.falloff = falloff;
            result.range = range;
            result.innerConeAngle = innerConeAngle;
            result.outerConeAngle = outerConeAngle;
            result.attenuation0 = attenuation0;
            result.attenuation1 = attenuation1;
            result.attenuation2 = attenuation2;
            result.enabled = enabled;
            result.showLight = showLight;

            return result;
        }
        #endregion Methods

        #region Properties
        /// <summary>
        /// Registers this type and the types of its nested members before returning the base list.
        /// </summary>
        public override string[] LibNames
        {
            get
            {
                base.AddLibName(this.GetType());
                base.AddLibName(typeof(ColorRGBA));
                base.AddLibName(typeof(Vector3D));
                base.AddLibName(typeof(LightType));
                return base.LibNames;
            }
        }
        #endregion Properties

        #region I/O
        /// <summary>
        /// Reads elements until the closing &lt;/light&gt; tag, assigning fields directly without
        /// the setter checks. Unknown element names are skipped because the switch has no default.
        /// </summary>
        public override void ReadData(XmlTextReader xmlTextReader)
        {
            Debug.WriteLine("Light reading...");
            while (xmlTextReader.Read())
            {
                if (xmlTextReader.NodeType == XmlNodeType.Element)
                {
                    switch (xmlTextReader.Name)
                    {
                        case "type":
                            // The scalar cases pass the constructor's default as FromString's
                            // second argument; showlight passes true, whereas the constructor sets
                            // false.
                            type = FromString.GetLightType(xmlTextReader.ReadString(), LightType.Directional);
                            break;

                        case "ambient":
                            // The concrete class is taken from the element's "type" attribute,
                            // which WriteData writes, then created with its parameterless
                            // constructor and left to read its own content from the same reader.
                            ambient = (ColorRGBA)Activator.CreateInstance(Globals.FindType(xmlTextReader.GetAttribute("type").Trim()));
                            ambient.ReadData(xmlTextReader);
                            break;

                        case "diffuse":
                            diffuse = (ColorRGBA)Activator.CreateInstance(Globals.FindType(xmlTextReader.GetAttribute("type").Trim()));
                            diffuse.ReadData(xmlTextReader);
                            break;

                        case "specular":
                            specular = (ColorRGBA)Activator.CreateInstance(Globals.FindType(xmlTextReader.GetAttribute("type").Trim()));
                            specular.ReadData(xmlTextReader);
                            break;

                        case "position":
                            position = (Vector3D)Activator.CreateInstance(Globals.FindType(xmlTextReader.GetAttribute("type").Trim()));
                            position.ReadData(xmlTextReader);
                            break;

                        case "direction":
                            direction = (Fennonia.Numerics.Vector3D)Activator.CreateInstance(Globals.FindType(xmlTextReader.GetAttribute("type").Trim()));
                            direction.ReadData(xmlTextReader);
                            break;

                        case "falloff":
                            falloff = FromString.GetFloat(
                                xmlTextReader.ReadString(), 1.0f);
                            break;

                        case "range":
                            range = FromString.GetFloat(
                                xmlTextReader.ReadString(), 100.0f);
                            break;

                        case "innerconeangle":
                            innerConeAngle = FromString.GetFloat(
                                xmlTextReader.ReadString(), (float)(Math.PI / 8.0));
                            break;

                        case "outerconeangle":
                            outerConeAngle = FromString.GetFloat(
                                xmlTextReader.ReadString(), (float)(Math.PI / 4.0));
                            break;

                        case "attenuation0":
                            attenuation0 = FromString.GetFloat(
                                xmlTextReader.ReadString(), 1.0f);
                            break;

                        case "attenuation1":
                            attenuation1 = FromString.GetFloat(
                                xmlTextReader.ReadString(), 0.0f);
                            break;

                        case "attenuation2":
                            attenuation2 = FromString.GetFloat(
                                xmlTextReader.ReadString(), 0.0f);
                            break;

                        case "enabled":
                            enabled = FromString.GetBool(
                                xmlTextReader.ReadString(), true);
                            break;

                        case "showlight":
                            showLight = FromString.GetBool(
                                xmlTextReader.ReadString(), true);
                            break;
                    }
                }

                // Stops at the end of the element WriteData opens, leaving the reader positioned
                // on </light> for the caller.
                if (xmlTextReader.NodeType == XmlNodeType.EndElement && xmlTextReader.Name == "light")
                    break;
            }

            // One time bump covers all fields read, since the direct assignments above do not bump
            // it.
            UpdateModificationTime();
            Debug.WriteLine(" OK");

            Console.WriteLine(this.ToString());
        }

        /// <summary>
        /// Writes a &lt;light&gt; element with one child per field in a fixed order. Each child
        /// carries a "type" attribute with the CLR full name; ReadData uses it to create the nested
        /// colour and vector objects and ignores it for scalars.
        /// </summary>
        public override void WriteData(XmlTextWriter xmlTextWriter)
        {
            xmlTextWriter.WriteStartElement("light");

            xmlTextWriter.WriteStartElement("type");
            xmlTextWriter.WriteAttributeString("type", type.GetType().FullName);
            xmlTextWriter.WriteString(type.ToString());
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("ambient");
            xmlTextWriter.WriteAttributeString("type", ambient.GetType().FullName);
            ambient.WriteData(xmlTextWriter);
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("diffuse");
            xmlTextWriter.WriteAttributeString("type", diffuse.GetType().FullName);
            diffuse.WriteData(xmlTextWriter);
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("specular");
            xmlTextWriter.WriteAttributeString("type", specular.GetType().FullName);
            specular.WriteData(xmlTextWriter);
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("position");
            xmlTextWriter.WriteAttributeString("type", position.GetType().FullName);
            position.WriteData(xmlTextWriter);
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("direction");
            xmlTextWriter.WriteAttributeString("type", direction.GetType().FullName);
            direction.WriteData(xmlTextWriter);
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("falloff");
            xmlTextWriter.WriteAttributeString("type", falloff.GetType().FullName);
            // Invariant culture keeps '.' as the decimal separator whatever the machine locale;
            // ToString below does not do this.
            xmlTextWriter.WriteString(falloff.ToString(CultureInfo.InvariantCulture.NumberFormat));
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("range");
            xmlTextWriter.WriteAttributeString("type", range.GetType().FullName);
            xmlTextWriter.WriteString(range.ToString(CultureInfo.InvariantCulture.NumberFormat));
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("innerconeangle");
            xmlTextWriter.WriteAttributeString("type", innerConeAngle.GetType().FullName);
            xmlTextWriter.WriteString(innerConeAngle.ToString(CultureInfo.InvariantCulture.NumberFormat));
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("outerconeangle");
            xmlTextWriter.WriteAttributeString("type", outerConeAngle.GetType().FullName);
            xmlTextWriter.WriteString(outerConeAngle.ToString(CultureInfo.InvariantCulture.NumberFormat));
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("attenuation0");
            xmlTextWriter.WriteAttributeString("type", attenuation0.GetType().FullName);
            xmlTextWriter.WriteString(attenuation0.ToString(CultureInfo.InvariantCulture.NumberFormat));
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("attenuation1");
            xmlTextWriter.WriteAttributeString("type", attenuation1.GetType().FullName);
            xmlTextWriter.WriteString(attenuation1.ToString(CultureInfo.InvariantCulture.NumberFormat));
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("attenuation2");
            xmlTextWriter.WriteAttributeString("type", attenuation2.GetType().FullName);
            xmlTextWriter.WriteString(attenuation2.ToString(CultureInfo.InvariantCulture.NumberFormat));
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("enabled");
            xmlTextWriter.WriteAttributeString("type", enabled.GetType().FullName);
            // bool.ToString writes "True" or "False".
            xmlTextWriter.WriteString(enabled.ToString());
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("showlight");
            xmlTextWriter.WriteAttributeString("type", showLight.GetType().FullName);
            xmlTextWriter.WriteString(showLight.ToString());
            xmlTextWriter.WriteEndElement();
                        
            xmlTextWriter.WriteEndElement();
        }

        /// <summary>
        /// Multi-line dump of every field, each line ended by "\r\n", with a blank line at the end.
        /// Floats use the current culture here, unlike WriteData. ReadData prints this dump to the
        /// console after loading.
        /// </summary>
        public override String ToString()
        {
            StringBuilder sb = new StringBuilder(this.GetType().FullName + ":\r\n");
            sb.Append("Type: ");
            sb.Append(type.ToString() + "\r\n");
            sb.Append("Ambient: ");
            sb.Append(ambient.ToString() + "\r\n");
            sb.Append("Diffuse: ");
            sb.Append(diffuse.ToString() + "\r\n");
            sb.Append("Specular: ");
            sb.Append(specular.ToString() + "\r\n");
            sb.Append("Position : ");
            sb.Append(position.ToString() + "\r\n");
            sb.Append("Direction : ");
            sb.Append(direction.ToString() + "\r\n");
            sb.Append("Falloff : ");
            sb.Append(falloff.ToString() + "\r\n");
            sb.Append("Range : ");
            sb.Append(range.ToString() + "\r\n");
            sb.Append("InnerConeAngle : ");
            sb.Append(innerConeAngle.ToString() + "\r\n");
            sb.Append("OuterConeAngle : ");
            sb.Append(outerConeAngle.ToString() + "\r\n");
            sb.Append("Attuentation0 : ");
            sb.Append(attenuation0.ToString() + "\r\n");
            sb.Append("Attuentation1 : ");
            sb.Append(attenuation1.ToString() + "\r\n");
            sb.Append("Attuentation2 : ");
            sb.Append(attenuation2.ToString() + "\r\n");
            sb.Append("Enabled : ");
            sb.Append(enabled.ToString() + "\r\n");
            sb.Append("ShowLight : ");
            sb.Append(showLight.ToString() + "\r\n");
            sb.Append("\r\n");
            return sb.ToString();
        }
        #endregion
    }
}
