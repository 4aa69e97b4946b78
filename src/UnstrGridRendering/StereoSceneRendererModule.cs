/*
 * Renders a scene in stereo in one window on top of SceneRendererModule. Execute calls the base's
 * InitializeInput and then takes the camera from inCamera, or makes a new Camera when
 * UseInternalCamera is set. It passes the scene, legends, camera and the shared rendererParameters
 * to a new StereoRenderer, with OnIdle hooked to UpdateInput. The stereo mode is kept only in
 * rendererParameters. It is saved and loaded as a StereoMode element under the Properties element
 * written by the base config.
 */
using System;
using System.ComponentModel;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// Module for stereo rendering of scene in one window (anaglyph or interlaced).
    /// </summary>
    [PortInfo("inScene", "Representation of Scene. Scene is a composition of SceneObjects and Lights.")]
    [PortInfo("inCamera", "Camera settings.")]
    [ModuleInfo("John Doe", "Stereo render (anaglyph, interlaced) using Direct3D interface.", IconName = "SceneRenderer.ico")]
    public class StereoSceneRendererModule : SceneRendererModule
    {
        /// <summary>
        /// How the views of the two eyes are put together.
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// ReadConfig turns the saved name back into a member with Enum.Parse, so renaming a
            /// member stops older configs from loading; Enum.Parse throws on a name it does not
            /// know.
            /// </summary>
            normal,
            anaglyph,
            interlaced_horizontal,
            interlaced_vertical
        }

        /// <summary>
        /// Stereo mode.
        /// </summary>
        [Category("Stereo")]
        [DefaultValue(Mode.normal)]
        [Description("How the views of the two eyes are put together.")]
        public Mode StereoMode
        {
            get
            {
                // Kept in rendererParameters rather than in a field, so the StereoRenderer built
                // in Execute receives the mode through that object.
                return this.rendererParameters.StereoMode;
            }
            set
            {
                this.rendererParameters.StereoMode = value;
            }
        }

        public override void Execute()
        {
            this.InitializeInput();

            if (this.UseInternalCamera == false)
            {
                this.camera = (Camera)this.GetInput("inCamera");
            }
            else
            {
                camera = new Camera();
            }

            renderer = new StereoRenderer(scene, legends, camera, rendererParameters);
            // The handler is attached before Run, so it is in place for the renderer's first idle
            // event.
            renderer.OnIdle += new OnIdleEventHandler(UpdateInput);
            renderer.Run();
        }

        public override void WriteConfig(XmlElement config)
        {
            base.WriteConfig(config);
            XmlElement stereoMode = config.OwnerDocument.CreateElement("StereoMode");
            stereoMode.SetAttribute("type", this.StereoMode.GetType().FullName);
            stereoMode.InnerText = this.StereoMode.ToString();
            // Relies on base.WriteConfig having created a Properties child. Without one, the
            // XmlElement indexer gives null and AppendChild throws.
            config["Properties"].AppendChild(stereoMode);
        }

        public override void ReadConfig(XmlElement config)
        {
            base.ReadConfig(config);
            XmlElement properties = config["Properties"];
            // A missing Properties or StereoMode element leaves the current mode unchanged.
            // Enum.Parse is case-sensitive here, so "Anaglyph" would throw.
            if (properties != null && properties["StereoMode"] != null)
                this.StereoMode = (Mode)Enum.Parse(typeof(Mode), properties["StereoMode"].InnerText);
        }
    }
}
