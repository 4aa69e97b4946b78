using System;
using System.Globalization;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Static class for creating specified types from strings.
	/// </summary>
	public static class FromString
	{
		#region GetRenderElements method
		/// <summary>
		/// Convert string to RenderElements element specified. If it can not recognize it,
		/// default value is returned.
		/// </summary>
		/// <param name="renderElements">String with name of render element type.</param>
		/// <param name="defaultValue">Default return value.</param>
		/// <returns>RenderElements specified by string. If string is not valid, defaultValue.</returns>
		public static RenderElements GetRenderElements(string renderElements, RenderElements defaultValue)
		{
			// Matching is exact and case-sensitive after trimming, so "points" returns
			// defaultValue. A null string throws NullReferenceException from Trim. It is not
			// turned into defaultValue, unlike the color and vector parsers, which catch it.
			switch (renderElements.Trim())
			{
				case "Points":
					return RenderElements.Points;
				case "Cells":
					return RenderElements.Cells;
			}
			return defaultValue;
		}
		#endregion
		#region GetVertexAttribute method
		/// <summary>
		/// Convert string to VertexAttribute element specified. If it can not recognize it,
		/// default value is returned.
		/// </summary>
		/// <param name="vertexAttribute">String with name of vertex attribute type.</param>
		/// <param name="defaultValue">Default return value.</param>
		/// <returns>VertexAttributes specified by string. If string is not valid, defaultValue.</returns>
		public static VertexAttributes GetVertexAttribute(string vertexAttribute, VertexAttributes defaultValue)
		{
			switch (vertexAttribute.Trim())
			{
				// "None" is an explicit value here and maps to VertexAttributes.None. It is
				// distinct from defaultValue, which is returned only for unrecognized text.
				case "None": return VertexAttributes.None;
				case "TextureUV": return VertexAttributes.TextureUV;
				case "ColorRGBA": return VertexAttributes.ColorRGBA;
				case "ColorRGBATextureUV": return VertexAttributes.ColorRGBATextureUV;
				case "Normal3D": return VertexAttributes.Normal3D;
				case "Normal3DColorRGBA": return VertexAttributes.Normal3DColorRGBA;
				case "Normal3DTextureUV": return VertexAttributes.Normal3DTextureUV;
				default: return defaultValue;
			}
		}
		#endregion
		#region GetFillMode method
		/// <summary>
		/// Convert string to Fill mode element specified. If it can not recognize it,
		/// default value is returned.
		/// </summary>
		/// <param name="fillMode">String with name of fill mode type.</param>
		/// <param name="defaultValue">Default return value.</param>
		/// <returns>D3DUT.FillMode specified by string. If string is not valid, defaultValue.</returns>
		public static Jaldefen.Graphics.D3DUT.FillMode GetFillMode(string fillMode, Jaldefen.Graphics.D3DUT.FillMode defaultValue)
		{
			switch (fillMode.Trim())
			{
				// The text "Point" also appears in GetLightType. Each method maps it only within
				// its own enum.
				case "Point":
					return Jaldefen.Graphics.D3DUT.FillMode.Point;
				case "WireFrame":
					return Jaldefen.Graphics.D3DUT.FillMode.WireFrame;
				case "Solid":
					return Jaldefen.Graphics.D3DUT.FillMode.Solid;
			}
			return defaultValue;
		}
		#endregion
		#region GetCull method
		/// <summary>
		/// Convert string to Cull mode element specified. If it can not recognize it,
		/// default value is returned.
		/// </summary>
		/// <param name="cull">String with name of cull mode type.</param>
		/// <param name="defaultValue">Default return value.</param>
		/// <returns>D3DUT.Cull specified by string. If string is not valid, defaultValue.</returns>
		public static Jaldefen.Graphics.D3DUT.Cull GetCull(string cull, Jaldefen.Graphics.D3DUT.Cull defaultValue)
		{
			switch (cull.Trim())
			{
				case "None":
					return Jaldefen.Graphics.D3DUT.Cull.None;
				case "Clockwise":
					return Jaldefen.Graphics.D3DUT.Cull.Clockwise;
				case "CounterClockwise":
					return Jaldefen.Graphics.D3DUT.Cull.CounterClockwise;
			}
			return defaultValue;
		}
		#endregion
		#region GetShadeMode method
		/// <summary>
		/// Convert string to ShadeMode element specified. If it can not recognize it,
		/// default value is returned.
		/// </summary>
		/// <param name="shadeMode">String with name of shade mode type.</param>
		/// <param name="defaultValue">Default return value.</param>
		/// <returns>D3DUT.ShadeMode specified by string. If string is not valid, defaultValue.</returns>
		public static Jaldefen.Graphics.D3DUT.ShadeMode GetShadeMode(string shadeMode, Jaldefen.Graphics.D3DUT.ShadeMode defaultValue)
		{
			switch (shadeMode.Trim())
			{
				case "Flat":
					return Jaldefen.Graphics.D3DUT.ShadeMode.Flat;
				case "Gouraud":
					return Jaldefen.Graphics.D3DUT.ShadeMode.Gouraud;
			}
			return defaultValue;
		}
		#endregion
		#region GetTransformOperation method
		/// <summary>
		/// Convert string to TransformOperation element specified. If it can not recognize it,
		/// default value is returned.
		/// </summary>
		/// <param name="transformOperation">String with name of transform operation type.</param>
		/// <param name="defaultValue">Default return value.</param>
		/// <returns>TransformOperation specified by string. If string is not valid, defaultValue.</returns>
		public static Jaldefen.Fennonia.Visualization.TransformOperation GetTransformOperation(string transformOperation, Jaldefen.Fennonia.Visualization.TransformOperation defaultValue)
		{
			switch (transformOperation.Trim())
			{
				case "Multiply":
					return Jaldefen.Fennonia.Visualization.TransformOperation.Multiply;
				case "Replace":
					return Jaldefen.Fennonia.Visualization.TransformOperation.Replace;
			}
			return defaultValue;
		}
		#endregion
		#region GetLightType method
		/// <summary>
		/// Convert string to LightType specified. If it can not recognize it,
		/// default value is returned.
		/// </summary>
		/// <param name="lightType">String with name of light type.</param>
		/// <param name="defaultValue">Default return value.</param>
		/// <returns>Jaldefen.Graphics.D3DUT.LightType specified by string. If string is not valid, defaultValue.</returns>
		public static Jaldefen.Graphics.D3DUT.LightType GetLightType(string lightType, Jaldefen.Graphics.D3DUT.LightType defaultValue)
		{
			switch (lightType.Trim())
			{
				case "Directional":
					return Jaldefen.Graphics.D3DUT.LightType.Directional;
				case "Point":
					return Jaldefen.Graphics.D3DUT.LightType.Point;
				case "Spot":
					return Jaldefen.Graphics.D3DUT.LightType.Spot;
			}
			return defaultValue;
		}
		#endregion
		#region GetProjectionType method
		/// <summary>
		/// Convert string to ProjectionType specified. If it can not recognize it,
		/// default value is returned.
		/// </summary>
		/// <param name="projectionType">String with name of projection type.</param>
		/// <param name="defaultValue">Default return value.</param>
		/// <returns>ProjectionType specified by string. If string is not valid, defaultValue.</returns>
		public static ProjectionType GetProjectionType(string projectionType, ProjectionType defaultValue)
		{
			switch (projectionType.Trim())
			{
				case "Perspective":
					return ProjectionType.Perspective;
				case "Orthogonal":
					return ProjectionType.Orthogonal;
				case "User":
					return ProjectionType.User;
			}
			return defaultValue;
		}
		#endregion
		#region GetAxis method
		/// <summary>
		/// Convert string to Axis specified. If it can not recognize it, default value is returned.
		/// </summary>
		/// <param name="axis">String with axis name (X, Y or Z).</param>
		/// <param name="defaultValue">Default return value.</param>
		/// <returns>Axis specified by string. If string is not valid, defaultValue.</returns>
		public static Jaldefen.Fennonia.Visualization.Axis GetAxis(string axis, Jaldefen.Fennonia.Visualization.Axis defaultValue)
		{
			switch (axis.Trim())
			{
				case "X":
					return Jaldefen.Fennonia.Visualization.Axis.X;
				case "Y":
					return Jaldefen.Fennonia.Visualization.Axis.Y;
				case "Z":
					return Jaldefen.Fennonia.Visualization.Axis.Z;
			}
			return defaultValue;
		}
		#endregion
		#region GetAngleUnits method
		/// <summary>
		/// Convert string to AngleUnits specified. If it can not recognize it,
		/// default value is returned.
		/// </summary>
		/// <param name="angleUnits">String with name of angle units.</param>
		/// <param name="defaultValue">Default return value.</param>
		/// <returns>AngleUnits specified by string. If string is not valid, defaultValue.</returns>
		public static Jaldefen.Fennonia.Visualization.AngleUnits GetAngleUnits(string angleUnits, Jaldefen.Fennonia.Visualization.AngleUnits defaultValue)
		{
			switch (angleUnits.Trim())
			{
				case "Degrees":
					return Jaldefen.Fennonia.Visualization.AngleUnits.Degrees;
				case "Radians":
					return Jaldefen.Fennonia.Visualization.AngleUnits.Radians;
			}
			return defaultValue;
		}
		#endregion
		#region GetColorRGBA method
		/// <summary>
		/// Convert string to ColorRGBA element specified.
		/// If it can not recognize it, default value is returned.
		/// </summary>
		/// <param name="color">String with values of color components.</param>
		/// <returns>Jaldefen.Fennonia.Visualization.ColorRGBA specified by string. If string is not valid, default value.</returns>
		public static Jaldefen.Fennonia.Visualization.ColorRGBA GetColorRGBA(string color)
		{
			// if this method still return false after parsing, default (224, 224, 224, 255) value is returned.
			bool returnValue = true;
			byte red = 224;
			byte green = 224;
			byte blue = 224;
			// Alpha keeps this initial value when only three components are given, so "10 20 30"
			// yields (10, 20, 30, 255).
			byte alpha = 255;

			try
			{
				// Components must be separated by exactly one space. A leading, trailing or
				// doubled space gives an empty component, which fails to parse, so the whole color
				// falls back to the default.
				string[] components = color.Split(new Char[] { ' ' });
				switch (components.Length)
				{
					// Each component must be 0..255. "256 0 0" fails and returns the default for
					// the whole color rather than clamping one channel.
					case 3:
						// With &= every component is still parsed after an earlier failure. A
						// failed TryParse sets its out variable to 0, which is why the failure
						// branch below builds the default from literals instead of reusing red,
						// green, blue and alpha.
						returnValue &= byte.TryParse(components[0], NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out red);
						returnValue &= byte.TryParse(components[1], NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out green);
						returnValue &= byte.TryParse(components[2], NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out blue);
						break;
					case 4:
						returnValue &= byte.TryParse(components[0], NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out red);
						returnValue &= byte.TryParse(components[1], NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out green);
						returnValue &= byte.TryParse(components[2], NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out blue);
						returnValue &= byte.TryParse(components[3], NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out alpha);
						break;
					default:
						returnValue = false;
						break;
				}
			}
			catch
			{
				// Reached when color is null, because Split throws. The length switch above keeps
				// the indexing in range, so a null color is the case that ends up here.
				returnValue = false;
			}

			if (returnValue)
			{
				return new Jaldefen.Fennonia.Visualization.ColorRGBA(red, green, blue, alpha);
			}
			else
			{
				Console.WriteLine("There was an error parsing color value: " + color + ". Using default (224, 224, 224, 255).");
				return new Jaldefen.Fennonia.Visualization.ColorRGBA((byte)224, (byte)224, (byte)224, (byte)255);
			}
		}
		#endregion
		#region GetVector3D method
		/// <summary>
		/// Convert string to Vector3D element specified.
		/// If it can not recognize it, default value is returned.
		/// </summary>
		/// <param name="vector3D">String with values of vector components.</param>
		/// <returns>Jaldefen.Fennonia.Numerics.Vector3D specified by string. If string is not valid, (0, 0, 0).</returns>
		public static Jaldefen.Fennonia.Numerics.Vector3D GetVector3D(string vector3D)
		{
			// if this method still return false after parsing, default (0, 0, 0) value is returned.
			bool returnValue = true;
			float x = 0f;
			float y = 0f;
			float z = 0f;

			try
			{
				string[] components = vector3D.Split(new Char[] { ' ' });
				// Fewer than three components throw IndexOutOfRangeException, which is caught
				// below and gives (0, 0, 0). Extra components are ignored, so "1 2 3 4" parses as
				// (1, 2, 3).
				returnValue &= float.TryParse(components[0], NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out x);
				returnValue &= float.TryParse(components[1], NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out y);
				returnValue &= float.TryParse(components[2], NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out z);
			}
			catch
			{
				returnValue = false;
			}

			if (returnValue)
			{
				return new Jaldefen.Fennonia.Numerics.Vector3D(x, y, z);
			}
			else
			{
				// The input is echoed to the console so a bad value in the source text can be
				// traced. The caller still receives a usable zero vector.
				Console.WriteLine("There was an error parsing vector3D value: " + vector3D + ". Using default (0, 0, 0).");
				return new Jaldefen.Fennonia.Numerics.Vector3D(0, 0, 0);
			}
		}
		#endregion
		#region GetPoint3D method
		/// <summary>
		/// Convert string to Point3D element specified.
		/// If it can not recognize it, default value is returned.
		/// </summary>
		/// <param name="point3D">String with point coordinates.</param>
		/// <returns>Jaldefen.Fennonia.Visualization.Point3D specified by string. If string is not valid, (0, 0, 0).</returns>
		public static Jaldefen.Fennonia.Visualization.Point3D GetPoint3D(string point3D)
		{
			// if this method still return false after parsing, default (0, 0, 0) value is returned.
			bool returnValue = true;
			float x = 0f;
			float y = 0f;
			float z = 0f;

			try
			{
				string[] components = point3D.Split(new Char[] { ' ' });
				// Same rules as GetVector3D: single-space separators, invariant decimal point, at
				// least three components, and anything after the third is ignored.
				returnValue &= float.TryParse(components[0], NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out x);
				returnValue &= float.TryParse(components[1], NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out y);
				returnValue &= float.TryParse(components[2], NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out z);
			}
			catch
			{
				returnValue = false;
			}

			if (returnValue)
			{
				return new Jaldefen.Fennonia.Visualization.Point3D(x, y, z);
			}
			else
			{
				Console.WriteLine("There was an error parsing point3D value: " + point3D + ". Using default (0, 0, 0).");
				return new Jaldefen.Fennonia.Visualization.Point3D(0, 0, 0);
			}
		}
		#endregion
		#region GetInt method
		/// <summary>
		/// Convert string to int value.
		/// If it can not recognize it, default value is returned.
		/// </summary>
		/// <param name="strInt">String with text value.</param>
		/// <param name="defaultValue">Default return value.</param>
		/// <returns>Int value specified by string. If string is not valid, default value.</returns>
		public static int GetInt(string strInt, int defaultValue)
		{
			int result = 0;
			// Values outside the int range, for example "3000000000", fail TryParse and give
			// defaultValue. NumberStyles.Integer permits a leading sign but no thousands
			// separators or hex, so "1,000" also falls back.
			if (!int.TryParse(strInt.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture.NumberFormat, out result))
			{
				// if can not convert, use default value
				result = defaultValue;
			}

			return result;
		}
		#endregion
		#region GetFloat method
		/// <summary>
		/// Convert string to float value.
		/// If it can not recognize it, default value is returned.
		/// </summary>
		/// <param name="strFloat">String with text value.</param>
		/// <param name="defaultValue">Default return value.</param>
		/// <returns>Float value specified by string. If string is not valid, default value.</returns>
		public static float GetFloat(string strFloat, float defaultValue)
		{
			float result;
			// The invariant culture requires '.' as the decimal point. "1.5" parses, while "1,5"
			// fails because NumberStyles.Float has no thousands separator, and returns
			// defaultValue. "NaN" and "Infinity" are accepted as float values.
			if (!float.TryParse(strFloat.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture.NumberFormat, out result))
			{
				// if can not convert, use default value
				result = defaultValue;
			}

			return result;
		}
		#endregion
		#region GetBool method
		/// <summary>
		/// Convert string to boolean value.
		/// If it can not recognize it, default value is returned.
		/// </summary>
		/// <param name="strBool">String with text value.</param>
		/// <param name="defaultValue">Default return value.</param>
		/// <returns>Boolean value specified by string. If string is not valid, default value.</returns>
		public static bool GetBool(string strBool, bool defaultValue)
		{
			bool result = false;
			// bool.TryParse accepts "true" and "false" in any letter case. "1", "0" and "yes" are
			// not recognized and give defaultValue.
			if (!bool.TryParse(strBool.Trim(), out result))
			{
				// if can not convert, use default value
				result = defaultValue;
			}

			return result;
		}
		#endregion
	}
}
