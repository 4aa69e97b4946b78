/*
 * Drives an interactive Direct3D view of a scene on top of AdvancedRenderer. The base class raises
 * WindowCreated, RenderingLoopStart and RenderingLoopEnd, and calls UpdateScene and then
 * DrawScene, which this class fills in. When the window is created, keyboard handlers are hooked,
 * plus mouse handlers if the internal virtual trackball is on; those mouse handlers turn drags and
 * wheel turns into camera position updates. The text font exists only between loop start and loop
 * end, because it is tied to the runtime device. The mouse fields and cameraDistance are shared by
 * the handlers and passed together to CameraWrapper.UpdatePosition.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    public class Renderer : AdvancedRenderer
    {
        protected SceneWrapper scene;
        protected CameraWrapper camera;
        
        /// <summary>
        /// Zoom value passed to the camera. It starts at 1.0, is scaled by the mouse wheel and is
        /// kept at 0 or above.
        /// </summary>
        protected float cameraDistance;
        
        protected FontWrapper font;
        /// <summary>
        /// Help text drawn by the font. It is built once in the constructor, so it reflects the
        /// trackball setting at construction time.
        /// </summary>
        protected string infoStr;
        
        private const string INFO_BASE = 
              "\n[Esc] - close"
            + "\n[F1] - show/hide this help"
            + "\n[F] - fullscreen/windowed mode"
            + "\n[R] - render to texture"
            + "\n[S] - take snapshot\n";
            

        private const string INFO_ADVANCE =
             "[mouse wheel] - zoom in/out\n[leftMouseButton] & mouseMove - rotate the scene\n";

        protected FPSCounter fpsCounter;


        /// <summary>
        /// Accumulated drag offsets sent to the camera. mouseY is wrapped into 0..360 before each
        /// drag step uses it.
        /// </summary>
        private int mouseX;
        private int mouseY;
        /// <summary>
        /// Pointer position at the previous drag event, so each move applies only the change since
        /// then.
        /// </summary>
        private int startX;
        private int startY;
        /// <summary>
        /// True from a left-button MouseDown until the matching MouseUp.
        /// </summary>
        private bool mouseCapture;

        public Renderer(Scene scene,UniformDataArray legends, Camera camera, RendererParameters rendererParameters)
            :base(camera,legends,rendererParameters)
        {
            this.mouseCapture = false;
            this.cameraDistance = 1.0f;
            
            // The mouse help lines are added only when the trackball is used, matching the
            // handlers hooked in Renderer_WindowCreated.
            this.infoStr = INFO_BASE + (_rParams.UseInternalVirtualTrackball ? INFO_ADVANCE : string.Empty);
            
            this.scene = new SceneWrapper(scene);
            this.camera = new CameraWrapper(camera,this.scene, rendererParameters);

            this.fpsCounter = new FPSCounter();

            
            this.WindowCreated += new WindowCreatedEventHandler(Renderer_WindowCreated);
            this.RenderingLoopStart += new RenderingStartEventHandler(Renderer_RenderingLoopStart);
            this.RenderingLoopEnd += new RenderingEndEventHandler(Renderer_RenderingLoopEnd);
        }

        private void Renderer_WindowCreated()
        {
            if (_rParams.UseInternalVirtualTrackball)
            {
                this._window.MouseMove += new System.Windows.Forms.MouseEventHandler(this.renderer_MouseMove);
                this._window.MouseDown += new System.Windows.Forms.MouseEventHandler(this.renderer_MouseDown);
                this._window.MouseWheel += new System.Windows.Forms.MouseEventHandler(this._window_MouseWheel);
                this._window.MouseUp += new System.Windows.Forms.MouseEventHandler(this.renderer_MouseUp);
            }

            this._window.KeyDown += new System.Windows.Forms.KeyEventHandler(this.renderer_KeyDown);
        }

        private void Renderer_RenderingLoopStart()
        {
            // The font depends on the device, so it is created each time the loop starts, and it
            // starts disabled until F1 toggles it.
            this.font = new FontWrapper(this._runtime.Device);
            this.font.Enable = false;
        }

        private void Renderer_RenderingLoopEnd()
        {
            // The null check covers a loop end with no font created; nulling the field makes a
            // later F1 press do nothing.
            if (this.font != null)
                this.font.Dispose();
            this.font = null;
        }

        /// <summary>
        /// Per-frame state step, run before DrawScene: count the frame, update the scene data, then
        /// fit the camera to the current render size.
        /// </summary>
        protected override void UpdateScene(Device device)
        {
            this.fpsCounter.Update();

            this.scene.Update(device);

            this.camera.Update(this._runtime.Size);
        }


        protected override void DrawScene(Device device)
        {
            // Camera matrices are set before clearing and drawing, so this frame is drawn with the
            // current view; the depth buffer is cleared to 1.0.
            this.camera.SetCamera(device);
            device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, this._rParams.BackgroundColor, 1.0f, 0);

            device.BeginScene();
            // The FPS and help text are issued inside BeginScene/EndScene, ahead of the scene
            // geometry.
            this.font.Draw("FPS: " + this.fpsCounter.GetFPS().ToString());
            this.font.Draw(this.infoStr);
            this.scene.Draw(device);

            device.EndScene();
        }

        protected void renderer_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.F1: if (this.font != null) this.font.Enable = !this.font.Enable; break;
                case Keys.Escape: this.StopRendering(); break;
                case Keys.F: this.ChangeWindowMode(); break;
            }
        }

        protected void _window_MouseWheel(object sender, MouseEventArgs e)
        {
            // Each wheel notch (Delta 120) changes the distance by 2% of its current value: from
            // 1.0, one notch up gives 1.02 and one down gives 0.98. A Delta of -6000 or less would
            // make it negative, which the next check clamps to 0.
            this.cameraDistance += e.Delta / 120.0f * 0.02f * this.cameraDistance;

            if (this.cameraDistance < 0)
                this.cameraDistance = 0;

            camera.UpdatePosition(mouseX, mouseY, this.cameraDistance);
        }

        protected void renderer_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                this.mouseCapture = false;
        }

        protected void renderer_MouseMove(object sender, MouseEventArgs e)
        {
            if (mouseCapture)
            {
                int dX = e.X - startX;
                int dY = e.Y - startY;

                // Wraps mouseY into 0..360 before use; for example, 400 becomes 40 and -30 becomes
                // 330.
                while (this.mouseY > 360)
                {
                    this.mouseY -= 360;
                }
                while (this.mouseY < 0)
                {
                    this.mouseY += 360;
                }

                // When mouseY lies strictly between 90 and 270, a horizontal drag adds to mouseX;
                // otherwise it subtracts. For example, with mouseY at 40, moving right by 5 lowers
                // mouseX by 5.
                if (this.mouseY > 90 && this.mouseY < 270)
                {
                    this.mouseX += dX;
                }
                else
                {
                    this.mouseX -= dX;
                }
                
                // dY is added after the wrap, so mouseY can sit outside 0..360 until the next move
                // event wraps it.
                this.mouseY += dY;
                this.startX = e.X;
                this.startY = e.Y;
                
                camera.UpdatePosition(mouseX, mouseY, this.cameraDistance);
            }
        }

        /// <summary>
        /// Only the left button starts a drag; the start point is recorded so the first move
        /// measures its change from here.
        /// </summary>
        protected void renderer_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.mouseCapture = true;
                this.startX = e.X;
                this.startY = e.Y;
            }
        }
    }
}
