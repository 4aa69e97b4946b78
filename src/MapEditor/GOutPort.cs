/*
 * Graphical output port of a module. It picks its bitmap by EvokeUpdate and rotates a fresh copy
 * of it whenever the module orientation changes. A left drag from it offers Link and a right drag
 * offers Move. As a drop target, it draws a connection preview and checks IsConnectable on drag
 * enter. An input port dropped on it is passed to GMap.AddConnection, and a move drag over a port
 * of the same module on the same side swaps the two ports. It also exposes a list, initially
 * empty, through GConnections.
 */
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor {
  /// <summary>
  ///   This object represents a GOutPort.
  /// </summary>
  public class GOutPort : GPort {
    private ArrayList gConnections = new ArrayList();

    internal GOutPort(
        GModule gModule, OutPort outPort)
      : base(gModule, outPort) {

      string imageName;

      if (outPort.EvokeUpdate) {
        imageName = "port_ra.bmp";
      } else {
        imageName = "port_rn.bmp";
      }

      // The Bitmap(Type, string) constructor loads the image as an embedded resource scoped to
      // this type's namespace.
      defaultImage = new Bitmap(GetType(), imageName);
    }

    protected override void OnMouseDown(
        MouseEventArgs evn) {

      // While the map is blocked no drag starts, so neither links nor port moves can begin.
      if (gModule.GMap.Blocked) {
        return;
      }

      if (evn.Button == MouseButtons.Left) {
        DoDragDrop(this, DragDropEffects.Link);
      }

      if (evn.Button == MouseButtons.Right) {
        DoDragDrop(this, DragDropEffects.Move);
      }
    }

    protected override void OnOrientationChanged(
        int moduleOrientation) {

      // Each rotation starts from a clone of the unrotated default, so turns do not accumulate,
      // and the previous rotated copy is disposed first.
      if (image != null) {
        image.Dispose();
      }
      image = (Bitmap) defaultImage.Clone();

      int position = port.Position;

      // A position of -1 follows the module orientation directly. Otherwise the two are combined
      // modulo 4, e.g. position 1 with orientation 3 gives (1+3+2)%4 = 2, a 180-degree turn. A
      // result of 0 leaves the image unrotated.
      if (position == -1) {
        position = moduleOrientation;
      } else {

        position = (position + moduleOrientation + 2) % 4;
      }

      switch (position) {
        case 1:
          image.RotateFlip(RotateFlipType.Rotate90FlipNone);
          break;
        case 2:
          image.RotateFlip(RotateFlipType.Rotate180FlipNone);
          break;
        case 3:
          image.RotateFlip(RotateFlipType.Rotate270FlipNone);
          break;
      }
    }

    protected override void OnDragDrop(
        DragEventArgs evn) {

      // Only a dropped input port creates a connection. A rejected connection is shown as
      // Information, and the map is refreshed in every case to erase the drag preview.
      if (evn.Data.GetDataPresent(typeof(GInPort))) {
        GInPort gInPort = (GInPort) evn.Data.GetData(typeof(GInPort));
        try {
          gModule.GMap.AddConnection(this, gInPort);
        } catch (FennoniaException me) {
          MapEditor.ErrorDialog(gModule.GMap.MapEditor, me,
              ExceptionState.Information);
        }
      }

      gModule.GMap.Refresh(true);
    }

    protected override void OnDragEnter(
        DragEventArgs evn) {

      // Drags only react when this port's map is the active MDI child.
      if (gModule.GMap.MapEditor.ActiveMdiChild == gModule.GMap) {

        if ((evn.AllowedEffect & DragDropEffects.Link)
            != DragDropEffects.None) {

          if (evn.Data.GetDataPresent(typeof(GInPort))) {
            GInPort g = (GInPort) evn.Data.GetData(typeof(GInPort));

            try {
              // The Link effect is set only for a connectable pair, but the preview line is drawn
              // either way, always from the output pin to the input pin.
              if (gModule.GMap.ModuleMap.IsConnectable(
                  OutPort, g.InPort)) {
                evn.Effect = DragDropEffects.Link;
              }
            } catch (FennoniaException me) {
              MapEditor.ErrorDialog(gModule.GMap.MapEditor, me,
                  ExceptionState.Information);
            }

            gModule.GMap.DrawConnection(this.PinOnMap, g.PinOnMap);

          } else if (evn.Data.GetDataPresent(typeof(GOutPort))) {
            GOutPort g = (GOutPort) evn.Data.GetData(typeof(GOutPort));

            gModule.GMap.DrawConnection(g.PinOnMap, this.PinOnMap);
          }
        }

        // Move is set whenever it is allowed. The swap needs a different port of this same module
        // with the same Position, checked once for each port type.
        if ((evn.AllowedEffect & DragDropEffects.Move)
            != DragDropEffects.None) {

          evn.Effect = DragDropEffects.Move;

          if (evn.Data.GetDataPresent(typeof(GInPort))) {
            GPort gPort = (GPort) evn.Data.GetData(
                typeof(GInPort));

            if (GModule.Controls.Contains(gPort) && gPort != this
                && gPort.Port.Position == Port.Position) {
              GModule.SwitchPorts(this, gPort);
            }
          }

          if (evn.Data.GetDataPresent(typeof(GOutPort))) {
            GPort gPort = (GPort) evn.Data.GetData(
                typeof(GOutPort));

            if (GModule.Controls.Contains(gPort) && gPort != this
                && gPort.Port.Position == Port.Position) {
              GModule.SwitchPorts(this, gPort);
            }
          }
        }
      }
    }

    /// <summary>
    /// Refreshing clears the preview line drawn on drag enter.
    /// </summary>
    protected override void OnDragLeave(System.EventArgs evn) {
      gModule.GMap.Refresh(true);
    }

    internal OutPort OutPort {
      get {
        return (OutPort) port;
      }
    }

    internal ArrayList GConnections {
      get {
        return gConnections;
      }
    }
  }
}
