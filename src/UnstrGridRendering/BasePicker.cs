/*
 * Turns the last mouse-press position into a picking direction and passes keyboard and mouse
 * events on to subscribers. OnMouseDown stores the cursor pixel, and each read of SelectionLine
 * rebuilds the direction from that pixel, the window size and the camera, so WndSize must be
 * updated when the window resizes. The other On handlers only raise the matching event.
 */
using System.Windows.Forms;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using System.Xml;
using DataObject = Jaldefen.Fennonia.Core.DataObject;
using IDataObject = Jaldefen.Fennonia.Core.IDataObject;
namespace Jaldefen.Fennonia.UnstrGridRendering {
    public class BasePicker : DataObject {
        public event KeyEventHandler KeyUp;
        public event KeyEventHandler KeyDown;
        public event MouseEventHandler MouseUp;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseMove;
        private Camera _camera;
        /// <summary>
        /// Cursor pixel of the last press and window size in pixels; a zero width or height makes
        /// the float divisions below yield infinity or NaN rather than throw.
        /// </summary>
        private int _mX, _mY, _w, _h;
        private Vector3D _sLine;
        public Size WndSize { set { _w = value.Width; _h = value.Height; } }
        /// <summary>
        /// Recomputed on every read, so it follows the current camera state.
        /// </summary>
        public Vector3D SelectionLine { get { ComputeSelectionLine(); return _sLine; } }
        public BasePicker(Size wndSize, Camera camera) {
            _camera = camera;
            _w = wndSize.Width;
            _h = wndSize.Height;
        }
        public void ComputeSelectionLine() {
            // The camera's projection is copied element by element into a DirectX matrix so Invert
            // can be used.
            Microsoft.DirectX.Matrix proj = new Microsoft.DirectX.Matrix();
            proj.M11 = _camera.ProjectionTransform[0, 0];
            proj.M12 = _camera.ProjectionTransform[0, 1];
            proj.M13 = _camera.ProjectionTransform[0, 2];
            proj.M14 = _camera.ProjectionTransform[0, 3];
            proj.M21 = _camera.ProjectionTransform[1, 0];
            proj.M22 = _camera.ProjectionTransform[1, 1];
            proj.M23 = _camera.ProjectionTransform[1, 2];
            proj.M24 = _camera.ProjectionTransform[1, 3];
            proj.M31 = _camera.ProjectionTransform[2, 0];
            proj.M32 = _camera.ProjectionTransform[2, 1];
            proj.M33 = _camera.ProjectionTransform[2, 2];
            proj.M34 = _camera.ProjectionTransform[2, 3];
            proj.M41 = _camera.ProjectionTransform[3, 0];
            proj.M42 = _camera.ProjectionTransform[3, 1];
            proj.M43 = _camera.ProjectionTransform[3, 2];
            proj.M44 = _camera.ProjectionTransform[3, 3];
            proj.Invert();
            // Maps the pixel to normalized device coordinates, with y flipped so the top row gives
            // 1: for an 800-pixel width, _mX 600 gives 0.75, then 0.5.
            float x = (float)_mX / (float)_w;
            float y = (float)_mY / (float)_h;
            x = 2.0f * x - 1.0f;
            y = 1.0f - 2.0f * y;
            // Depth 1 is the far plane; w of 0 makes the vector a direction, so the translation in
            // the inverted view is ignored.
            Microsoft.DirectX.Vector4 v = new Microsoft.DirectX.Vector4(x, y, 1.0f, 0.0f);
            Microsoft.DirectX.Matrix view;
            Vector3D pos = _camera.Position;
            view = Microsoft.DirectX.Matrix.LookAtLH(new Microsoft.DirectX.Vector3((float)pos.X, (float)_camera.Position.Y, (float)_camera.Position.Z),
                                                     new Microsoft.DirectX.Vector3((float)_camera.Target.X, (float)_camera.Target.Y, (float)_camera.Target.Z),
                                                     new Microsoft.DirectX.Vector3((float)_camera.UpVector.X, (float)_camera.UpVector.Y, (float)_camera.UpVector.Z));
            // Order matters: unproject into view space first, then the inverted view takes it to
            // world space.
            v.Transform(proj);
            view.Invert();
            v.Transform(view);
            // The direction is not normalized.
            _sLine = new Vector3D(v.X, v.Y, v.Z);
        }        
        public void OnKeyUp(KeyEventArgs e) {
            if (KeyUp != null) { KeyUp(this, e); }
        }
        public void OnKeyDown(KeyEventArgs e) {
            if (KeyDown != null) { KeyDown(this, e); }
        }
        public void OnMouseMove(MouseEventArgs e) {
            if (MouseMove != null) { MouseMove(this, e); }            
        }
        public void OnMouseDown(MouseEventArgs e) {
            // Only presses update the stored pixel, so moves and releases leave SelectionLine
            // unchanged.
            _mX = e.X; _mY = e.Y;            
            if (MouseDown != null) { MouseDown(this, e);}
        }

        public void OnMouseUp(MouseEventArgs e) {
            if (MouseUp != null) { MouseUp(this, e); }
        }
        public override string ToString() {
            return "BasePicker";
        }
        public override bool CheckConsistence() {
            return true;
        }
        public override IDataObject DeepCopy() {
            // The copy shares the same camera object and keeps no mouse position or subscribers.
            return new BasePicker(new Size(_w, _h), _camera);
        }
        /// <summary>
        /// Reading and writing XML store nothing.
        /// </summary>
        public override void ReadData(System.Xml.XmlTextReader xmlTextReader) {
        }
        public override void WriteData(System.Xml.XmlTextWriter xmlTextWriter) {
        }
    }
}
