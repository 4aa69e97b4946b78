using System;
using System.Text;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using System.Globalization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Data class representing Scene.
	/// This class contains array of SceneObjects and array of Lights.
	/// </summary>
	[DataObject("Representation of the Scene. Scene is a composition of SceneObjects and Lights.")]
	public class Scene : DataObject
	{
		/// <summary>
		/// Arrays expected to hold SceneObject and Light items, which ToString iterates over. Null
		/// means none.
		/// </summary>
		UniformDataArray sceneObjects;
		UniformDataArray lights;

		bool showSceneOrigin;
		float sceneOriginSize;

		public UniformDataArray SceneObjects
		{
			get
			{
				return sceneObjects;
			}
			set
			{
				sceneObjects = value;
				UpdateModificationTime();
			}
		}

		public UniformDataArray Lights
		{
			get
			{
				return lights;
			}
			set
			{
				lights = value;
				UpdateModificationTime();
			}
		}

		/// <summary>
		/// Show or hide scene origin
		/// </summary>
		public bool ShowSceneOrigin
		{
			get
			{
				return showSceneOrigin;
			}
			// Unlike SceneObjects and Lights, the origin setters do not update the modification
			// time.
			set
			{
				showSceneOrigin = value;
			}
		}

		/// <summary>
		/// size of scene's origin
		/// </summary>
		public float SceneOriginSize
		{
			get
			{
				return sceneOriginSize;
			}
			set
			{
				sceneOriginSize = value;
			}
		}

		/// <summary>
		/// Frame (time step) of an animation to show; scene objects of frame -1 show in every frame.
		/// </summary>
		public int Frame { get; set; }

		/// <summary>
		/// Default constructor
		/// </summary>
		public Scene() : base()
		{
			// Going through the properties stamps the modification time. sceneOriginSize is set
			// directly, without stamping.
			SceneObjects = null;
			Lights = null;
			ShowSceneOrigin = false;
			sceneOriginSize = 1.0f;

			UpdateModificationTime();
		}

		/// <summary>
		/// Return string representation of this Scene.
		/// Used mostly for debugging purposes.
		/// </summary>
		/// <returns>Return string representation of this Scene.</returns>
		public override string ToString()
		{
			StringBuilder result = new StringBuilder(this.GetType().FullName + ":\r\n");
			if (SceneObjects != null)
			{
				result.Append("sceneObjects: \r\n" + SceneObjects.ToString() + "\r\n");
				foreach (SceneObject o in SceneObjects)result.Append(o.ToString() + "\r\n");
			}
			if (Lights != null)
			{
				result.Append("Lights: \r\n" + Lights.ToString() + "\r\n");
				foreach (Light l in Lights) result.Append(l.ToString() + "\r\n");
			}
			result.Append("ShowSceneOrigin: " + ShowSceneOrigin +"\r\n");
			result.Append("SceneOriginSize: " + SceneOriginSize + "\r\n");
            result.Append("\r\n");
			return result.ToString();
		}
	
		/// <summary>
		/// Write complete DataObject content to given xmlTextWriter.
		/// </summary>
		/// <param name="xmlTextWriter"></param>
		public override void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("scene");

				if (SceneObjects != null)
				{
					xmlTextWriter.WriteStartElement("sceneobjects");
						// The full type name is stored so that ReadData can create the same
						// UniformDataArray subclass again.
						xmlTextWriter.WriteAttributeString("type", SceneObjects.GetType().FullName);
						SceneObjects.WriteData(xmlTextWriter);
					xmlTextWriter.WriteEndElement();
				}

				if (Lights != null)
				{
					xmlTextWriter.WriteStartElement("lights");
						xmlTextWriter.WriteAttributeString("type", Lights.GetType().FullName);
						Lights.WriteData(xmlTextWriter);
					xmlTextWriter.WriteEndElement();
				} 

				xmlTextWriter.WriteStartElement("showsceneorigin");
					xmlTextWriter.WriteAttributeString("type", ShowSceneOrigin.GetType().FullName);
					// Invariant culture makes the written text independent of the current locale.
					xmlTextWriter.WriteString(ShowSceneOrigin.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
				xmlTextWriter.WriteEndElement();

				xmlTextWriter.WriteStartElement("sceneoriginsize");
					xmlTextWriter.WriteAttributeString("type", SceneOriginSize.GetType().FullName);
					xmlTextWriter.WriteString(SceneOriginSize.ToString(System.Globalization.CultureInfo.InvariantCulture.NumberFormat));
				xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteEndElement();
		}
		/// <summary>
		/// Read content of file into this DataObject.
		/// </summary>
		/// <param name="xmlTextReader"></param>
		public override void ReadData(XmlTextReader xmlTextReader)
		{
			// Reading stops at the closing scene tag. Returning there skips the
			// UpdateModificationTime below, so the stamp then changes only through the array
			// setters.
			while (xmlTextReader.Read())
			{
				if (xmlTextReader.NodeType == XmlNodeType.Element)
				{
					switch (xmlTextReader.Name)
					{
						case "sceneobjects":
							// The element must have a type attribute naming a UniformDataArray
							// type that Globals.FindType can resolve.
							SceneObjects = (UniformDataArray)Activator.CreateInstance(Globals.FindType(xmlTextReader.GetAttribute("type").Trim()));
							SceneObjects.ReadData(xmlTextReader);
							break;
						case "lights":
							Lights = (UniformDataArray)Activator.CreateInstance(Globals.FindType(xmlTextReader.GetAttribute("type").Trim()));
							Lights.ReadData(xmlTextReader);
							break;
						case "showsceneorigin":
							// The fallback values match the constructor defaults of false and 1.0.
							showSceneOrigin = FromString.GetBool(xmlTextReader.ReadString(), false);
							break;
						case "sceneoriginsize":
							sceneOriginSize = FromString.GetFloat(xmlTextReader.ReadString(), 1.0f);
							break;
						default:
							break;
					}
				}
				if (xmlTextReader.NodeType == XmlNodeType.EndElement)
					if (xmlTextReader.Name == "scene") return;
			}
			UpdateModificationTime();
		}
		/// <summary>
		/// Create deep copy of this DataObject.
		/// </summary>
		/// <returns>Deep copy of this DataObject.</returns>
		public override IDataObject DeepCopy()
		{
			// The copy gets fresh modification times from its own setters, not the source's.
			Scene d = new Scene();
			d.SceneObjects = SceneObjects != null ? (UniformDataArray)SceneObjects.DeepCopy() : null;
			d.Lights = Lights != null ? (UniformDataArray)Lights.DeepCopy() : null;
			d.ShowSceneOrigin = ShowSceneOrigin;
			d.SceneOriginSize = SceneOriginSize;
			d.Frame = Frame;

			return d;
		}
		/// <summary>
		/// Check conssistence of DataObject.
		/// </summary>
		/// <returns></returns>
		public override bool CheckConsistence()
		{
			// Null arrays count as consistent. &= checks both arrays, even after one fails.
			bool res = true;
			if (SceneObjects != null) res &= SceneObjects.CheckConsistence();
			if (Lights != null) res &= Lights.CheckConsistence();
			return res;
		}

		/// <summary>
		/// Library names containing referenced data types.
		/// </summary>
		public override string[] LibNames
		{
			get
			{
				string[] tmp;
				// Library names of both arrays are added to the inherited list before it is
				// returned.
				if (SceneObjects != null)
				{
					tmp = SceneObjects.LibNames;
					for (int i = 0; i < tmp.Length; ++i) this.AddLibName(tmp[i]);
				}
				if (Lights != null)
				{
					tmp = Lights.LibNames;
					for (int i = 0; i < tmp.Length; ++i) this.AddLibName(tmp[i]);
				}
				return libNames.ToArray();
			}
		}
	}
}
