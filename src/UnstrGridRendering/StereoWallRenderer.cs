/*
 * Renders the scene twice per frame, once into each of two additional swap chains, moving the view
 * sideways by opposite eye offsets. Run builds the main window and a second window it owns, hooks
 * input, creates the runtime with both handles and starts rendering. Loop start shows the second
 * window and builds the swap chains, back buffers and font, and loop end releases them.
 * UpdateScene refreshes the frame counter, scene and camera wrapper before the two DrawScene
 * passes, which read the eye flag that Render sets. The second window sits one primary-area width
 * to the right of the main window.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using System.Drawing;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    class StereoWallRenderer : AdvancedRenderer
    {
        protected SceneWrapper scene;
        protected CameraWrapper camera;
        protected FPSCounter fpsCounter;
        protected FontWrapper font;
        /// <summary>
        /// Help text drawn every frame; the mouse lines are appended only when the internal virtual
        /// trackball is on.
        /// </summary>
        private const string INFO_BASE =

    "\n" +
    "[Esc] - close\n" +
    "[F1] - show/hide this help\n" +
    "[F] - fullscreen/windowed mode\n";

        private const string INFO_ADVANCE =

"[mouse wheel] - zoom in/out\n" +
"[leftMouseButton] & mouseMove - rotate the scene\n";

        protected string infoStr;

        /// <summary>
        /// Owned by _window, so Windows Forms minimizes and closes it along with the main window.
        /// </summary>
        Form secWindow;
        /// <summary>
        /// mouseX and mouseY add up drag movement as rotation degrees, one per pixel; startX and
        /// startY hold the last cursor position during a drag.
        /// </summary>
        private int mouseX, mouseY, startX, startY;
        private bool mouseCapture;
        /// <summary>
        /// Tells DrawScene which pass it is drawing; Render sets it before each pass.
        /// </summary>
        private bool eye;
        /// <summary>
        /// The two passes move the view by +eyeDistance and -eyeDistance along X.
        /// </summary>
        private float eyeDistance;
        /// <summary>
        /// Zoom coefficient passed to the camera wrapper; starts at 1.
        /// </summary>
        private float cameraDistance;
        private Rectangle rect;   //keeps old size of window

        //screen settings
        private Rectangle primaryRect;
        
        /// <summary>
        /// Index 0 is drawn with eye true and index 1 with eye false; both arrays are rebuilt after
        /// a device reset.
        /// </summary>
        private SwapChain[] swapChain;
        private Surface[] backBufferSurface;

        public StereoWallRenderer(Scene scene, UniformDataArray legends, Camera camera,RendererParameters rendererParameters)
            : base(camera, legends, rendererParameters)
        {
            // Must come before any window placement, because UpdateSecondaryScreenPosition reads
            // primaryRect.
            CheckScreens();
            infoStr = INFO_BASE + (_rParams.UseInternalVirtualTrackball ? INFO_ADVANCE : string.Empty);
            this.eyeDistance = 0.01f;
            this.cameraDistance = 1.0f;
            mouseCapture = false;
            this.mouseX = mouseY = 0;
            this.startX = startY = 0;
            this.scene = new SceneWrapper(scene);
            this.camera = new CameraWrapper(camera, this.scene,rendererParameters);
            this.fpsCounter = new FPSCounter();


            // These run after the handlers the AdvancedRenderer constructor subscribed, so the
            // legend renderer exists when this loop-start handler runs.
            this.RenderingLoopStart += new RenderingStartEventHandler(StereoWallRenderer_RenderingLoopStart);
            this.RenderingLoopEnd += new RenderingEndEventHandler(StereoWallRenderer_RenderingLoopEnd);
        }

     

        public override void Run()
        {

            _window = new Form();
            secWindow = new Form();
            this._window.Text = this._rParams.Text + " right";
            this._window.FormBorderStyle = FormBorderStyle.Sizable;
            this._window.ClientSize = new Size(this._rParams.Width, this._rParams.Height);
            this._wndRestoreRect = new Rectangle(_window.Location, _window.ClientSize);

            this.secWindow.Text = this._rParams.Text + " left";
            this.secWindow.FormBorderStyle = FormBorderStyle.Sizable;
            this.secWindow.MaximizeBox = false;
            this.secWindow.ClientSize = _window.ClientSize;
            this.secWindow.Owner = this._window;

            // Rotation, zoom, keys and resize are hooked on the main window only, while both
            // windows feed the picker.
            _window.KeyDown += new KeyEventHandler(_window_KeyDown);
            _window.MouseDown += new MouseEventHandler(_window_MouseDown);
            _window.MouseMove += new MouseEventHandler(_window_MouseMove);
            _window.MouseUp += new MouseEventHandler(_window_MouseUp);
            _window.MouseWheel += new MouseEventHandler(_window_MouseWheel);
            _window.ResizeEnd += new EventHandler(_window_ResizeEnd);
            secWindow.FormClosing += new FormClosingEventHandler(secWindow_FormClosing);
            this.HookEventsToPicker(this._window);
            this.HookEventsToPicker(this.secWindow);
            // Created with both window handles; swap chains 0 and 1 are made from it at loop
            // start.
            _runtime = new Runtime(new IntPtr[] { _window.Handle, secWindow.Handle }, _rParams.Width, _rParams.Height);            
            this.Render();
            // After rendering returns, both forms are closed and the runtime disposed.
            this._window.Close();
            this.secWindow.Close();
            if (_runtime != null)
                _runtime.Dispose();

        }


        /// <summary>
        /// Draws the two passes back to back. Each pass makes its back buffer target 0, clears
        /// color and depth to the background, draws legends and then the scene, and presents its
        /// own swap chain. The original target is set back at the end.
        /// </summary>
        protected override void Render(Microsoft.DirectX.Direct3D.Device device)
        {

            this.UpdateScene(device);

            using (Surface oldSurface = device.GetRenderTarget(0))
            {

                device.SetRenderTarget(0, backBufferSurface[0]);
                device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, _rParams.BackgroundColor, 1.0F, 0);

                if (_lRenderer != null)
                {
                    this._lRenderer.Render();
                }


                device.BeginScene();

                eye = true;

                DrawScene(device);

                device.EndScene();
                swapChain[0].Present();
                device.SetRenderTarget(0, backBufferSurface[1]);
                device.Clear(ClearFlags.Target | ClearFlags.ZBuffer, _rParams.BackgroundColor, 1.0F, 0);
                if (_lRenderer != null)
                {
                    this._lRenderer.Render();
                }

                device.BeginScene();
                eye = false;
                DrawScene(device);

                device.EndScene();
                swapChain[1].Present();
                device.SetRenderTarget(0, oldSurface);
                oldSurface.Dispose();
            }
        }

        /// <summary>
        /// The camera is rebuilt every frame from the main window's client size, so both passes
        /// share one aspect ratio.
        /// </summary>
        protected override void UpdateScene(Microsoft.DirectX.Direct3D.Device device)
        {
            this.fpsCounter.Update();
            scene.Update(device);
            camera.Update(_window.ClientSize);
        }

        protected override void DrawScene(Microsoft.DirectX.Direct3D.Device device)
        {
            // The FPS and help text are issued in both passes.
            this.font.Draw("FPS: " + this.fpsCounter.GetFPS().ToString());
            this.font.Draw(this.infoStr);

            camera.SetCamera(device);
            // Multiplying by a translation after the view shifts along view-space X: eye true
            // moves the scene by +eyeDistance, the other pass by -eyeDistance.
            if (eye)
                device.Transform.View = camera.ViewMatrix * Matrix.Translation(eyeDistance, 0.0f, 0.0f);
            else
                device.Transform.View = camera.ViewMatrix * Matrix.Translation(-eyeDistance, 0.0f, 0.0f);


            scene.Draw(device);
           
        }

        /// <summary>
        /// With one screen, it only prints a warning after setting primaryRect. With several, it
        /// takes the primary screen's working area, and if none reports Primary, primaryRect stays
        /// empty.
        /// </summary>
        private void CheckScreens()
        {
            if (Screen.AllScreens.Length == 1)
            {
                primaryRect = new Rectangle(new Point(), Screen.AllScreens[0].WorkingArea.Size);
                primaryRect.Width /= 2;
                primaryRect.Height /= 2;
                Console.WriteLine("Only ONE screen detected, stereo mode require two screens.");
                return;
            }

            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                Screen scr = Screen.AllScreens[i];
                if (scr.Primary)
                {
                    primaryRect = scr.WorkingArea;
                    break;
                }
            }
        }

        private void _window_ResizeEnd(object sender, EventArgs e)
        {
            // Keeps the second window the same size and state as the main one, then resizes the
            // device to match.
            secWindow.ClientSize = _window.ClientSize;
            UpdateSecondaryScreenPosition();
            secWindow.WindowState = this._window.WindowState;
            if (_runtime != null)
                _runtime.DeviceResize(_window.ClientSize);
        }

        void secWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing the second window stops rendering, after which Run closes the main window
            // too.
            this.StopRendering();
        }

        private void StereoWallRenderer_RenderingLoopStart()
        {      
            secWindow.Show();
            this.UpdateSecondaryScreenPosition();
            _window.Activate();
           
            this.swapChain = new SwapChain[2];
            this.backBufferSurface = new Surface[2];

            this.font = new FontWrapper(_runtime.Device);

            if (_runtime != null)
                _runtime.Device.DeviceLost += new EventHandler(device_DeviceLost); 
            if (_runtime != null)
                _runtime.Device.DeviceReset += new EventHandler(Device_DeviceReset);

            this.swapChain[0] = _runtime.CreateAdditionalSwapChain(0);
            this.swapChain[1] = _runtime.CreateAdditionalSwapChain(1);
            this.backBufferSurface[0] = this.swapChain[0].GetBackBuffer(0, BackBufferType.Mono);
            this.backBufferSurface[1] = this.swapChain[1].GetBackBuffer(0, BackBufferType.Mono);
        }

        private void StereoWallRenderer_RenderingLoopEnd()
        {            
            // Reuses the lost-device handler to release both back buffers and swap chains before
            // the font.
            this.device_DeviceLost(null, null);
            if (this.font != null)
                this.font.Dispose();
        }

        /// <summary>
        /// Each surface is released before its swap chain, skipping null or already released ones,
        /// so this can run both on device loss and at loop end.
        /// </summary>
        private void device_DeviceLost(object sender, EventArgs e)
        {
            if ((this.backBufferSurface[0] != null) && (this.backBufferSurface[0].Disposed == false)) this.backBufferSurface[0].Dispose();
            if ((this.backBufferSurface[1] != null) && (this.backBufferSurface[1].Disposed == false)) this.backBufferSurface[1].Dispose();
            if ((this.swapChain[0] != null) && (this.swapChain[0].Disposed == false)) this.swapChain[0].Dispose();
            if ((this.swapChain[1] != null) && (this.swapChain[1].Disposed == false)) this.swapChain[1].Dispose();          
        }

        private void Device_DeviceReset(object sender, EventArgs e)
        {
            // Rebuilds the swap chains and back buffers exactly as loop start does.
            this.swapChain = new SwapChain[2];
            this.backBufferSurface = new Surface[2];
            this.swapChain[0] = _runtime.CreateAdditionalSwapChain(0);
            this.swapChain[1] = _runtime.CreateAdditionalSwapChain(1);
            this.backBufferSurface[0] = this.swapChain[0].GetBackBuffer(0, BackBufferType.Mono);
            this.backBufferSurface[1] = this.swapChain[1].GetBackBuffer(0, BackBufferType.Mono);
        }

        private void _window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.F1:
                    font.Enable = !font.Enable;
                    break;

                // Left and Right change the eye offset by 1% of the scene's X extent, so an extent
                // of 20 moves it 0.2 per press. The offset can go negative, which swaps the shift
                // directions of the two passes.
                case Keys.Left:
                    eyeDistance += 0.01f * (float)Math.Abs(scene.MaxPoint.X - scene.MinPoint.X);
                    break;

                case Keys.Right:
                    eyeDistance -= 0.01f * (float)Math.Abs(scene.MaxPoint.X - scene.MinPoint.X);
                    break;

                case Keys.Escape:
                    StopRendering();
                    break;

                case Keys.F:
                    SwitchToFakeFullScreen();
                    break;

                // Up is accepted but does nothing.
                case Keys.Up:
                    break;
            }
        }

        private void _window_MouseWheel(object sender, MouseEventArgs e)
        {
            // A wheel notch reports Delta 120, so each notch scales the distance by 2%: from 1.0,
            // forward gives 1.02 and back gives 0.98. The clamp stops very large negative deltas
            // from going below zero.
            cameraDistance += ((float)(e.Delta) / 120) * 0.02f * cameraDistance;
            if (cameraDistance < 0)
                cameraDistance = 0;
            camera.UpdatePosition(mouseX, mouseY, cameraDistance);
        }

        private void _window_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                mouseCapture = false;
            }
        }

        private void _window_MouseMove(object sender, MouseEventArgs e)
        {
            // The second window is placed again on every mouse move.
            UpdateSecondaryScreenPosition();
            if (mouseCapture)
            {
                int dX = e.X - startX;
                int dY = e.Y - startY;

                // mouseY is wrapped into 0..360 before use. Between 90 and 270 the pitch has
                // carried the view past a pole, so the horizontal drag direction is reversed.
                while (mouseY > 360)
                    mouseY -= 360;
                while (mouseY < 0)
                    mouseY += 360;

                if (mouseY > 90 && mouseY < 270)
                    mouseX += dX;
                else
                    mouseX -= dX;
                mouseY += dY;

                startX = e.X;
                startY = e.Y;
                camera.UpdatePosition(mouseX, mouseY, cameraDistance);
            }
        }

        private void _window_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                mouseCapture = true;
                startX = e.X;
                startY = e.Y;
            }
        }

        /// <summary>
        /// Fake fullscreen maximizes both borderless windows instead of using exclusive mode. The
        /// windowed client rectangle is saved in rect for restoring the device size, and the
        /// maximized device size is the first screen's bounds.
        /// </summary>
        private void SwitchToFakeFullScreen() 
        {
            if (_window.WindowState == FormWindowState.Normal)
            {
                _window.FormBorderStyle = FormBorderStyle.None;
                secWindow.FormBorderStyle = FormBorderStyle.None;
                
                rect = new Rectangle(_window.Location, _window.ClientSize);
                _window.WindowState = FormWindowState.Maximized;
                secWindow.WindowState = FormWindowState.Maximized;
                
                _runtime.DeviceResize(Screen.AllScreens[0].Bounds.Size);
                _window.Activate();
            }
            else if (_window.WindowState == FormWindowState.Maximized)
            {
                _window.FormBorderStyle = FormBorderStyle.Sizable;
                secWindow.FormBorderStyle = FormBorderStyle.Sizable;
                
                _window.WindowState = FormWindowState.Normal;
                secWindow.WindowState = FormWindowState.Normal;
                
                _runtime.DeviceResize(rect.Size);
                _window.Activate();
            }
        }

        /// <summary>
        /// Clamps the main window so its right edge stays within the primary width, using the
        /// restore bounds when maximized. It then sets the second window to the same size, exactly
        /// primaryRect.Width to the right. With a primary width of 1920 and an 800-wide window at X
        /// 1500, X becomes 1120 and the second window goes to X 3040.
        /// </summary>
        private void UpdateSecondaryScreenPosition()
        {
            Rectangle rect;
            if (this._window.WindowState == FormWindowState.Maximized)
            {
                rect = this._window.RestoreBounds;
            }
            else
            {
                rect = this._window.Bounds;
            }


            if (rect.X + rect.Width > this.primaryRect.Width)                       
            {                           
                rect.X = Math.Max(0, primaryRect.Width - rect.Width);                           
                rect.Width = Math.Min(primaryRect.Width - 1, rect.Width);                        
            }               
            if (rect.X < 0)            
            {                                 
                rect.X = 0;            
            }          
            this._window.Bounds = new Rectangle(rect.Location, rect.Size);
            
 
            this.secWindow.Bounds = new Rectangle(this.primaryRect.Width + this._window.Bounds.X, this._window.Bounds.Y, this._window.Width, this._window.Height);
        }
    }
}
