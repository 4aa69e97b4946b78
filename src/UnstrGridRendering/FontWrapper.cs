/*
 * Wraps a Direct3D font that draws one line of gray text near the top-left corner of the render
 * target, with an Enable switch to hide it. The constructor creates the font from the given device
 * and hooks the device's lost and reset events, so the font releases and restores its device state
 * around a device reset. Dispose releases the font.
 */
using System;
using Microsoft.DirectX.Direct3D;
using Jaldefen.Fennonia.UnstrGridRendering.Legend;

namespace Jaldefen.Fennonia.UnstrGridRendering {
    public class FontWrapper : IDisposable {
        #region Attributes
        private Microsoft.DirectX.Direct3D.Font _font;
        /// <summary>
        /// Read only by Draw; the constructor sets it to true, so text shows until a caller turns
        /// it off.
        /// </summary>
        private bool _enable;
        #endregion

        #region Properties
        public bool Enable {
            get { return _enable; }
            set { _enable = value; }
        }
        #endregion

        #region Methods
        public FontWrapper(Microsoft.DirectX.Direct3D.Device device) {
            CreateFont(device);
            _enable = true;
            // Both handlers skip a null or disposed font, so events that arrive after Dispose do
            // nothing.
            device.DeviceLost += new EventHandler(device_DeviceLost);
            device.DeviceReset += new EventHandler(device_DeviceReset);
        }

        void device_DeviceReset(object sender, EventArgs e) {
            if ((_font != null) && (!_font.Disposed)) {
                _font.OnResetDevice();
            }
        }

        void device_DeviceLost(object sender, EventArgs e) {
            if ((_font != null) && (!_font.Disposed)) {
                _font.OnLostDevice();
            }
        }

        protected void CreateFont(Microsoft.DirectX.Direct3D.Device device) {
            if (device != null) {
                // Height 8 with width 0 lets Direct3D choose the character width for the
                // "FixedSys" face.
                _font = new Microsoft.DirectX.Direct3D.Font(device,
                    8,
                    0,
                    FontWeight.Normal,
                    0,
                    false,
                    CharacterSet.Ansi,
                    Microsoft.DirectX.Direct3D.Precision.Default,
                    Microsoft.DirectX.Direct3D.FontQuality.Default,
                    Microsoft.DirectX.Direct3D.PitchAndFamily.DefaultPitch,
                    "FixedSys");
            }
        }

        public void Draw(string text) {
            // A null sprite makes DrawText draw directly instead of batching through a sprite. The
            // text always goes at pixel (5, 5).
            if (_enable) _font.DrawText(null,
                                   text,
                                   5,
                                   5,
                                   System.Drawing.Color.Gray);
        }

        /// <summary>
        /// Unlike this method, the explicit IDisposable.Dispose below does not clear _font. A using
        /// block or an IDisposable reference calls that one.
        /// </summary>
        public void Dispose() {
            if ((_font != null) && (!_font.Disposed)) {
                _font.Dispose();
            }
            _font = null;
        }

        void IDisposable.Dispose() {
            if ((_font != null) && (!_font.Disposed)) {
                _font.Dispose();
            }
        }
        #endregion
    }

}
