/*
 * A dataflow module that shows a scene in a Direct3D window. Its properties edit a single
 * RendererParameters value; Execute reads the scene (and, if wired, legends and an external
 * camera) from input ports, builds a Renderer with those parameters and runs it. While the
 * renderer runs, its idle event calls UpdateInput. That method refreshes the scene, applies an
 * incoming frame number, re-reads changed legends and makes one attempt to publish the picker.
 * Port connection events keep the frameIn and showLegend flags matched to the wired optional
 * inputs. WriteConfig and ReadConfig store the settings under a Properties element, and DeepCopy
 * gives each copy its own parameter set.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;
using System.IO;
using System.Xml;
using System.Globalization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// Module for rendering scene.
    /// </summary>
    /// <inPortInfo portName="inCamera">
    /// Camera settings.
    /// </inPortInfo>//Camera
    /// <inPortInfo portName="inScene">
    /// Representation of Scene. Scene is a composition of SceneObjects and Lights.
    /// </inPortInfo>//Scene

    [PortInfo("inCamera", "Camera settings.")]
    [PortInfo("inScene", "Representation of Scene. Scene is a composition of SceneObjects and Lights.")]

    public class SceneRendererModule : Module
    {

        //parameters with default value
        public const int InitialWindowWidth = 400;
        /// <summary>
        /// The window size constants serve as constructor defaults and as the fallback values
        /// passed when ReadConfig parses a stored size.
        /// </summary>
        public const int InitialWindowHeight = 300;
        /// <summary>
        /// Default SavetextureFPS, also passed as the fallback when a stored value is parsed.
        /// </summary>
        public const int SaverFramerate = 25;

        protected Scene scene;
        protected Camera camera;
        protected UniformDataArray legends;
         /// <summary>
         /// Set while the frameNumber port is connected; UpdateInput then copies that port's value
         /// into scene.Frame.
         /// </summary>
         protected bool frameIn;
         /// <summary>
         /// Records whether the inCamera port currently exists, so the inCamera setter adds or
         /// removes the port only on an actual change.
         /// </summary>
         protected bool showInCamera;
         /// <summary>
         /// Set while inLegendArray is connected; legends are read only when this is true.
         /// </summary>
         protected bool showLegend;
         /// <summary>
         /// Renderer built anew by each Execute; null before the first run.
         /// </summary>
         protected AdvancedRenderer renderer;
        /// <summary>
        /// Holds all window and camera settings. The properties below only forward to its fields,
        /// and this value is handed to the renderer in Execute.
        /// </summary>
        protected RendererParameters rendererParameters;
        /// <summary>
        /// Cleared by Execute and set by the first UpdateInput call, so the picker output is tried
        /// once per run.
        /// </summary>
        private bool pickerSetToOutput;


        /// <summary>
        /// Where to save recorded animation
        /// </summary>
        [Description("Where to save recorded animation")]
        [Category("Output window")]
        public string Path
        {
            get
            {
                return this.rendererParameters.PathSaveto;
            }
            set
            {
                this.rendererParameters.PathSaveto = value;
            }
        }


        /// <summary>
        /// Screen, if more than one are present.
        /// </summary>
        [Category("Monitor")]
        [DefaultValue(ScreenTarget.Primary)]
        [Description("Define which monitor used for fullscreen scene")]
        public ScreenTarget Screen
        {
            get
            {
                return this.rendererParameters.Screen;
            }

            set
            {

                this.rendererParameters.Screen = value;

            }
        }


        /// <summary>
        /// Caption of renderer window.
        /// </summary>
        [Description("Caption of renderer window.")]
        [DefaultValue("Renderer window")]
        [Category("Output window")]
        public string Text
        {
            get
            {
                return this.rendererParameters.Text;
            }
            set
            {
                this.rendererParameters.Text = value;
            }
        }

        /// <summary>
        /// Width of renderer window.
        /// </summary>
        [Description("Width of renderer window.")]
        [Category("Output window size")]
        [DefaultValue(InitialWindowWidth)]
        public int Width
        {
            get
            {

                return this.rendererParameters.Width;
            }
            set
            {

                this.rendererParameters.Width = value;

            }
        }

        /// <summary>
        /// Height of renderer window.
        /// </summary>
        [Description("Height of renderer window.")]
        [Category("Output window size")]
        [DefaultValue(InitialWindowHeight)]
        public int Height
        {
            get
            {
                return this.rendererParameters.Height;
            }
            set
            {
                this.rendererParameters.Height = value;

            }
        }

        /// <summary>
        /// Color used as a background color.
        /// </summary>
        [Description("Color used as a background color.")]
        [Category("Output window")]
        public ColorRGBA BackgroundColor
        {
            get
            {
                // Converts between System.Drawing.Color and ColorRGBA one component at a time; the
                // getter builds a new ColorRGBA on each read.
                return new ColorRGBA(this.rendererParameters.BackgroundColor.R, this.rendererParameters.BackgroundColor.G, this.rendererParameters.BackgroundColor.B, this.rendererParameters.BackgroundColor.A);
            }
            set
            {
                this.rendererParameters.BackgroundColor = Color.FromArgb(value.Alpha, value.Red, value.Green, value.Blue);

            }
        }

        [Description("Use internal camera settings (position, fov, projection, etc.) or get these values from external CameraSource module.")]
        [Category("Camera")]
        [DefaultValue(true)]
        public bool UseInternalCamera
        {
            get
            {
                return this.rendererParameters.UseInternalCamera;
            }
            set
            {
                // Turning the internal camera off also shows the inCamera port, which Execute then
                // reads; turning it on leaves the port as it is.
                if (value == false)
                    inCamera = true;
                this.rendererParameters.UseInternalCamera = value;
            }
        }

        /// <summary>
        /// Use internal navigation thorough the scene or manage movement of objects and scene by yourself using some kind of interactor.
        /// </summary>
        [Description("Use internal navigation thorough the scene or manage movement of objects and scene by yourself using some kind of interactor.")]
        [Category("Camera")]
        [DefaultValue(true)]
        public bool UseInternalVirtualTrackball
        {
            get
            {
                return this.rendererParameters.UseInternalVirtualTrackball;
            }
            set
            {
                this.rendererParameters.UseInternalVirtualTrackball = value;

            }
        }

        /// <summary>
        /// SaveToTextureFPS
        /// </summary>
        [Category("Render to texture")]
        [Description("SaveToTextureFPS")]
        public int SaveToTextureFPS
        {
            get
            {
                return this.rendererParameters.SavetextureFPS;
            }
            set
            {
                this.rendererParameters.SavetextureFPS = value;              

            }
        }

        /// <summary>
        /// Show or hide picker output port
        /// </summary>
        [Category("Show output port")]
        [DefaultValue(false)]
        [Description("Show output port for picker.")]
        public bool OutPicker
        {
            get
            {
                return this.rendererParameters.PickerEnabled;
            }
            set
            {
                this.rendererParameters.PickerEnabled = value;
                // The outPicker port appears or disappears with the flag; UpdateInput writes the
                // picker to it only while the flag is set.
                if(this.rendererParameters.PickerEnabled)
                    this.AddOutPort("outPicker", typeof(BasePicker), false);
                else
                    this.RemoveOutPort("outPicker");
            }
        }



        /// <summary>
        /// Show or hide camera settings input port
        /// </summary>
        [DefaultValue(false)]
        [Description("Show input port for camera settings.")]
        [Category("Show input port")]
        public bool inCamera
        {
            get
            {
                return this.showInCamera;
            }
            set
            {
                // Asking to show a port that is already shown, or to hide one that is already
                // hidden, changes no ports.
                if (value == true)
                {
                    if (this.showInCamera == false)
                        this.AddInPort("inCamera", typeof(Camera), true);
                }
                else
                {
                    if (this.showInCamera == true)
                        this.RemoveInPort("inCamera");
                    // Hiding the port forces the internal camera, so UseInternalCamera is never
                    // false without an inCamera port; this mirrors the UseInternalCamera setter.
                    this.rendererParameters.UseInternalCamera = true;
                }
                this.showInCamera = value;
            }
        }


        /// <summary>
        /// Default constructor.
        /// </summary>
        public SceneRendererModule()
        {
            this.showInCamera = false;

            // inScene, frameNumber and inLegendArray are created here; inCamera and outPicker are
            // added only by property setters or ReadConfig.
            this.AddInPort("inScene", typeof(Scene), true, false);


            this.AddInPort("frameNumber", typeof(Integer), false, false);
            this.AddInPort("inLegendArray", typeof(UniformDataArray), false, false);

            // The default save folder is an MVE subfolder of the user's Personal folder, and the
            // path ends with a directory separator.
            this.rendererParameters.PathSaveto = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "MVE") + System.IO.Path.DirectorySeparatorChar;
            this.rendererParameters.PickerEnabled = false;
            this.rendererParameters.Screen = ScreenTarget.Primary;
            this.rendererParameters.StereoMode = StereoSceneRendererModule.Mode.normal;
            this.rendererParameters.BackgroundColor = Color.Black;
            this.rendererParameters.UseInternalCamera = true;
            this.rendererParameters.UseInternalVirtualTrackball = true;
            this.rendererParameters.Text = "Renderer window";
            this.rendererParameters.Width = SceneRendererModule.InitialWindowWidth;
            this.rendererParameters.Height = SceneRendererModule.InitialWindowHeight;

            //default saving framerate
            this.rendererParameters.SavetextureFPS = SceneRendererModule.SaverFramerate;

            pickerSetToOutput = false;
            frameIn = false;
            showLegend = false;

            // The abort handler stops a running renderer; the connect and disconnect handlers
            // drive frameIn and showLegend.
            this.ModuleExecutionAborted += new ModuleExecutionAbortedEventHandler(SceneRendererModule_ModuleExecutionAborted);
             this.PortConnected += new PortConnectedEventHandler(SceneRendererModule_PortConnected);
            this.PortDisconnected += new PortDisconnectedEventHandler(SceneRendererModule_PortDisconnected);
         }

        private void SceneRendererModule_PortDisconnected(object source, OutPort portFrom, InPort portTo)
        {
            // Only the frameNumber and inLegendArray ports affect these flags; any other port
            // leaves them unchanged.
            if (portTo.Name == "frameNumber")
            {
                this.frameIn = false;
            }
            if (portTo.Name == "inLegendArray")
            {
                this.showLegend = false;
            }
            
        }

        private void SceneRendererModule_PortConnected(object source, OutPort portFrom, InPort portTo)
        {
            if (portTo.Name == "frameNumber")
            {
                this.frameIn = true;
            }
             if (portTo.Name == "inLegendArray")
            {
                this.showLegend = true;
            }
        }


        private void SceneRendererModule_ModuleExecutionAborted(object source, bool abortImmediately)
        {
            if (this.renderer != null)
            {
                // Requests a stop, then blocks this thread for 10 ms; if no renderer has been
                // created yet, nothing happens.
                this.renderer.StopRendering();
                System.Threading.Thread.Sleep(10);
            }
        }

        public override void Execute()
        {
            // Cleared so the picker of the new renderer is tried on its first idle call.
            this.pickerSetToOutput = false;

            this.InitializeInput();

            // An external camera comes from the inCamera port, which the UseInternalCamera setter
            // ensures exists; otherwise a default Camera is created for each run.
            if (this.UseInternalCamera == false)
            {
                this.camera = (Camera)this.GetInput("inCamera");
            }
            else
            {
                this.camera = new Camera();
            }

            // InitializeInput must run first so scene and legends are loaded; the renderer
            // receives the same rendererParameters that the properties edit.
            this.renderer = new Renderer(this.scene, legends, this.camera, rendererParameters);
            // UpdateInput runs on each renderer idle, keeping the scene, frame and legends current
            // while the window is open.
            this.renderer.OnIdle += new OnIdleEventHandler(UpdateInput);

            this.renderer.Run();
        }

        protected void InitializeInput()
        {
            // The scene is always read. Legends are read only when their port is connected;
            // otherwise the field keeps its earlier value, which may be null.
            this.UpdateInput("inScene");
            this.scene = (Scene)this.GetInput("inScene");
            if (showLegend == true)
            {
                this.UpdateInput("inLegendArray");
                this.legends = (UniformDataArray)this.GetInput("inLegendArray");

            }

        }

        protected void UpdateInput()
        {
            // Only an update of inScene is requested here; the scene reference obtained in
            // InitializeInput is kept.
            this.UpdateInput("inScene");
            if (this.frameIn == true)
            {
                this.UpdateInput("frameNumber");
                // The frame number arrives as an Integer and is cast to int before it is set on
                // the scene.
                this.scene.Frame = (int)((Integer)this.GetInput("frameNumber"));
            }
            // Legends are re-read only when their port is connected and its data has changed since
            // the last read.
            if (showLegend == true && !this.IsDataSame("inLegendArray"))
            {
                this.UpdateInput("inLegendArray");
                this.legends = (UniformDataArray)this.GetInput("inLegendArray");
            }

            // The flag is set after the first check whatever its outcome, so a picker that is null
            // on the first idle call is not published later in this run.
            if (pickerSetToOutput == false)
            {
                if (renderer.Picker != null)
                    if (rendererParameters.PickerEnabled)
                    {
                        this.SetOutput("outPicker", renderer.Picker);
                    }
                pickerSetToOutput = true;

            }

        }

        public override void WriteConfig(System.Xml.XmlElement config)
        {
            // Each setting becomes one child of Properties with a type attribute naming the
            // value's .NET type. Numbers use the invariant culture, so the text does not depend on
            // the current locale.
            XmlElement properties = config.OwnerDocument.CreateElement("Properties");

            XmlElement text = config.OwnerDocument.CreateElement("Text");
            text.SetAttribute("type", this.Text.GetType().FullName);
            text.InnerText = this.Text;
            properties.AppendChild(text);

            XmlElement width = config.OwnerDocument.CreateElement("Width");
            width.SetAttribute("type", this.Width.GetType().FullName);
            width.InnerText = Width.ToString(CultureInfo.InvariantCulture.NumberFormat);
            properties.AppendChild(width);

            XmlElement height = config.OwnerDocument.CreateElement("Height");
            height.SetAttribute("type", this.Height.GetType().FullName);
            height.InnerText = Height.ToString(CultureInfo.InvariantCulture.NumberFormat);
            properties.AppendChild(height);

            XmlElement backgroundColor = config.OwnerDocument.CreateElement("BackgroundColor");
            backgroundColor.SetAttribute("type", this.BackgroundColor.GetType().FullName);
            // The colour is stored as four space-separated components in red, green, blue, alpha
            // order.
            backgroundColor.InnerText = this.BackgroundColor.Red.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + this.BackgroundColor.Green.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + this.BackgroundColor.Blue.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + this.BackgroundColor.Alpha.ToString(CultureInfo.InvariantCulture.NumberFormat);
            properties.AppendChild(backgroundColor);

            XmlElement useInternalCamera = config.OwnerDocument.CreateElement("UseInternalCamera");
            useInternalCamera.SetAttribute("type", this.UseInternalVirtualTrackball.GetType().FullName);
            useInternalCamera.InnerText = this.UseInternalCamera.ToString(CultureInfo.InvariantCulture.NumberFormat);
            properties.AppendChild(useInternalCamera);

            XmlElement useInternalVirtualTrackball = config.OwnerDocument.CreateElement("UseInternalVirtualTrackball");
            useInternalVirtualTrackball.SetAttribute("type", this.UseInternalVirtualTrackball.GetType().FullName);
            useInternalVirtualTrackball.InnerText = this.UseInternalVirtualTrackball.ToString(CultureInfo.InvariantCulture.NumberFormat);
            properties.AppendChild(useInternalVirtualTrackball);

            XmlElement IncameraOpened = config.OwnerDocument.CreateElement("inCamera");
            IncameraOpened.SetAttribute("type", this.inCamera.GetType().FullName);
            IncameraOpened.InnerText = this.inCamera.ToString(CultureInfo.InvariantCulture.NumberFormat);
            properties.AppendChild(IncameraOpened);

            XmlElement Screen = config.OwnerDocument.CreateElement("Screen");
            Screen.SetAttribute("type", this.rendererParameters.Screen.GetType().FullName);
            Screen.InnerText = this.rendererParameters.Screen.ToString();
            properties.AppendChild(Screen);

            XmlElement PickerEnabled = config.OwnerDocument.CreateElement("PickerEnabled");
            PickerEnabled.SetAttribute("type", this.rendererParameters.PickerEnabled.GetType().FullName);
            PickerEnabled.InnerText = this.rendererParameters.PickerEnabled.ToString();
            properties.AppendChild(PickerEnabled);

            XmlElement savetextureFps = config.OwnerDocument.CreateElement("SavetextureFPS");
            savetextureFps.SetAttribute("type", this.rendererParameters.SavetextureFPS.GetType().FullName);
            savetextureFps.InnerText = this.rendererParameters.SavetextureFPS.ToString();
            properties.AppendChild(savetextureFps);

            XmlElement pathSaveto = config.OwnerDocument.CreateElement("PathSaveto");
            pathSaveto.SetAttribute("type", this.Path.GetType().FullName);
            pathSaveto.InnerText = this.Path;
            properties.AppendChild(pathSaveto);
            
            // Properties is attached to config only after all of its children are built.
            config.AppendChild(properties);

        }

        public override void ReadConfig(System.Xml.XmlElement config)
        {
            // Only a Properties child is read; other children and unknown property names are
            // ignored.
            foreach (XmlElement n in config.ChildNodes)
            {
                switch (n.Name)
                {
                    case "Properties":
                        foreach (XmlElement node in n.ChildNodes)
                        {

                            switch (node.Name)
                            {
                                case "Text":
                                    this.rendererParameters.Text = node.InnerText;
                                    break;
                                case "Width":
                                    // Width and Height pass the initial window size as the
                                    // fallback argument to FromString.GetInt.
                                    this.rendererParameters.Width = FromString.GetInt(node.InnerText, InitialWindowWidth);
                                    break;
                                case "Height":
                                    this.rendererParameters.Height = FromString.GetInt(node.InnerText, InitialWindowHeight);
                                    break;
                                case "BackgroundColor":
                                    // Goes through the BackgroundColor property, which converts
                                    // the ColorRGBA into a System.Drawing.Color.
                                    this.BackgroundColor = FromString.GetColorRGBA(node.InnerText);
                                    break;
                                case "UseInternalCamera":
                                    // Set on the parameters directly, so unlike the property this
                                    // does not add the inCamera port; that port comes from the
                                    // inCamera element.
                                    this.rendererParameters.UseInternalCamera = FromString.GetBool(node.InnerText, true);
                                    break;
                                case "UseInternalVirtualTrackball":
                                    this.rendererParameters.UseInternalVirtualTrackball = FromString.GetBool(node.InnerText, true);
                                    break;
                                case "inCamera":
                                    // Uses the property, so the port is added or removed. When the
                                    // value is false it also forces UseInternalCamera to true,
                                    // overriding any UseInternalCamera value read earlier.
                                    this.inCamera = FromString.GetBool(node.InnerText, false);
                                    break;
                                case "PathSaveto":
                                    this.rendererParameters.PathSaveto = node.InnerText;
                                    break;
                                case "PickerEnabled":
                                    // Passes true as the fallback. When enabled, the outPicker
                                    // port is added here directly rather than through OutPicker.
                                    this.rendererParameters.PickerEnabled = FromString.GetBool(node.InnerText, true);
                                    if (this.rendererParameters.PickerEnabled)
                                        this.AddOutPort("outPicker", typeof(BasePicker), false);
                                    break;
                                case "Screen":
                                    // Enum.Parse throws if the text is not a ScreenTarget name.
                                    this.rendererParameters.Screen = (ScreenTarget)Enum.Parse(typeof(ScreenTarget), node.InnerText);
                                    break;
                                case "SavetextureFPS":
                                    this.rendererParameters.SavetextureFPS = FromString.GetInt(node.InnerText, SaverFramerate);
                                    break;

                            }
                        }
                        break;
                }
            }

        }

        public override Module DeepCopy()
        {
            // base.DeepCopy makes the copy; its rendererParameters is then replaced with
            // this.rendererParameters.DeepCopy(), so each module edits its own parameter set.
            SceneRendererModule m = (SceneRendererModule)base.DeepCopy();
            m.rendererParameters = this.rendererParameters.DeepCopy();
            return m;
        }
    }
}
