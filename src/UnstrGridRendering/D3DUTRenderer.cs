/*
 * Opens a D3DUT window that draws a Scene through a camera wrapper, overlays an FPS line and a
 * help text, and turns keyboard and mouse input into camera angles and a distance. Run builds the
 * runtime, hooks its events and enters its loop. The runtime supplies the device through
 * DeviceCreated, advances input, scene and camera in Idle, and draws in Paint. mouseX, mouseY and
 * cameraDistance are shared by the key and mouse handlers, and each change is passed to
 * camera.UpdatePosition. D3DUTSceneOrigin builds a three-axis line marker, and
 * D3DUTRendererParameters carries the window settings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jaldefen.Fennonia.Core;
using Jaldefen.Graphics.D3DUT;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// Window size, title, clear colour and the switches for the built-in camera and trackball
    /// input.
    /// </summary>
    public struct D3DUTRendererParameters
    {
        private int width;
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        private int height;
        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        private string text;
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        private Jaldefen.Graphics.D3DUT.Color backgroundColor;
        public Jaldefen.Graphics.D3DUT.Color BackgroundColor
        {
            get { return backgroundColor; }
            set { backgroundColor = value; }
        }

        private bool useInternalCamera;
        public bool UseInternalCamera
        {
            get { return useInternalCamera; }
            set { useInternalCamera = value; }
        }

        private bool useInternalVirtualTrackball;
        public bool UseInternalVirtualTrackball
        {
            get { return useInternalVirtualTrackball; }
            set { useInternalVirtualTrackball = value; }
        }

        /// <summary>
        /// Copies all six fields into a new struct; text is a string reference, which cannot be
        /// changed in place.
        /// </summary>
        public D3DUTRendererParameters DeepCopy()
        {
            D3DUTRendererParameters result = new D3DUTRendererParameters();
            result.backgroundColor = backgroundColor;
            result.height = height;
            result.text = text;
            result.useInternalCamera = useInternalCamera;
            result.useInternalVirtualTrackball = useInternalVirtualTrackball;
            result.width = width;
            return result;
        }
    }

    /// <summary>
    /// Draws three axis lines from the origin, each sceneOriginSize long: X red, Y green, Z blue.
    /// </summary>
    public class D3DUTSceneOrigin : IDisposable
    {
        private VertexBuffer vertexBuffer;
        private Device device;
        private float sceneOriginSize;

        public D3DUTSceneOrigin()
        {
            device = null;
            sceneOriginSize = 0.0f;
        }

        /// <summary>
        /// Rebuilds the vertex buffer only when the device or size differs from the last call, so
        /// calling it every frame costs nothing otherwise. It must run once before Draw, because
        /// Draw uses both the device and the buffer.
        /// </summary>
        public void Update(Device device, float sceneOriginSize)
        {
            if ((this.device != device) || (this.sceneOriginSize != sceneOriginSize))
            {
                this.device = device;
                this.sceneOriginSize = sceneOriginSize;

                createVertexBuffer();
            }
        }

        public void Draw()
        {
            setRenderState();

            this.device.Transform.World = Matrix.Identity;
            this.device.VertexFormat = CustomVertex.PositionColored.Format;
            this.device.SetStreamSource(0, vertexBuffer, 0);
            // LineList takes two vertices per line, so 6 vertices give a primitive count of 3.
            this.device.DrawPrimitives(PrimitiveType.LineList, 0, 3);
        }

        #region Private methods
        /// <summary>
        /// Lighting is off so the axes keep their vertex colours whatever lights the scene has set.
        /// </summary>
        private void setRenderState()
        {
            device.RenderState.Lighting = false;
            device.RenderState.ColorVertex = true;
        }

        private void createVertexBuffer()
        {
            // The old buffer belongs to the previous device or size, so it is released before a
            // new one is made.
            if (vertexBuffer != null)
                vertexBuffer.Dispose();
            vertexBuffer = new VertexBuffer(
                typeof(Jaldefen.Graphics.D3DUT.CustomVertex.PositionColored),
                6,
                device,
                Usage.WriteOnly,
                Jaldefen.Graphics.D3DUT.CustomVertex.PositionColored.Format,
                Pool.Managed);

            // Pairs of vertices, each pair an origin point and an axis end sharing one colour, in
            // the X, Y, Z order that Draw's line list reads.
            CustomVertex.PositionColored[] vertices = new CustomVertex.PositionColored[6];


            int index = 0;

            vertices[index++] = new CustomVertex.PositionColored(
                    0.0f, 0.0f, 0.0f, Jaldefen.Graphics.D3DUT.Color.Red.ToArgb());
            vertices[index++] = new CustomVertex.PositionColored(
                    sceneOriginSize, 0.0f, 0.0f, Jaldefen.Graphics.D3DUT.Color.Red.ToArgb());

            vertices[index++] = new CustomVertex.PositionColored(
                    0.0f, 0.0f, 0.0f, Jaldefen.Graphics.D3DUT.Color.Green.ToArgb());
            vertices[index++] = new CustomVertex.PositionColored(
                    0.0f, sceneOriginSize, 0.0f, Jaldefen.Graphics.D3DUT.Color.Green.ToArgb());

            vertices[index++] = new CustomVertex.PositionColored(
                    0.0f, 0.0f, 0.0f, Jaldefen.Graphics.D3DUT.Color.Blue.ToArgb());
            vertices[index++] = new CustomVertex.PositionColored(
                    0.0f, 0.0f, sceneOriginSize, Jaldefen.Graphics.D3DUT.Color.Blue.ToArgb());

            vertexBuffer.SetData(vertices, 0, 0);
        }

        #endregion

        /// <summary>
        /// Releases the vertex buffer if Update ever created one.
        /// </summary>
        public void Dispose()
        {
            if (vertexBuffer != null)
                vertexBuffer.Dispose();
        }
    }

    public class D3DUTRenderer : IDisposable
    {
        #region Fields
        // Renderer data
        private D3DUTScene scene;
        private D3DUTCamera camera;

        private Jaldefen.Graphics.D3DUT.Runtime runtime;
        private Jaldefen.Graphics.D3DUT.Device device;

        /// <summary>
        /// Copy of the parameters passed in; Run reads the window size and title from it, and Paint
        /// reads the clear colour and the trackball switch.
        /// </summary>
        D3DUTRendererParameters rendererParameters;

        private D3DUTRendererIdleEventHandler idle;

        private bool showHelp;
        private bool fullscreen;

        /// <summary>
        /// Zoom value passed to the camera. Key.A lowers it and Y/Z raise it, in steps of 0.01, and
        /// it is kept above zero.
        /// </summary>
        private float cameraDistance;

        private D3DUTInfoText infoText;

        private D3DUTKeyboardTimer keyboardTimer;
        private D3DUTFPSCounter fpsCounter;
        private System.Text.StringBuilder stringBuilder;
        #endregion
        #region Properties
        public D3DUTRendererIdleEventHandler Idle
        {
            get { return idle; }
            set { idle = value; }
        }
        #endregion
        #region Constructor
        public D3DUTRenderer(Scene scene, Camera camera,
            D3DUTRendererParameters rendererParameters)
        {
            this.scene = new D3DUTScene(scene);
            this.camera = new D3DUTCamera(camera, this.scene, rendererParameters);
            this.rendererParameters = rendererParameters;

            showHelp = true;
            fullscreen = false;

            cameraDistance = 1.0f;

            fpsCounter = new D3DUTFPSCounter();
            stringBuilder = new System.Text.StringBuilder();
            // Key presses are routed through this timer, which raises KeyPress for held keys when
            // Idle calls its Update.
            keyboardTimer = new D3DUTKeyboardTimer(50000);
            keyboardTimer.KeyPress += new KeyPressDelegate(keyboardTimer_KeyPress);
        }
        #endregion
        #region Methods
        /// <summary>
        /// Accumulated angles: mouseX changes with horizontal input and mouseY with vertical input.
        /// The handlers wrap mouseY into 0..360 before deciding the horizontal direction.
        /// </summary>
        private int mouseX = 0;
        private int mouseY = 0;
        private bool mouseCapture = false;
        private int startX = 0;
        private int startY = 0;

        /// <summary>
        /// The Idle, Paint and DeviceCreated handlers are attached before CreateDevice, so
        /// runtime_DeviceCreated can set device and the font. Input handlers follow, the FPS
        /// counter is reset, and the runtime is disposed as soon as runtime.Run returns.
        /// </summary>
        public void Run()
        {
            runtime = new Jaldefen.Graphics.D3DUT.Runtime(
                rendererParameters.Width, rendererParameters.Height,
                rendererParameters.Text);

            infoText = new D3DUTInfoText(runtime);

            runtime.Idle += new IdleEventHandler(runtime_Idle);
            runtime.Paint += new PaintEventHandler(runtime_Paint);
            runtime.DeviceCreated += new DeviceCreatedEventHandler(runtime_DeviceCreated);

            runtime.CreateDevice();

            // Captures and immediately releases the mouse, leaving it uncaptured until a left
            // button press.
            runtime.CaptureMouse(CaptureMode.PostOnly);
            runtime.ReleaseMouse();

            // Mouse handlers are attached only for the internal trackball. Keyboard handlers are
            // attached in every case.
            if (rendererParameters.UseInternalVirtualTrackball)
            {
                runtime.MouseDown += new MouseDownEventHandler(runtime_MouseDown);
                runtime.MouseMove += new MouseMoveEventHandler(runtime_MouseMove);
                runtime.MouseUp += new MouseUpEventHandler(runtime_MouseUp);
            }
            
            runtime.KeyDown += new KeyEventHandler(runtime_KeyDown);
            runtime.KeyUp += new KeyEventHandler(runtime_KeyUp);

            fpsCounter.Reset();

            runtime.Run();
            runtime.Dispose();
        }

        /// <summary>
        /// Does nothing if Run has not yet created the runtime.
        /// </summary>
        public void Stop()
        {
            if (runtime != null)
                runtime.Stop();
        }

        /// <summary>
        /// Stores the device that Paint, Idle and the key handlers use, and builds the info text
        /// font on it.
        /// </summary>
        private void runtime_DeviceCreated(Jaldefen.Graphics.D3DUT.Runtime sender, Device newDevice)
        {
            device = newDevice;            
            infoText.CreateFont(device);

        }

        /// <summary>
        /// Needs device to be set by DeviceCreated. It clears colour and depth (depth to 1.0,
        /// stencil to 0), applies the camera, then draws the scene and the optional text inside one
        /// BeginScene/EndScene pair before Present.
        /// </summary>
        private void runtime_Paint(Jaldefen.Graphics.D3DUT.Runtime sender)
        {
            long tick = DateTime.Now.Ticks;

            device.RenderState.ZBufferEnable = true;

            device.Clear(
                ClearFlags.Target | ClearFlags.ZBuffer,
                rendererParameters.BackgroundColor, 1.0f, 0);

            device.BeginScene();

            camera.SetCamera(device);
            scene.Draw(device);

            if (showHelp == true)
            {
                infoText.DrawOnTop("FPS: " + fpsCounter.GetFPS() + "\n");

                // The shared builder is emptied on each frame so the help text does not grow
                // across frames.
                stringBuilder.Remove(0, stringBuilder.Length);
                stringBuilder.Append("\n");

                stringBuilder.Append(
                    "                         [Esc]- close\n");
                stringBuilder.Append(
                    "                         [F1] - show/hide this help\n");
                stringBuilder.Append(
                    "                         [F]  - fullscreen/windowed mode\n");

                // Zoom and rotate hints are listed only when trackball input is enabled.
                if (rendererParameters.UseInternalVirtualTrackball)
                {
                    stringBuilder.Append(
                        "                  [A]/[Z]|[Y] - zoom in/out\n");
                    stringBuilder.Append(
                        "      [left][up][down][right] - rotate the scene\n");
                    stringBuilder.Append(
                        "[leftMouseButton] & mouseMove - rotate the scene\n");
                }

                infoText.DrawOnBottom(
                    stringBuilder.ToString());
            }

            device.EndScene();
            device.Present();
        }

        /// <summary>
        /// Order per idle pass: the user callback, the keyboard timer (which can raise KeyPress and
        /// move the camera), the FPS counter, the scene, the camera, and finally a repaint request
        /// that leads to Paint.
        /// </summary>
        private void runtime_Idle(Jaldefen.Graphics.D3DUT.Runtime sender)
        {
            // User defined
            if (Idle != null)
                Idle(this);

            // Flush pressed keys
            keyboardTimer.Update();

            // Flush FPS counter
            fpsCounter.Update();

            // Update the scene
            scene.Update(device);

            // Update the camera
            camera.Update(runtime);

            // Paint engaine!
            sender.Repaint();
        }

        /// <summary>
        /// Handles keys held through the timer. Zoom keys change only cameraDistance, and arrow
        /// keys step the angles by 1. The call after the switch pushes the result to the camera for
        /// every key, so the arrow cases update it twice.
        /// </summary>
        private void keyboardTimer_KeyPress(Key keyCode)
        {
            // zoom in/out
            switch (keyCode)
            {
                case Key.A:
                    cameraDistance -= 0.01f;
                    // Undoes a step that would reach zero or below, so the distance never drops to
                    // zero or below through this key.
                    if (cameraDistance <= 0.0f)
                        cameraDistance += 0.01f;
                    break;

                case Key.Y:
                case Key.Z:
                    cameraDistance += 0.01f;
                    break;

                case Key.Up:
                    {
                        mouseY -= 1;
                        camera.UpdatePosition(mouseX, mouseY, cameraDistance);
                        break;
                    }

                case Key.Down:
                    {
                        mouseY += 1;
                        camera.UpdatePosition(mouseX, mouseY, cameraDistance);
                        break;
                    }

                case Key.Left:
                    {
                        // Wraps mouseY into 0..360 so the range test below works for any
                        // accumulated value; for example, 450 becomes 90 and -100 becomes 260.
                        while (mouseY > 360)
                            mouseY -= 360;
                        while (mouseY < 0)
                            mouseY += 360;

                        // Inside 90..270 (exclusive) the horizontal step is reversed. Traced:
                        // mouseY 260 gives mouseX -= 1 for Left, while 90 takes the else branch
                        // and adds 1.
                        if (mouseY > 90 && mouseY < 270)
                            mouseX -= 1;
                        else
                            mouseX += 1;

                        camera.UpdatePosition(mouseX, mouseY, cameraDistance);
                        break;
                    }

                case Key.Right:
                    {
                        while (mouseY > 360)
                            mouseY -= 360;
                        while (mouseY < 0)
                            mouseY += 360;

                        if (mouseY > 90 && mouseY < 270)
                            mouseX += 1;
                        else
                            mouseX -= 1;

                        camera.UpdatePosition(mouseX, mouseY, cameraDistance);
                        break;
                    }
            }
            camera.UpdatePosition(mouseX, mouseY, cameraDistance);
        }      

        private void runtime_KeyUp(Jaldefen.Graphics.D3DUT.Runtime sender, KeyEventArgs e)
        {
            keyboardTimer.KeyUp(e.KeyCode);
        }

        /// <summary>
        /// F1, Escape and F act once on press. Every other key is handed to the timer, which
        /// repeats it through KeyPress until runtime_KeyUp releases it.
        /// </summary>
        private void runtime_KeyDown(Jaldefen.Graphics.D3DUT.Runtime sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Key.F1:
                    // hide/show help
                    showHelp = !showHelp;
                    break;

                case Key.Escape:
                    // stop the application
                    this.Stop();
                    break;

                case Key.F:
                    // switch to fullscreen/windowed
                    fullscreen = !fullscreen;
                    // The fullscreen flag is toggled first, so it names the mode being switched
                    // to.
                    if (fullscreen)
                        runtime.SwitchToFullscreen();
                    else
                        runtime.SwitchToWindowed();
                    break;

                default:
                    keyboardTimer.KeyDown(e.KeyCode);
                    break;
            }
        }

        /// <summary>
        /// Ends a drag started by runtime_MouseDown; other buttons are ignored.
        /// </summary>
        private void runtime_MouseUp(Jaldefen.Graphics.D3DUT.Runtime sender, MouseEventArgs e)
        {
            if (e.Button == MouseButton.Left)
            {
                runtime.ReleaseMouse();
                mouseCapture = false;
            }
        }

        /// <summary>
        /// Only acts during a left-button drag.
        /// </summary>
        private void runtime_MouseMove(Jaldefen.Graphics.D3DUT.Runtime sender, MouseEventArgs e)
        {
            if (mouseCapture)
            {
                int xDelta = e.X - startX;
                int yDelta = e.Y - startY;

                // The wrap is done before the direction test, but yDelta is added afterwards, so
                // mouseY can leave 0..360 until the next wrap.
                while (mouseY > 360) 
                    mouseY -= 360;
                while (mouseY < 0) 
                    mouseY += 360;
                

                // Same reversal as the arrow keys: horizontal movement is inverted while mouseY
                // lies strictly between 90 and 270.
                if (mouseY > 90 && mouseY < 270)
                    mouseX += xDelta;
                else 
                    mouseX -= xDelta;

                mouseY += yDelta;

                // The start point moves with each event, so the next deltas count only the
                // movement since this one; a move from x 100 to 104 adds 4 once.
                startX = e.X;
                startY = e.Y;

                camera.UpdatePosition(mouseX, mouseY, cameraDistance);
            }
        }

        /// <summary>
        /// A left press captures the mouse and records the anchor point for the drag deltas.
        /// </summary>
        private void runtime_MouseDown(Jaldefen.Graphics.D3DUT.Runtime sender, MouseEventArgs e)
        {
            if (e.Button == MouseButton.Left)
            {
                runtime.CaptureMouse(CaptureMode.PostOrPreEvent);
                mouseCapture = true;
                startX = e.X;
                startY = e.Y;
            }
        }

        public void Dispose()
        {
                    
        }

        #endregion
    }
}
