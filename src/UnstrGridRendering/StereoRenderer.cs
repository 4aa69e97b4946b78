/*
 * Extends Renderer with stereoscopic output. In a stereo mode each frame draws the scene twice
 * into two off-screen render-target textures, with the view shifted sideways by plus and minus
 * EyeParalax. An effect loaded from a resource then combines the two images on a full-screen quad
 * as anaglyph or interlaced output, while normal mode defers to the base DrawScene. Textures,
 * shader and quad are created when the rendering loop starts, after the window exists, and device
 * lost and reset events release and recreate the default-pool textures. The Left and Right arrow
 * keys change the eye separation, and a failed shader or texture setup switches back to normal
 * mode.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Jaldefen.Fennonia.UnstrGridRendering;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    class StereoRenderer : Renderer 
    {
        
        Effect effect = null;
        
        /// <summary>
        /// Render-target textures for each eye and their top-level surfaces, which RenderStereo
        /// binds as targets; all are in the default pool and are released on device loss.
        /// </summary>
        Texture renderLeft;
        Texture renderRight;
        Surface left;
        Surface right;
        /// <summary>
        /// Four-vertex full-screen quad in the managed pool, so it survives device resets and is
        /// built only once.
        /// </summary>
        VertexBuffer screenQuad = null;
        float paralaxstep;

        public StereoRenderer(Scene scene, UniformDataArray legends, Camera camera, RendererParameters rendererParameters)
            : base(scene, legends, camera, rendererParameters)
        {
            
            this.WindowCreated+=new WindowCreatedEventHandler(StereoRenderer_WindowCreated);
            this.RenderingLoopStart+=new RenderingStartEventHandler(StereoRenderer_RenderingLoopStart);
            paralaxstep=rendererParameters.EyeParalax*0.1f;
            // The requested parallax is replaced by 1% of the scene's X extent: a scene spanning X
            // from -5 to 5 gets EyeParalax 0.1.
            _rParams.EyeParalax = 0.01f * (float)Math.Abs(this.scene.MaxPoint.X - this.scene.MinPoint.X);
        }

        /// <summary>
        /// Resources are created here rather than in the constructor because InitTextures and
        /// InitShader read the window's size and location.
        /// </summary>
        void StereoRenderer_RenderingLoopStart()
        {
            RenderStereoShader();
        }
        void StereoRenderer_WindowCreated()
        {
            this._window.KeyDown += new KeyEventHandler(form_KeyDown);
            this._window.ResizeEnd += new EventHandler(form_Resize);
        }

        protected override void DrawScene(Device device)
        {
            if (_rParams.StereoMode == StereoSceneRendererModule.Mode.normal)
            {
                base.DrawScene(device);
            }
            else
            {
                RenderStereo(device);
            }
        }

        /// <summary>
        /// shift is applied as an X translation after the camera's view matrix, so it moves the
        /// scene sideways in view space; RenderStereo passes +EyeParalax for the left target and
        /// -EyeParalax for the right.
        /// </summary>
        protected void DrawStereoScene(Device device, float shift)
        {
            camera.SetCamera(device);
            device.Transform.View = (camera.ViewMatrix * Matrix.Translation(shift, 0, 0));
            scene.Draw(device);
        }

        void RenderStereo(Device device)
        {
            device.BeginScene();

            Surface oldRT = null;
            try
            {

                // The current render target is saved so the composite pass can draw to it again.
                oldRT = device.GetRenderTarget(0);

                device.SetRenderTarget(0, this.left);

                device.Clear(ClearFlags.ZBuffer | ClearFlags.Target, _rParams.BackgroundColor, 1.0f, 0);
                DrawStereoScene(device, _rParams.EyeParalax);
                
                device.SetRenderTarget(0, this.right);

                device.Clear(ClearFlags.ZBuffer | ClearFlags.Target, _rParams.BackgroundColor, 1.0f, 0);
                DrawStereoScene(device, -_rParams.EyeParalax);

                device.SetRenderTarget(0, oldRT);
                // The surface reference returned by GetRenderTarget is released once that target
                // is restored.
                oldRT.Dispose();
            }
            catch (DeviceLostException)
            {
                // On device loss the eye images are abandoned for this frame and the saved surface
                // is released; execution still continues to the composite below.
                if (oldRT != null && !oldRT.Disposed)
                {
                    oldRT.Dispose();
                }
            }

            // Both eye textures and the window's screen position are passed to the effect every
            // frame, and CommitChanges applies them before drawing.
            effect.Technique = "Stereo";

            effect.SetValue("left", this.renderLeft);
            effect.SetValue("right", this.renderRight);
            effect.SetValue("xPosition", _window.Location.X);
            effect.SetValue("yPosition", _window.Location.Y);
            effect.CommitChanges();

            // Only depth is cleared because the quad covers the whole target.
            device.Clear(ClearFlags.ZBuffer, _rParams.BackgroundColor, 1.0f, 0);

            effect.Begin(FX.None);
            // The pass index selects the combination: 0 for anaglyph, 1 for vertical interlacing
            // and 2 for horizontal interlacing.
            switch (_rParams.StereoMode)
            {
                case StereoSceneRendererModule.Mode.anaglyph:
                    effect.BeginPass(0);
                    break;
                case StereoSceneRendererModule.Mode.interlaced_horizontal:
                    effect.BeginPass(2);
                    break;
                case StereoSceneRendererModule.Mode.interlaced_vertical:
                    effect.BeginPass(1);
                    break;
            }
            device.SetStreamSource(0, screenQuad, 0);
            device.VertexFormat = CustomVertex.PositionTextured.Format;
            // The four-vertex strip yields two triangles that cover the screen.
            device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
            effect.EndPass();
            effect.End();

            // The FPS line and info text are drawn over the composite before EndScene.
            font.Draw(("FPS: " + fpsCounter.GetFPS().ToString()));
            font.Draw(infoStr);
            device.EndScene();
        }

        void RenderStereoShader()
        {
            // Textures, then shader, then quad are created, and the device event handlers are
            // attached only after these resources exist.
            this.InitTextures();
            this.InitShader();
            this.InitBuffer();

            this._runtime.Device.DeviceReset += new EventHandler(Device_DeviceReset);
            this._runtime.Device.DeviceLost += new EventHandler(Device_DeviceLost);
        }

        void form_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Left:
                    // Each press moves the parallax by 0.5% of the X extent, half the starting
                    // value: for X from -5 to 5 that is 0.05 per press.
                    _rParams.EyeParalax -= 0.005f * (float)Math.Abs(this.scene.MaxPoint.X - this.scene.MinPoint.X);
                    break;
                case Keys.Right:
                    _rParams.EyeParalax += 0.005f * (float)Math.Abs(this.scene.MaxPoint.X - this.scene.MinPoint.X);
                    break;
                default: return;
            }
        }

        void form_Resize(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Default-pool textures and surfaces have to be released before the device can reset, and
        /// the effect is told about the loss as well.
        /// </summary>
        private void Device_DeviceLost(object sender, EventArgs e)
        {
            if (renderLeft != null && !renderLeft.Disposed)
            {
                renderLeft.Dispose();
            }
            if (renderRight != null && !renderRight.Disposed)
            {
                renderRight.Dispose();
            }
            if (right != null && !right.Disposed)
            {
                right.Dispose();
            }
            if (left != null && !left.Disposed)
            {
                left.Dispose();
            }

            effect.OnLostDevice();
        }

        /// <summary>
        /// Only the textures are rebuilt; the managed-pool quad survives, and the effect restores
        /// its own state through OnResetDevice.
        /// </summary>
        private void Device_DeviceReset(object sender, EventArgs e)
        {
            this.InitTextures();

            effect.OnResetDevice();
        }

        private void InitShader()
        {
            try
            {
                string shaderCode = StereoRendererResource.stereo;
                this.effect = Effect.FromString(this._runtime.Device, shaderCode, null, null, ShaderFlags.None, null);
                this.effect.Technique = "Stereo";
                this.effect.SetValue("xPosition", _window.Location.X);
                this.effect.SetValue("yPosition", _window.Location.Y);
            }
            catch (System.Exception)
            {
                // A missing or invalid effect leaves stereo disabled instead of failing the
                // renderer.
                System.Windows.Forms.MessageBox.Show("stereo effect failed to load");
                _rParams.StereoMode = StereoSceneRendererModule.Mode.normal;
                return;
            }
        }

        bool InitTextures()
        {
            try
            {
                // Previous textures are released before they are reallocated, so a reset does not
                // keep the old ones alive.
                if (this.renderLeft != null && !this.renderLeft.Disposed)
                {
                    this.renderLeft.Dispose();
                }
                if (renderRight != null && !renderRight.Disposed)
                {
                    this.renderRight.Dispose();
                }

                this.renderLeft = null;
                this.renderRight = null;
                
                Size size = this._window.ClientSize;

                // Both eye targets take the window's current client size.
                this.renderLeft = new Texture(_runtime.Device, size.Width, size.Height, 1, Usage.RenderTarget, Format.X8R8G8B8, Pool.Default);
                this.renderRight = new Texture(_runtime.Device, size.Width, size.Height, 1, Usage.RenderTarget, Format.X8R8G8B8, Pool.Default);

                this.left = this.renderLeft.GetSurfaceLevel(0);
                this.right = this.renderRight.GetSurfaceLevel(0);
                return true;
            }
            catch
            {
                // Any creation failure falls back to normal mode, so DrawScene stops taking the
                // stereo path.
                _rParams.StereoMode = StereoSceneRendererModule.Mode.normal;
                return false;
            }
        }

        private void InitBuffer()
        {
            this.screenQuad = new VertexBuffer(typeof(CustomVertex.PositionTextured),
               4, _runtime.Device, Usage.WriteOnly, CustomVertex.PositionTextured.Format, Pool.Managed);
            // The vertices are the corners of the -1..1 square at z 1, in triangle-strip order,
            // with V flipped relative to Y so that y = 1 samples V = 0.
            CustomVertex.PositionTextured[] verts = (CustomVertex.PositionTextured[])screenQuad.Lock(0, 0);

            verts[0].Position = new Vector3(-1.0f, -1.0f, 1.0f);
            verts[0].Tu = 0.0f;
            verts[0].Tv = 1.0f;

            verts[1].Position = new Vector3(-1.0f, 1.0f, 1.0f);
            verts[1].Tu = 0.0f;
            verts[1].Tv = 0.0f;

            verts[2].Position = new Vector3(1.0f, -1.0f, 1.0f);
            verts[2].Tu = 1.0f;
            verts[2].Tv = 1.0f;

            verts[3].Position = new Vector3(1.0f, 1.0f, 1.0f);
            verts[3].Tu = 1.0f;
            verts[3].Tv = 0.0f;
            screenQuad.Unlock();
        }
    }
}
