/*
 * Exposes a single Light object as an editable module with one output port, outLight. Each
 * property reads and writes the matching member of light and raises dataChanged, which Execute
 * reads to tell the output whether anything changed since its last run, then clears. WriteConfig
 * saves every light setting as a child of one Properties element, and ReadConfig walks the same
 * element names back into light. DeepCopy gives a copied module a Light of its own instead of this
 * module's.
 */
using Jaldefen.Fennonia.Numerics;
using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using System.Xml;
using System.Globalization;
using Microsoft.DirectX.Direct3D;
using LightType = Jaldefen.Graphics.D3DUT.LightType;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
   /// <summary>
   /// The port name in PortInfo must stay identical to the strings used in the constructor's
   /// AddOutPort and in both SetOutput calls in Execute, since all three refer to the one port by
   /// that text.
   /// </summary>
   [ModuleInfo("Pat Example", "Source of Light. Light is supposed to be placed in Scene.",
      IconName = "LightModule.ico")]
   [PortInfo("outLight", "Generated light.")]

   public class LightModule : Module
   {
      /// <summary>
      /// Backing store for every property below. The constructor creates it and DeepCopy replaces
      /// it in the copy. Each Execute passes this same reference to SetOutput.
      /// </summary>
      private Light light;
      /// <summary>
      /// Starts true, so the first Execute takes the changed branch even when no property has been
      /// set. Every setter sets it again and Execute clears it.
      /// </summary>
      private bool dataChanged = true;

      #region Light Properties
      /// <summary>
      /// Like every property in this region, the getter reads straight from light and the setter
      /// writes to light and marks dataChanged. A change made through any property is therefore
      /// reported by the next Execute.
      /// </summary>
      [Description("Type of the light source. Directional lights are slightly faster " +
         "than point lights, but point lights look a little better. " +
         "Spotlights offer interesting visual effects but are slow.")]
      [DefaultValue(LightType.Directional)]
      [Category("Light")]
      public LightType Type
      {
         get { return light.Type; }
         set { light.Type = value; dataChanged = true; }
      }

      [Description("Ambient color.")]
      [Category("Light color")]
      public ColorRGBA Ambient 
       {
         get { return light.Ambient; }
         set { light.Ambient = value; dataChanged = true; }
      }

      [Description("Diffuse color.")]
      [Category("Light color")]
      public ColorRGBA Diffuse
      {
         get { return light.Diffuse; }
         set { light.Diffuse = value; dataChanged = true; }
      }

      [Description("Specular color.")]
      [Category("Light color")]
      public ColorRGBA Specular
      {
         get { return light.Specular; }
         set { light.Specular = value; dataChanged = true; }
      }

       /// <summary>
       /// Written and read by WriteConfig and ReadConfig whatever the Type, so a position set on a
       /// directional light is kept in the saved configuration.
       /// </summary>
       [Description("Position of the light. Has no effect on directional lights.")]
       [Category("Light")]
       public Vector3D Position 
       { 
           get { return light.Position; }
           set { light.Position = value; dataChanged = true; }
       }

      [Description("Direction of the light. Has meaning only for directional light and spotlights. " +
         "The vector need not be normalized, but it should have a nonzero length.")]
      [Category("Light")]
      public Vector3D Direction 
      { 
         get { return light.Direction; }
         set { light.Direction = value; dataChanged = true; }
      }

      [Description("The effect of Falloff, the light attenuation between a spotlight's inner and outer cones, " +
         "on the lighting is subtle. Furthermore, a small performance penalty is incurred by shaping " +
         "the Falloff curve. For these reasons, most developers set this value to 1.0.")]
      [DefaultValue(1.0f)]
      [Category("Light attenuation")]
      public float Falloff 
      {
         get { return light.Falloff; }
         set { light.Falloff = value; dataChanged = true; }
      }

      /// <summary>
      /// ReadConfig passes 100 as the second argument when parsing this value, although the
      /// property itself carries no DefaultValue attribute.
      /// </summary>
      [Description("Distance beyond which the light has no effect. Distance must be greater then zero. " +
         "Does not affect directional lights.")]
      [Category("Light attenuation")]
      public float Range 
      {
         get { return light.Range; }
         set { light.Range = value; dataChanged = true; }
      }

      /// <summary>
      /// The setter passes the value to light as given, with no comparison against OuterConeAngle
      /// here.
      /// </summary>
      [Description("Angle of the spotlight's inner cone. This value must be in the range of 0 through " +
         "the value specified by OuterConeAngle. ")]
      [Category("Light attenuation")]
      public float InnerConeAngle 
      {
         get { return light.InnerConeAngle; }
         set { light.InnerConeAngle = value; dataChanged = true; }
      }

      [Description("Angle of the outer edge of the spotlight's outer cone. Points outside of the cone are not " +
         "lit by the spotlight. This value must fall between 0 and pi.")]
      [Category("Light attenuation")]
      public float OuterConeAngle
      {
         get { return light.OuterConeAngle; }
         set { light.OuterConeAngle = value; dataChanged = true; }
      }

      /// <summary>
      /// Worked example of the formula in the description: with the defaults 1, 0 and 0 the
      /// attenuation is 1 at every distance, so intensity is unchanged. Setting Attenuation2 to
      /// 0.01 makes it 1 + 0 * 10 + 0.01 * 10^2 = 2 at distance 10, which halves the intensity
      /// there.
      /// </summary>
      [Description("Attenuation constant 0. Specifies how light intensity changes over distance. " +
         "Attenuation = AT0 + AT1 * distance + AT2 * distance^2." +
         "Result Light Intensity = Source Intensity / Attenuation. Attenuation values are ignored for directional lights. " +
         "Its valid values range from 0.0 to infinity. For non-directional lights, all three attenuation values should not be set to 0.0 simultaneously.")]
      [DefaultValue(1.0f)]
      [Category("Light attenuation")]       
      public float Attenuation0 
      {
         get { return light.Attenuation0; }
         set { light.Attenuation0 = value; dataChanged = true; }
      }

      [Description("Attenuation constant 1. Specifies how light intensity changes over distance. " +
         "Attenuation = AT0 + AT1 * distance + AT2 * distance^2." +
         "Result Light Intensity = Source Intensity / Attenuation. Attenuation values are ignored for directional lights. " +
         "Its valid values range from 0.0 to infinity. For non-directional lights, all three attenuation values should not be set to 0.0 simultaneously.")]
      [DefaultValue(0.0f)]
      [Category("Light attenuation")]
      public float Attenuation1 
      {
         get { return light.Attenuation1; }
         set { light.Attenuation1 = value; dataChanged = true; }
      }

      [Description("Attenuation constant 2. Specifies how light intensity changes over distance. " +
         "Attenuation = AT0 + AT1 * distance + AT2 * distance^2." +
         "Result Light Intensity = Source Intensity / Attenuation. Attenuation values are ignored for directional lights. " +
         "Its valid values range from 0.0 to infinity. For non-directional lights, all three attenuation values should not be set to 0.0 simultaneously.")]
      [DefaultValue(0.0f)]
      [Category("Light attenuation")]
      public float Attenuation2 
      {
         get { return light.Attenuation2; }
         set { light.Attenuation2 = value; dataChanged = true; }
      }

      [Description("Enable/disable this light.")]
      [DefaultValue(true)]
      [Category("Light")]
      public bool Enabled
      {
         get { return light.Enabled; }
         set { light.Enabled = value; dataChanged = true; }
      }

      [Description("Show position and direction of the light source.")]
      [DefaultValue(false)]
      [Category("Light")]
      public bool ShowLight
      {
         get { return light.ShowLight; }
         set { light.ShowLight = value; dataChanged = true; }
      }
      #endregion

      /// <summary>
      /// Registers the port before creating light. The port's declared type is Light, the type of
      /// the object Execute later passes to SetOutput.
      /// </summary>
      public LightModule()
      {
         AddOutPort("outLight", typeof(Light));
         light = new Light();
      }

      /// <summary>
      /// Sets the output on every run, and only the third argument varies. It is false on the first
      /// run after construction or after any setter, and true on each later run until another
      /// setter fires. Example: set Range, then call Execute three times, and the calls pass false,
      /// true, true.
      /// </summary>
      public override void Execute()
      {
         if (dataChanged)
         {
            SetOutput("outLight", light, false);
            dataChanged = false;
         }
         else
         {
            SetOutput("outLight", light, true);
         }
      }

      /// <summary>
      /// Builds one Properties element holding fifteen children, one per property, and appends it
      /// to config only after all children are added. Each child's name matches a case in
      /// ReadConfig, carries a type attribute with the runtime type's full name, and holds the
      /// value as text formatted with the invariant culture, so the decimal separator is a dot
      /// whatever the current culture.
      /// </summary>
      public override void WriteConfig(XmlElement config)
      {
         // Elements are created through config.OwnerDocument because an XmlDocument only accepts
         // appended nodes that belong to that same document.
         XmlElement elementProperties = config.OwnerDocument.CreateElement("Properties");

         #region set Type
         XmlElement elementType = config.OwnerDocument.CreateElement("Type");
         elementType.SetAttribute("type", light.Type.GetType().FullName);
         // The enum is written by name, such as Directional, not as a number, and ReadConfig hands
         // that text to FromString.GetLightType.
         elementType.InnerText = light.Type.ToString();
         elementProperties.AppendChild(elementType);
         #endregion

         #region set Ambient
         XmlElement elementAmbient = config.OwnerDocument.CreateElement("Ambient");
         elementAmbient.SetAttribute("type", light.Ambient.GetType().FullName);
         // Colors become four space-separated components in red, green, blue, alpha order. A color
         // with red 1, green 0.5, blue 0 and alpha 1 is written as "1 0.5 0 1".
         elementAmbient.InnerText = light.Ambient.Red.ToString(CultureInfo.InvariantCulture.NumberFormat)
            + " " + light.Ambient.Green.ToString(CultureInfo.InvariantCulture.NumberFormat)
            + " " + light.Ambient.Blue.ToString(CultureInfo.InvariantCulture.NumberFormat)
            + " " + light.Ambient.Alpha.ToString(CultureInfo.InvariantCulture.NumberFormat);
         elementProperties.AppendChild(elementAmbient);
         #endregion

         #region set Diffuse
         XmlElement elementDiffuse = config.OwnerDocument.CreateElement("Diffuse");
         elementDiffuse.SetAttribute("type", light.Diffuse.GetType().FullName);
         elementDiffuse.InnerText = light.Diffuse.Red.ToString(CultureInfo.InvariantCulture.NumberFormat)
            + " " + light.Diffuse.Green.ToString(CultureInfo.InvariantCulture.NumberFormat)
            + " " + light.Diffuse.Blue.ToString(CultureInfo.InvariantCulture.NumberFormat)
            + " " + light.Diffuse.Alpha.ToString(CultureInfo.InvariantCulture.NumberFormat);
         elementProperties.AppendChild(elementDiffuse);
         #endregion

         #region set Specular
         XmlElement elementSpecular = config.OwnerDocument.CreateElement("Specular");
         elementSpecular.SetAttribute("type", light.Specular.GetType().FullName);
         elementSpecular.InnerText = light.Specular.Red.ToString(CultureInfo.InvariantCulture.NumberFormat)
            + " " + light.Specular.Green.ToString(CultureInfo.InvariantCulture.NumberFormat)
            + " " + light.Specular.Blue.ToString(CultureInfo.InvariantCulture.NumberFormat)
            + " " + light.Specular.Alpha.ToString(CultureInfo.InvariantCulture.NumberFormat);
         elementProperties.AppendChild(elementSpecular);
         #endregion

         #region set Position
         XmlElement elementPosition = config.OwnerDocument.CreateElement("Position");
         elementPosition.SetAttribute("type", light.Position.GetType().FullName);
         // Vectors become three space-separated components in X, Y, Z order, for example "0 10 -5"
         // for X 0, Y 10, Z -5.
         elementPosition.InnerText = light.Position.X.ToString(CultureInfo.InvariantCulture.NumberFormat)
            + " " + light.Position.Y.ToString(CultureInfo.InvariantCulture.NumberFormat)
            + " " + light.Position.Z.ToString(CultureInfo.InvariantCulture.NumberFormat);
         elementProperties.AppendChild(elementPosition);
         #endregion

         #region set Direction
         XmlElement elementDirection = config.OwnerDocument.CreateElement("Direction");
         elementDirection.SetAttribute("type", light.Direction.GetType().FullName);
         elementDirection.InnerText = light.Direction.X.ToString(CultureInfo.InvariantCulture.NumberFormat)
            + " " + light.Direction.Y.ToString(CultureInfo.InvariantCulture.NumberFormat)
            + " " + light.Direction.Z.ToString(CultureInfo.InvariantCulture.NumberFormat);
         elementProperties.AppendChild(elementDirection);
         #endregion

         #region set Falloff
         XmlElement elementFalloff = config.OwnerDocument.CreateElement("Falloff");
         elementFalloff.SetAttribute("type", light.Falloff.GetType().FullName);
         elementFalloff.InnerText = light.Falloff.ToString(CultureInfo.InvariantCulture.NumberFormat);
         elementProperties.AppendChild(elementFalloff);
         #endregion

         #region set Range
         XmlElement elementRange = config.OwnerDocument.CreateElement("Range");
         elementRange.SetAttribute("type", light.Range.GetType().FullName);
         elementRange.InnerText = light.Range.ToString(CultureInfo.InvariantCulture.NumberFormat);
         elementProperties.AppendChild(elementRange);
         #endregion

         #region set InnerConeAngle
         XmlElement elementInnerConeAngle = config.OwnerDocument.CreateElement("InnerConeAngle");
         elementInnerConeAngle.SetAttribute("type", light.InnerConeAngle.GetType().FullName);
         elementInnerConeAngle.InnerText = light.InnerConeAngle.ToString(CultureInfo.InvariantCulture.NumberFormat);
         elementProperties.AppendChild(elementInnerConeAngle);
         #endregion

         #region set OuterConeAngle
         XmlElement elementOuterConeAngle = config.OwnerDocument.CreateElement("OuterConeAngle");
         elementOuterConeAngle.SetAttribute("type", light.OuterConeAngle.GetType().FullName);
         elementOuterConeAngle.InnerText = light.OuterConeAngle.ToString(CultureInfo.InvariantCulture.NumberFormat);
         elementProperties.AppendChild(elementOuterConeAngle);
         #endregion

         #region set Attenuation0
         XmlElement elementAttenuation0 = config.OwnerDocument.CreateElement("Attenuation0");
         elementAttenuation0.SetAttribute("type", light.Attenuation0.GetType().FullName);
         elementAttenuation0.InnerText = light.Attenuation0.ToString(CultureInfo.InvariantCulture.NumberFormat);
         elementProperties.AppendChild(elementAttenuation0);
         #endregion

         #region set Attenuation1
         XmlElement elementAttenuation1 = config.OwnerDocument.CreateElement("Attenuation1");
         elementAttenuation1.SetAttribute("type", light.Attenuation1.GetType().FullName);
         elementAttenuation1.InnerText = light.Attenuation1.ToString(CultureInfo.InvariantCulture.NumberFormat);
         elementProperties.AppendChild(elementAttenuation1);
         #endregion

         #region set Attenuation2
         XmlElement elementAttenuation2 = config.OwnerDocument.CreateElement("Attenuation2");
         elementAttenuation2.SetAttribute("type", light.Attenuation2.GetType().FullName);
         elementAttenuation2.InnerText = light.Attenuation2.ToString(CultureInfo.InvariantCulture.NumberFormat);
         elementProperties.AppendChild(elementAttenuation2);
         #endregion

         #region set Enabled
         XmlElement elementEnabled = config.OwnerDocument.CreateElement("Enabled");
         elementEnabled.SetAttribute("type", light.Enabled.GetType().FullName);
         // Booleans go through bool.ToString, which gives True or False, and the format provider
         // argument does not change that text.
         elementEnabled.InnerText = light.Enabled.ToString(CultureInfo.InvariantCulture.NumberFormat);
         elementProperties.AppendChild(elementEnabled);
         #endregion

         #region set ShowLight
         XmlElement elementShowLight = config.OwnerDocument.CreateElement("ShowLight");
         elementShowLight.SetAttribute("type", light.ShowLight.GetType().FullName);
         elementShowLight.InnerText = light.ShowLight.ToString(CultureInfo.InvariantCulture.NumberFormat);
         elementProperties.AppendChild(elementShowLight);
         #endregion

         // Appending last adds the finished Properties element in one step. Calling WriteConfig
         // twice on the same config leaves two Properties elements, and ReadConfig then applies
         // both in document order, so the later one wins.
         config.AppendChild(elementProperties);
      }

      /// <summary>
      /// Only children named Properties are read, and within them each child is matched by name.
      /// Unknown names are skipped and absent ones leave the current value in light. Values are
      /// assigned to light directly, not through the properties, so dataChanged keeps whatever
      /// value it had. The foreach casts every child node to XmlElement, so both config and
      /// Properties must contain elements only.
      /// </summary>
      public override void ReadConfig(XmlElement config)
      {
         foreach (XmlElement element in config.ChildNodes)
         {
            if (element.Name == "Properties")
            {
               foreach (XmlElement elementProperty in element.ChildNodes)
               {
                  switch (elementProperty.Name)
                  {
                     case "Type":
                        // The second arguments given to FromString match the DefaultValue
                        // attributes where one exists: Directional for Type, 1 for Falloff and
                        // Attenuation0, 0 for Attenuation1 and Attenuation2, true for Enabled and
                        // false for ShowLight.
                        light.Type = FromString.GetLightType(elementProperty.InnerText, LightType.Directional);
                        break;
                     case "Ambient":
                        // Colors and vectors are parsed with the text alone and no second
                        // argument, unlike the scalar cases.
                        light.Ambient = FromString.GetColorRGBA(elementProperty.InnerText);
                        break;
                     case "Diffuse":
                        light.Diffuse = FromString.GetColorRGBA(elementProperty.InnerText);
                        break;
                     case "Specular":
                        light.Specular =  FromString.GetColorRGBA(elementProperty.InnerText);
                        break;
                     case "Position":
                        light.Position = FromString.GetVector3D(elementProperty.InnerText);
                        break;
                     case "Direction":
                        light.Direction = FromString.GetVector3D(elementProperty.InnerText);
                        break;
                     case "Falloff":
                        light.Falloff = FromString.GetFloat(elementProperty.InnerText, 1f);
                        break;
                     case "Range":
                        light.Range = FromString.GetFloat(elementProperty.InnerText, 100f);
                        break;
                     case "InnerConeAngle":
                        // The cone angles get their own second arguments, and the inner one is
                        // half the outer one: 0.3926991 against 0.7853982.
                        light.InnerConeAngle = FromString.GetFloat(elementProperty.InnerText, 0.3926991f);
                        break;
                     case "OuterConeAngle":
                        light.OuterConeAngle = FromString.GetFloat(elementProperty.InnerText, 0.7853982f);
                        break;
                     case "Attenuation0":
                        light.Attenuation0 = FromString.GetFloat(elementProperty.InnerText, 1f);
                        break;
                     case "Attenuation1":
                        light.Attenuation1 = FromString.GetFloat(elementProperty.InnerText, 0f);
                        break;
                     case "Attenuation2":
                        light.Attenuation2 = FromString.GetFloat(elementProperty.InnerText, 0f);
                        break;
                     case "Enabled":
                        light.Enabled = FromString.GetBool(elementProperty.InnerText, true);
                        break;
                     case "ShowLight":
                        light.ShowLight = FromString.GetBool(elementProperty.InnerText, false);
                        break;
                  }
               }
            }
         }
      }

      /// <summary>
      /// The base copy is cast to LightModule, so base.DeepCopy must return an object of this
      /// module's runtime type. Its light field is then replaced with light.DeepCopy(), so property
      /// setters on the copy write to that Light rather than to this module's light.
      /// </summary>
      public override Module DeepCopy()
      {
         LightModule lm = (LightModule)base.DeepCopy();
         lm.light = (Light)light.DeepCopy();
         return lm;
      }
   }
}
