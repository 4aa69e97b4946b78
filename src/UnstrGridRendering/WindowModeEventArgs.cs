/*
 * Carries a size and a window mode, given to the constructor and held in private fields.
 */
using System.Drawing;
using System;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
   public class WindowModeEventArgs : EventArgs
   {
      private WindowMode wndMode;
      private Size size;

      public WindowModeEventArgs(Size size, WindowMode wndMode)
      {
         this.size = size;
         this.wndMode = wndMode;
      }
   }
}
