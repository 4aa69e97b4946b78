/*
 * Wraps a single SceneObject and publishes it on outSceneObject, combining the grid from
 * inUnstrGrid with the material from inMaterial. Every public property reads and writes the
 * wrapped SceneObject directly, so the property grid, ReadConfig and Execute all act on that one
 * instance. Execute replaces the geometry only when the grid input reports new data. It then picks
 * the connected material, or a module-owned default when none arrives, and outputs the same object
 * each run. Disconnecting the material port gives the object a fresh Material, and DeepCopy gives
 * the copy its own SceneObject.
 */
using System;
using System.ComponentModel;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Module that creates SceneObject by composing unstructured grid and Material.
	/// </summary>
	[ModuleInfo("Alex Novotny", "Creates Scene object by composition of unstructured grid and Material.", IconName = "SceneObjectComposer.ico")]
	[PortInfo("inMaterial", "Material that will be applied on scene object.")]
	[PortInfo("outSceneObject", "SceneObject that is supposed to be placed in Scene.")]
	[PortInfo("inUnstrGrid", "Geometry and structure of the object.")]
	public class SceneObjectComposer : Module
	{
		/// <summary>
		/// Fallback material created once in the constructor. Execute uses this same instance
		/// whenever inMaterial yields null, so repeated runs without a material keep one reference
		/// instead of allocating a new one each time.
		/// </summary>
		Material defaultMaterial;
		/// <summary>
		/// Backing object for every property below. It is replaced in the constructor, so the
		/// properties can be used once construction completes; the getters and setters dereference
		/// it without a null check.
		/// </summary>
		SceneObject sceneObject = null;

		/// <summary>
		/// vertex attributes sent to device
		/// </summary>
		[DefaultValue(VertexAttributes.None)]
		[Category("Rendering")]
		[Description("Preffered vertex attributes that will be used for current object rendering.")]
		public VertexAttributes PrefferedVertexAttributes
		{
			get
			{
				return sceneObject.PrefferedVertexAttributes;
			}
			set
			{
				sceneObject.PrefferedVertexAttributes = value;
			}
		}

		/// <summary>
		/// Show SceneObject or not
		/// </summary>
		[Category("Scene object")]
		[DefaultValue(true)]
		[Description("Show/hide scene object in scene being rendered.")]
		public bool ShowSceneObject
		{
			get
			{
				return sceneObject.ShowSceneObject;
			}
			set
			{
				sceneObject.ShowSceneObject = value;
			}
		}

		[Category("Scene object")]
		[DefaultValue(false)]
		[Description("Enable/disable bounding box rendering.")]
		public bool ShowBoundingBox
		{
			get
			{
				return sceneObject.ShowBoundingBox;
			}
			set
			{
				sceneObject.ShowBoundingBox = value;
			}
		}

		/// <summary>
		/// Enable/disable lighting
		/// </summary>
		[DefaultValue(false)]
		[Category("Rendering")]
		[Description("Enable/disable lighting.")]
		public bool Lighting
		{
			get
			{
				return sceneObject.Lighting;
			}
			set
			{
				sceneObject.Lighting = value;
			}
		}

		/// <summary>
		/// Gets or sets the Value to specify if points or cells of current dataset will be rendered.
		/// </summary>
		[DefaultValue(RenderElements.Cells)]
		[Category("Rendering")]
		[Description("Specifies if cells of dataset will be rendered or if only points will be rendered. If dataset contains no cells, only points will be rendered.")]
		public RenderElements Render
		{
			get
			{
				return sceneObject.Render;
			}
			set
			{
				sceneObject.Render = value;
			}
		}

		/// <summary>
		/// fill mode iteam of scene object
		/// </summary>
		[Description("Contains a member of the FillMode enumeration that represents the fill mode. Default value is Solid.")]
		[DefaultValue(Graphics.D3DUT.FillMode.Solid)]
		[Category("Rendering")]
		public Graphics.D3DUT.FillMode FillMode
		{
			get
			{
				return sceneObject.FillMode;
			}
			set
			{
				sceneObject.FillMode = value;
			}
		}

		/// <summary>
		/// Size of a point that will be rendered.
		/// </summary>
		[Description("Specifies the gridSize to use for point gridSize computation in cases in which point gridSize is not specified for each vertex.")]
		[DefaultValue(1.0f)]
		[Category("Rendering")]
		public float PointSize
		{
			get
			{
				return sceneObject.PointSize;
			}
			set
			{
				sceneObject.PointSize = value;
			}
		}

		/// <summary>
		/// cull mode iteam of scene object
		/// </summary>
		[Category("Rendering")]
		[DefaultValue(Graphics.D3DUT.Cull.None)]
		[Description("Specifies how back-facing triangles are culled, if at all.")]
		public Graphics.D3DUT.Cull Cull
		{
			get
			{
				return sceneObject.Cull;
			}
			set
			{
				sceneObject.Cull = value;
			}
		}

		/// <summary>
		/// shade mode iteam of scene object
		/// </summary>
		[DefaultValue(Graphics.D3DUT.ShadeMode.Gouraud)]
		[Category("Rendering")]
		[Description("Specifies what shading method wil be used.")]
		public Graphics.D3DUT.ShadeMode ShadeMode
		{
			get
			{
				return sceneObject.ShadeMode;
			}
			set
			{
				sceneObject.ShadeMode = value;
			}
		}

		/// <summary>
		/// normalize normals of scene object
		/// </summary>
		[DefaultValue(true)]
		[Description("Enables or disables automatic normalization of vertex normals.")]
		[Category("Rendering")]
		public bool NormalizeNormals
		{
			get
			{
				return sceneObject.NormalizeNormals;
			}
			set
			{
				sceneObject.NormalizeNormals = value;
			}
		}

		/// <summary>
		/// color vertex iteam of scene object
		/// </summary>
		[Category("Rendering")]
		[Description("Retrieves or sets a value to enable or disable per-vertex color.")]
		[DefaultValue(true)]
		public bool ColorVertex
		{
			get
			{
				return sceneObject.ColorVertex;
			}
			set
			{
				sceneObject.ColorVertex = value;
			}
		}

		/// <summary>
		/// use material enable of scene object
		/// </summary>
		[DefaultValue(false)]
		[Description("Enables or disables use of d3dutMaterial during rendering.")]
		[Category("Rendering")]
		public bool MaterialEnable
		{
			get
			{
				return sceneObject.MaterialEnable;
			}
			set
			{
				sceneObject.MaterialEnable = value;
			}
		}

		/// <summary>
		/// Name of the scene object
		/// </summary>
		[Description("Name of the object.")]
		[Category("Scene object")]
		public string SceneObjectName
		{
			get
			{
				return sceneObject.Name;
			}
			set
			{
				sceneObject.Name = value;
			}
		}

		[DefaultValue("ColorRGBA")]
		[Category("Attribute names")]
		[Description("Name of attribute that will be used as color attribute.")]
		public string ColorAttributeName
		{
			get
			{
				return sceneObject.ColorAttributeName;
			}
			set
			{
				sceneObject.ColorAttributeName = value;
			}
		}

		[Category("Attribute names")]
		[DefaultValue("Normal3D")]
		[Description("Name of attribute that will be used as normal attribute.")]
		public string NormalAttributeName
		{
			get
			{
				return sceneObject.NormalAttributeName;
			}
			set
			{
				sceneObject.NormalAttributeName = value;
			}
		}

		[Description("Name of attribute that will be used as texture attribute.")]
		[DefaultValue("TextureUV")]
		[Category("Attribute names")]
		public string TextureAttributeName
		{
			get
			{
				return sceneObject.TextureAttributeName;
			}
			set
			{
				sceneObject.TextureAttributeName = value;
			}
		}

		/// <summary>
		/// default constructor
		/// </summary>
		public SceneObjectComposer()
			: base()
		{
			// The grid and material ports are both typed, so GetInput results can be cast directly
			// to UnstrGrid and Material in Execute.
			AddInPort("inUnstrGrid", typeof(UnstrGrid), true, true);
			AddInPort("inMaterial", typeof(Material), false, true);
			AddOutPort("outSceneObject", typeof(SceneObject));
			defaultMaterial = new Material();

			// Subscribed here so that the handler covers the whole lifetime of this module
			// instance.
			PortDisconnecting += new PortDisconnectingEventHandler(SceneObjectComposer_PortDisconnecting);

			sceneObject = new SceneObject();
		}

		/// <summary>
		/// Never vetoes a disconnect, because allowed is always set to true. Only the material port
		/// has a side effect; disconnecting the grid port leaves the current geometry in place.
		/// </summary>
		private void SceneObjectComposer_PortDisconnecting(object source, OutPort portFrom, InPort portTo, out bool allowed)
		{
			allowed = true;
			if (portTo.Name == "inMaterial")
			{
				// Assigns a new Material rather than defaultMaterial. If Execute then finds no
				// input material, the reference check switches the object to defaultMaterial.
				sceneObject.Material = new Material();
			}
		}

		public override void Execute()
		{
			// The grid is reassigned only when the framework reports changed data. An unchanged
			// input leaves the existing geometry reference, and any state the SceneObject built
			// from it, untouched.
			if (!IsDataSame("inUnstrGrid"))
			{
				sceneObject.UnstructuredGrid = (UnstrGrid)GetInput("inUnstrGrid");
			}

			Material m = (Material)GetInput("inMaterial");
			
			// With no material connected or delivered, the object falls back to defaultMaterial,
			// and the assignment is skipped when that instance is already set.
			if (m == null)
			{
				if (sceneObject.Material != defaultMaterial) sceneObject.Material = defaultMaterial;
			}
			else
			{
				// A different material instance is installed immediately. The next line reassigns
				// even the same instance when the port reports changed data, so the Material
				// setter runs again after an upstream edit made in place.
				if (sceneObject.Material != m) sceneObject.Material = m;
				if (!IsDataSame("inMaterial")) sceneObject.Material = m;
			}

			// Publishes the same SceneObject instance on every run, so downstream modules always
			// receive one persistent object whose contents were updated above.
			SetOutput("outSceneObject", sceneObject);
		}

		/// <summary>
		/// Restore module's settings 
		/// </summary>
		/// <param name="config">XML element containing module's settings.</param>
		public override void ReadConfig(XmlElement config)
		{
			// Reads only the children of a Properties element; other top-level children are
			// ignored.
			foreach (XmlElement e1 in config.ChildNodes)
			{
				if (e1.Name == "Properties")
				{
					foreach (XmlElement e in e1.ChildNodes)
					{
						// Each known element overwrites the matching SceneObject setting.
						// Unparsable text falls back to the same value named in that property's
						// DefaultValue attribute, for example PointSize becoming 1 and Render
						// becoming Cells.
						switch (e.Name)
						{
							case "PrefferedVertexAttributes":
								// Vertex attributes and the three attribute names are trimmed
								// before use, so surrounding whitespace in the XML does not alter
								// the stored value.
								sceneObject.PrefferedVertexAttributes = FromString.GetVertexAttribute(e.InnerText.Trim(), VertexAttributes.None);
								break;
							case "ShowSceneObject":
								sceneObject.ShowSceneObject = FromString.GetBool(e.InnerText, true);
								break;
							case "ShowBoundingBox":
								sceneObject.ShowBoundingBox = FromString.GetBool(e.InnerText, false);
								break;
							case "Lighting":
								sceneObject.Lighting = FromString.GetBool(e.InnerText, false);
								break;
							case "Render":
								sceneObject.Render = FromString.GetRenderElements(e.InnerText, RenderElements.Cells);
								break;
							case "FillMode":
								sceneObject.FillMode = FromString.GetFillMode(e.InnerText, Graphics.D3DUT.FillMode.Solid);
								break;
							case "PointSize":
								sceneObject.PointSize = FromString.GetFloat(e.InnerText, 1);
								break;
							case "Cull":
								sceneObject.Cull = FromString.GetCull(e.InnerText, Graphics.D3DUT.Cull.None);
								break;
							case "ShadeMode":
								sceneObject.ShadeMode = FromString.GetShadeMode(e.InnerText, Graphics.D3DUT.ShadeMode.Gouraud);
								break;
							case "NormalizeNormals":
								sceneObject.NormalizeNormals = FromString.GetBool(e.InnerText, true);
								break;
							case "ColorVertex":
								sceneObject.ColorVertex = FromString.GetBool(e.InnerText, true);
								break;
							case "MaterialEnable":
								sceneObject.MaterialEnable = FromString.GetBool(e.InnerText, false);
								break;
							case "SceneObjectName":
								// The name has no DefaultValue attribute and no fallback; an empty
								// element gives an empty name.
								sceneObject.Name = e.InnerText.Trim();
								break;
							case "ColorAttributeName":
								sceneObject.ColorAttributeName = e.InnerText.Trim();
								break;
							case "NormalAttributeName":
								sceneObject.NormalAttributeName = e.InnerText.Trim();
								break;
							case "TextureAttributeName":
								sceneObject.TextureAttributeName = e.InnerText.Trim();
								break;
							default:
								// Unknown element names are only written to debug output, so stray
								// or renamed entries do not stop the rest of the configuration
								// from loading.
								System.Diagnostics.Debug.WriteLine("Unreaded value:" + e.Name + " - " + e.InnerText);
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Make a deep copy of current object.
		/// </summary>
		public override Module DeepCopy()
		{
			// The base copy is taken first and its sceneObject is then replaced with a deep copy.
			// Without this step the copy's properties would forward to the original's SceneObject,
			// and editing one module would change both.
			SceneObjectComposer t = (SceneObjectComposer)base.DeepCopy();
			t.sceneObject = (SceneObject)this.sceneObject.DeepCopy();
			return t;
		}
	}
}
