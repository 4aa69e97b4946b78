/*
 * A SceneRendererModule variant that runs a StereoWallRenderer instead of the plain Renderer. It
 * reuses the inherited ports, parameters, configuration handling and UpdateInput; only Execute and
 * DeepCopy are overridden.
 */
using Jaldefen.Fennonia.Core;
using Microsoft.DirectX.Direct3D;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// Module for StereoWallScene rendering.
    /// </summary>
    [PortInfo("inScene", "Representation of Scene. Scene is a composition of SceneObjects and Lights.")]
    [PortInfo("inCamera", "Camera settings.")]
    [ModuleInfo("John Doe", "Stereo wall render using Direct3D interface.", IconName = "SceneRenderer.ico")]
    internal class StereoWallRendererModule : SceneRendererModule
    {

        /// <summary>
        /// Default constructor.
        /// </summary>
        public StereoWallRendererModule()
        {
            
        }


        /// <summary>
        /// Follows the base steps: load the inputs, take the external camera or a new one, build
        /// the stereo renderer, hook UpdateInput to idle, then run.
        /// </summary>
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

            renderer = new StereoWallRenderer(scene,legends, camera, rendererParameters);
            renderer.OnIdle += new OnIdleEventHandler(UpdateInput);
            renderer.Run();
        }



        public override Module DeepCopy()
        {
            // The base override already replaces the parameters; this assigns one more fresh deep
            // copy.
            StereoWallRendererModule m = (StereoWallRendererModule)base.DeepCopy();
            m.rendererParameters = this.rendererParameters.DeepCopy();
            return m;
        }
    }
}
