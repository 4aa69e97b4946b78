/*
 * Adds a fixed per-frame sequence to the base renderer: update the scene, draw it, overlay legends
 * and optionally save the frame, then route keyboard and mouse input to a picker. The constructor
 * subscribes to three base-class events. Window creation builds the texture saver and picker and
 * hooks window events. Loop start builds the legend renderer from the legends array, and loop end
 * disposes it and drops the saver. Subclasses supply UpdateScene and DrawScene, which Render calls
 * in that order each frame before presenting the runtime device.
 */
using System;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Jaldefen.Fennonia.UnstrGridRendering.Legend;
using System.Windows.Forms;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    public abstract class AdvancedRenderer : BaseRenderer
    {
        /// <summary>
        /// Handed to the picker when the window-created handler builds it.
        /// </summary>
        private Camera _camera;
        /// <summary>
        /// Added to the legend renderer's composer each time a rendering loop starts.
        /// </summary>
        private UniformDataArray _legends;
        /// <summary>
        /// Taken from the renderer parameters; it decides whether picker events get hooked and is
        /// checked again in every form_* handler.
        /// </summary>
        private bool _enablePicker;


        /// <summary>
        /// _picker is built at window creation; _tSaver lives from window creation and _lRenderer
        /// from loop start, and both are cleared at loop end.
        /// </summary>
        protected BasePicker _picker;
        protected TextureSaver _tSaver;
        protected LegendRenderer _lRenderer;

        protected abstract void DrawScene(Microsoft.DirectX.Direct3D.Device device);
        protected abstract void UpdateScene(Microsoft.DirectX.Direct3D.Device device);

        public bool PickerEnabled
        {
            get 
            {
                return this._enablePicker;
            }
            set
            {
                this._enablePicker = value;
            }
        }

        public BasePicker Picker
        {
            get
            {
                return this._picker;
            }
            set
            {
                // A null assignment is ignored and the current picker is kept.
                this._picker = value != null ? value : this._picker;
            }
        }

        public AdvancedRenderer(Camera camera, UniformDataArray legends, RendererParameters rendererParameters)
            : base(rendererParameters)
        {
            _camera = camera;
            _legends = legends;
            _enablePicker = rendererParameters.PickerEnabled;

            // The window-created handler reads _window's client size and hooks its events, so it
            // relies on the base class raising it after the form exists.
            this.WindowCreated += new WindowCreatedEventHandler(AdvancedRenderer_WindowCreated);
            this.RenderingLoopStart += new RenderingStartEventHandler(AdvancedRenderer_RenderingLoopStart);
            this.RenderingLoopEnd += new RenderingEndEventHandler(AdvancedRenderer_RenderingLoopEnd);
        }

        /// <summary>
        /// Each frame updates the scene, fetches render target 0, draws, overlays legends and, when
        /// the saver asks, writes that target to the configured path. It then sets target 0 back
        /// and releases the reference. Present runs at the end in every case.
        /// </summary>
        protected override void Render(Microsoft.DirectX.Direct3D.Device device)
        {
            this.UpdateScene(device);

            Surface target = null;
            try
            {
                target = device.GetRenderTarget(0);
                this.DrawScene(device);

                if (_lRenderer != null)
                {
                    _lRenderer.Render();
                }

                if (_tSaver.toSave())
                {
                    _tSaver.SaveToFile(target, _rParams.PathSaveto, device);
                }
                device.SetRenderTarget(0, target);
                target.Dispose();
                
            }
            catch (DeviceLostException)
            {
                // On a lost device the rest of the frame is skipped and the exception is
                // swallowed; the surface is released only if it was obtained and is still live.
                if ((target != null) && (target.Disposed == false)) target.Dispose();
            }
            // Presents on the runtime's device, not the device passed in, and runs after a lost
            // device as well.
            _runtime.Device.Present();
        }

        /// <summary>
        /// Runs once from the window-created handler; an override that skips the base call loses
        /// the R/S keys, resize handling and the picker hooks.
        /// </summary>
        protected virtual void HookWindowEvents()
        {
            _window.KeyDown += new KeyEventHandler(_window_KeyDown);

            _window.ResizeEnd += new EventHandler(_window_ResizeEnd);

            if (_enablePicker)
                 this.HookEventsToPicker(_window);
        }

        /// <summary>
        /// Hooks any form to the same five picker handlers; hooking one form twice makes each event
        /// be forwarded twice.
        /// </summary>
        protected void HookEventsToPicker(Form form)
        {
            form.MouseUp += new MouseEventHandler(form_MouseUp);
            form.MouseDown += new MouseEventHandler(form_MouseDown);
            form.MouseMove += new MouseEventHandler(form_MouseMove);
            form.KeyDown += new KeyEventHandler(form_KeyDown);
            form.KeyUp += new KeyEventHandler(form_KeyUp);
        }

        private void _window_ResizeEnd(object sender, EventArgs e)
        {
            // Resizes before the runtime exists are ignored; otherwise the restore rectangle is
            // recorded and the device is resized to the new client size.
            if (_runtime != null)
            {
                _wndRestoreRect = new Rectangle(_window.Location, _window.ClientSize);
                _runtime.DeviceResize(_wndRestoreRect.Size);
            }
        }

        private void AdvancedRenderer_RenderingLoopStart()
        {      
            // A fresh legend renderer is built on the runtime device for each loop, and the
            // loop-end handler disposes it.
            _lRenderer = new LegendRenderer(_runtime.Device);
            _lRenderer.Composer.Add(_legends);
        }

        private void AdvancedRenderer_RenderingLoopEnd()
        {
            if (_lRenderer != null) _lRenderer.Dispose();
            _lRenderer = null;
            // After this, a saver exists again only when the window-created handler runs.
            _tSaver = null;
        }

        private void AdvancedRenderer_WindowCreated()
        {
            _tSaver = new TextureSaver();
            _tSaver.FrameRate = _rParams.SavetextureFPS;
            // The picker is sized to the client area as it is at creation time.
            _picker = new BasePicker(_window.ClientSize, _camera);
            this.HookWindowEvents();            
        }

        private void _window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                // R toggles continuous render-to-texture and S requests a single snapshot; Render
                // asks the saver each frame whether to write.
                case Keys.R:
                    _tSaver.RenderTotexture = !_tSaver.RenderTotexture;
                    break;
                case Keys.S:
                    _tSaver.SnapShot = true;
                    break;
                default:
                    break;
            }
        }

        private void form_MouseMove(object sender, MouseEventArgs e)
        {
            // Every forwarding handler rechecks the flag, so clearing PickerEnabled at run time
            // stops forwarding without unhooking the events.
            if (_enablePicker && _picker != null)
                _picker.OnMouseMove(e);
        }

        private void form_KeyUp(object sender, KeyEventArgs e)
        {
            if (_enablePicker && _picker != null)
                _picker.OnKeyUp(e);
        }

        private void form_KeyDown(object sender, KeyEventArgs e)
        {
            if (_enablePicker && _picker != null)
                _picker.OnKeyDown(e);
        }

        private void form_MouseDown(object sender, MouseEventArgs e)
        {
            if (_enablePicker && _picker != null)
                _picker.OnMouseDown(e);
        }

        private void form_MouseUp(object sender, MouseEventArgs e)
        {
            if (_enablePicker && _picker != null)
                _picker.OnMouseUp(e);
        }
    }


}
