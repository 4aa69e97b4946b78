/*
 * Event data holding a drawing size and a window mode, both set once by the constructor.
 */
using System;
using System.Drawing;

namespace Jaldefen.Fennonia.UnstrGridRendering {
    public class WindowModeEvetnArgs : EventArgs {
        private WindowMode wndMode;
        private Size size;

        public WindowModeEvetnArgs(System.Drawing.Size size, WindowMode wndMode) {
            this.size = size;
            this.wndMode = wndMode;
        }
    }
}
