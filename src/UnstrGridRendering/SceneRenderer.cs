/*
 * Renders the Scene arriving on inScene in a D3DUTRenderer window. Window size, caption,
 * background and camera options are kept in rendererParameters, exposed as properties, and saved
 * to or restored from a Properties XML element. Execute reads the scene, takes the camera either
 * from the inCamera port or from a new Camera, builds a renderer and runs it. The renderer's Idle
 * event pulls inScene again, and an aborted execution stops the renderer. The inCamera property
 * adds or removes the camera port and is coupled to UseInternalCamera, so that an external camera
 * always has a port to come from.
 */
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Graphics.D3DUT;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Renders Scene.
	/// </summary>
	[ModuleInfo("Alex Novotny", "Renders Scene using D3DUT interface.", IconName = "SceneRenderer.ico")]
	[PortInfo("inCamera", "Camera settings.")]
	[PortInfo("inScene", "Representation of Scene. Scene is a composition of SceneObjects and Lights.")]
	public class SceneRenderer : Module
	{
		Scene scene;
		Camera camera;
		/// <summary>
		/// Holds the renderer created by the latest Execute so that the abort handler can stop it;
		/// it stays null until the first run.
		/// </summary>
		D3DUTRenderer renderer;
		D3DUTRendererParameters rendererParameters;
		bool showInCamera;
		#region Renderer parameters (Text, Width, Height, BackgroundColor) [Properties]
		/// <summary>
		/// Caption of the window being opened by renderer.
		/// </summary>
		[Description("Caption of renderer window."), DefaultValue("D3DUTRenderer window")]
		[Category("Output window")]
		public string Text
		{
			get
			{
				return rendererParameters.Text;
			}
			set
			{
				rendererParameters.Text = value;
			}
		}

		/// <summary>
		/// Width of renderer window
		/// </summary>
		[Description("Width of renderer window."), DefaultValue(320)]
		[Category("Output window size")]
		public int Width
		{
			get
			{
				return rendererParameters.Width;
			}
			set
			{
				rendererParameters.Width = value;
			}
		}

		/// <summary>
		/// Height of renderer window
		/// </summary>
		[Category("Output window size"), Description("Height of renderer window."), DefaultValue(240)]
		public int Height
		{
			get
			{
				return rendererParameters.Height;
			}
			set
			{
				rendererParameters.Height = value;
			}
		}

		/// <summary>
		/// Color used as a background color.
		/// </summary>
		[Category("Output window"), Description("Color used as a background color.")]
		public ColorRGBA BackgroundColor
		{
			get
			{
				// Copies the byte channels of the stored Color into a new ColorRGBA on every read,
				// so changing the returned value does not affect the renderer settings until it is
				// assigned back.
				return new ColorRGBA(rendererParameters.BackgroundColor.R, rendererParameters.BackgroundColor.G, rendererParameters.BackgroundColor.B, rendererParameters.BackgroundColor.A);
			}
			set
			{
				// Color.FromArgb takes alpha first. For example, a ColorRGBA with Red 10, Green
				// 20, Blue 30 and Alpha 255 becomes FromArgb(255, 10, 20, 30).
				rendererParameters.BackgroundColor = Color.FromArgb(value.Alpha, value.Red, value.Green, value.Blue);
			}
		}

		/// <summary>
		/// Use internal (D3DUT provided) or external (CameraSource module) camera settings.
		/// </summary>
		[Description("Use internal camera settings (position, fov, projection, etc.) or get these values from external CameraSource module."), Category("Camera")]
		[DefaultValue(true)]
		public bool UseInternalCamera
		{
			get
			{
				return rendererParameters.UseInternalCamera;
			}
			set
			{
				// Turning the internal camera off also shows the camera port through the inCamera
				// setter, so Execute always has an inCamera port to read from when
				// UseInternalCamera is false.
				if (!value) inCamera = true;
				rendererParameters.UseInternalCamera = value;
			}
		}

		/// <summary>
		/// Use internal (D3DUT provided) or extrenal (Keyboard and Mouse module) manipulation.
		/// </summary>
		[DefaultValue(true), Category("Camera")]
		[Description("Use internal navigation thorough the scene or manage movement of objects and scene by yourself using some kind of interactor.")]
		public bool UseInternalVirtualTrackball
		{
			get
			{
				return rendererParameters.UseInternalVirtualTrackball;
			}
			set
			{
				rendererParameters.UseInternalVirtualTrackball = value;
			}
		}

		/// <summary>
		/// show/hide camera port
		/// </summary>
		[DefaultValue(false), Category("Show input port")]
		[Description("Show input port for camera settings.")]
		public bool inCamera
		{
			get
			{
				return showInCamera;
			}
			set
			{
				if (value)
				{
					// The showInCamera check prevents a second inCamera port from being added when
					// true is set repeatedly; the flag itself is updated at the end of the setter.
					if (!showInCamera) AddInPort("inCamera", typeof(Camera), true);
				}
				else
				{
					if (showInCamera) RemoveInPort("inCamera");
					// Hiding the port always forces the internal camera back on. Otherwise Execute
					// would try to read a camera from a port that no longer exists.
					rendererParameters.UseInternalCamera = true;
				}
				showInCamera = value;
			}
		}
		#endregion 

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SceneRenderer()
			: base()
		{
			showInCamera = false;

			// The scene port is the only input at construction; the camera port appears only
			// through the inCamera property.
			AddInPort("inScene", typeof(Scene), true, false);
			
			rendererParameters.Width = 320;
			rendererParameters.Height = 240;
			rendererParameters.Text = "D3DUTRenderer window";
			rendererParameters.BackgroundColor = Color.LightGray;
			rendererParameters.UseInternalCamera = true;
			rendererParameters.UseInternalVirtualTrackball = true;

			// Lets an aborted execution stop the running renderer instead of leaving its window
			// loop active.
			ModuleExecutionAborted += new ModuleExecutionAbortedEventHandler(SceneRenderer_ModuleExecutionAborted);
		}

		void SceneRenderer_ModuleExecutionAborted(object source, bool abortImmediately)
		{
			if (renderer != null) renderer.Stop();
		}

		/// <summary>
		/// Default implementation of Execute method.
		/// </summary>
		public override void Execute()
		{
			// The scene input is refreshed before it is read, and the Idle handler repeats the
			// same refresh while the renderer runs.
			UpdateInput("inScene");
			scene = (Scene)GetInput("inScene");

			// When the internal camera is used, a default Camera is passed to the renderer in
			// place of a port value.
			if (!UseInternalCamera) camera = (Camera)GetInput("inCamera"); else camera = new Camera();

			// A new renderer is built on every Execute from the current scene, camera and
			// parameters, and stored in the field so the abort handler can reach it.
			renderer = new D3DUTRenderer(scene, camera, rendererParameters);
			renderer.Idle += new D3DUTRendererIdleEventHandler(renderer_Idle);
			renderer.Run();
		}

		void renderer_Idle(D3DUTRenderer sender)
		{
			// Refreshes the scene input each time the renderer reports idle, so upstream changes
			// to the scene are pulled in while the window is running.
			UpdateInput("inScene");
		}

		/// <summary>
		/// Save module parameters into given xmlElement.
		/// </summary>
		/// <param name="config"></param>
		public override void WriteConfig(XmlElement config)
		{
			// Each setting is written as a child of Properties, carrying a type attribute and
			// invariant-culture text. The element names match the cases in ReadConfig, so any
			// rename must be made in both places.
			XmlElement properties = config.OwnerDocument.CreateElement("Properties");

				XmlElement text = config.OwnerDocument.CreateElement("Text");
				text.SetAttribute("type", Text.GetType().FullName);
				text.InnerText = Text;
				properties.AppendChild(text);
		
				XmlElement width = config.OwnerDocument.CreateElement("Width");
				width.SetAttribute("type", Width.GetType().FullName);
				width.InnerText = Width.ToString(CultureInfo.InvariantCulture.NumberFormat);
				properties.AppendChild(width);

				XmlElement height = config.OwnerDocument.CreateElement("Height");
				height.SetAttribute("type", Height.GetType().FullName);
				height.InnerText = Height.ToString(CultureInfo.InvariantCulture.NumberFormat);
				properties.AppendChild(height);

				XmlElement bgColor = config.OwnerDocument.CreateElement("BackgroundColor");
				bgColor.SetAttribute("type", BackgroundColor.GetType().FullName);
				// Stored as four space-separated numbers in red, green, blue, alpha order.
				// ReadConfig passes this text to FromString.GetColorRGBA and then to the
				// BackgroundColor setter.
				bgColor.InnerText = BackgroundColor.Red.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + BackgroundColor.Green.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + BackgroundColor.Blue.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + BackgroundColor.Alpha.ToString(CultureInfo.InvariantCulture.NumberFormat);
				properties.AppendChild(bgColor);

				XmlElement useInternalCamera = config.OwnerDocument.CreateElement("UseInternalCamera");
				useInternalCamera.SetAttribute("type", UseInternalVirtualTrackball.GetType().FullName);
				useInternalCamera.InnerText = UseInternalCamera.ToString(CultureInfo.InvariantCulture.NumberFormat);
				properties.AppendChild(useInternalCamera);

				XmlElement useInternalVirtualTrackball = config.OwnerDocument.CreateElement("UseInternalVirtualTrackball");
				useInternalVirtualTrackball.SetAttribute("type", UseInternalVirtualTrackball.GetType().FullName);
				useInternalVirtualTrackball.InnerText = UseInternalVirtualTrackball.ToString(CultureInfo.InvariantCulture.NumberFormat);
				properties.AppendChild(useInternalVirtualTrackball);
		
				// Written last, so on reload it is applied after UseInternalCamera. A saved false
				// here then forces UseInternalCamera back to true through the property setter.
				XmlElement inCamera = config.OwnerDocument.CreateElement("inCamera");
				inCamera.SetAttribute("type", this.inCamera.GetType().FullName);
				inCamera.InnerText = this.inCamera.ToString(CultureInfo.InvariantCulture.NumberFormat);
				properties.AppendChild(inCamera);

			config.AppendChild(properties);
		}

		/// <summary>
		/// Restore module configuration from given xmlElement
		/// </summary>
		/// <param name="config"></param>
		public override void ReadConfig(XmlElement config)
		{
			foreach (XmlElement configElement in config.ChildNodes)
			{
				if (configElement.Name == "Properties")
				{
					foreach (XmlElement e in configElement.ChildNodes)
					{
						switch (e.Name)
						{
							case "Text":
								// Most values are written straight into rendererParameters, so the
								// UseInternalCamera setter's side effect of adding a port does not
								// run during loading.
								rendererParameters.Text = e.InnerText;
								break;
							case "Width":
								// Unparsable sizes fall back to 320 by 240, the same defaults the
								// constructor sets.
								rendererParameters.Width = FromString.GetInt(e.InnerText, 320);
								break;
							case "Height":
								rendererParameters.Height = FromString.GetInt(e.InnerText, 240);
								break;
							case "BackgroundColor":
								BackgroundColor = FromString.GetColorRGBA(e.InnerText);
								break;
							case "UseInternalCamera":
								rendererParameters.UseInternalCamera = FromString.GetBool(e.InnerText, true);
								break;
							case "UseInternalVirtualTrackball":
								rendererParameters.UseInternalVirtualTrackball = FromString.GetBool(e.InnerText, true);
								break;
							case "inCamera":
								// Goes through the property so the camera port is actually added
								// or removed. For example, a config with UseInternalCamera False
								// and inCamera False ends with UseInternalCamera true, because
								// this case runs second.
								this.inCamera = FromString.GetBool(e.InnerText, false);
								break;
							default:
								// Unknown element names only produce debug output, and the
								// remaining settings still load.
								System.Diagnostics.Debug.WriteLine("Unreaded value:" + e.Name + " - " + e.InnerText);
								break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Create deep copy of this module.
		/// </summary>
		/// <returns>Deep copy of this module.</returns>
		public override Module DeepCopy()
		{
			SceneRenderer sr = (SceneRenderer)base.DeepCopy();
			// The parameters are deep-copied so that changing the copy's window or camera settings
			// leaves the original module's settings unchanged.
			sr.rendererParameters = rendererParameters.DeepCopy();

			return sr;
		}
	}
}
