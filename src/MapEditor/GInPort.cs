/*
 * Mouse and drag-and-drop control for an input pin on a module box. A left drag offers a link and
 * a right drag offers a move. While a drag hovers, it previews the line and checks whether the two
 * ports can connect, and it swaps two in ports on the same side. A drop of an out port asks the
 * map to add the connection, which then becomes this port's Link.
 */
using System.Drawing;
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor {
  /// <summary>
  ///   This object represents a GInPort.
  /// </summary>
  public class GInPort : GPort {
    private GConnection link;

    internal GInPort(
        GModule gModule, InPort inPort)
      : base(gModule, inPort) {

      defaultImage = new Bitmap(GetType(), "port_in.bmp");
    }

    protected override void OnMouseDown(
        MouseEventArgs evn) {

      // While the map is blocked, clicks start no drag.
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

      // Each change starts from a fresh clone of the unrotated bitmap, so rotations never add up.
      // The old image is disposed.
      if (image != null) {
        image.Dispose();
      }
      image = (Bitmap) defaultImage.Clone();

      int position = port.Position;

      // The arrow points into the module.
      if (position == -1) {
        // Position -1 has no fixed side, so only the module's turn applies. Example: Position 1
        // with orientation 3 gives 0, so the image is not rotated.
        position = moduleOrientation;
      } else {
        position = (position + moduleOrientation) % 4;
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

      if (evn.Data.GetDataPresent(typeof(GOutPort))) {
        GOutPort gOutPort = (GOutPort) evn.Data.GetData(typeof(GOutPort));
        try {
          // A refused connection is reported as information rather than aborting the drop.
          gModule.GMap.AddConnection(gOutPort, this);
        } catch (FennoniaException me) {
          MapEditor.ErrorDialog(gModule.GMap.MapEditor, me,
              ExceptionState.Information);
        }
      }

      // This redraw also erases the preview line drawn during drag-enter.
      gModule.GMap.Refresh(true);
    }

    protected override void OnDragEnter(
        DragEventArgs evn) {

      // Drags over a map window that is not active get no effect.
      if (gModule.GMap.MapEditor.ActiveMdiChild == gModule.GMap) {

        if ((evn.AllowedEffect & DragDropEffects.Link)
            != DragDropEffects.None) {

          if (evn.Data.GetDataPresent(typeof(GOutPort))) {
            GOutPort g = (GOutPort) evn.Data.GetData(typeof(GOutPort));

            try {
              // Link is allowed only if the model accepts the pair; otherwise the drop stays
              // refused.
              if (gModule.GMap.ModuleMap.IsConnectable(
                  g.OutPort, InPort)) {
                evn.Effect = DragDropEffects.Link;
              }
            } catch (FennoniaException me) {
              MapEditor.ErrorDialog(gModule.GMap.MapEditor, me,
                  ExceptionState.Information);
            }

            // The preview is drawn even when the ports cannot connect.
            gModule.GMap.DrawConnection(g.PinOnMap, this.PinOnMap);

          } else if (evn.Data.GetDataPresent(typeof(GInPort))) {
            GInPort g = (GInPort) evn.Data.GetData(typeof(GInPort));

            gModule.GMap.DrawConnection(this.PinOnMap, g.PinOnMap);
          }
        }

        if ((evn.AllowedEffect & DragDropEffects.Move)
            != DragDropEffects.None) {

          evn.Effect = DragDropEffects.Move;

          if (evn.Data.GetDataPresent(typeof(GInPort))) {
            GPort gPort = (GPort) evn.Data.GetData(
                typeof(GInPort));

            // Sharing the module's Controls means both ports are on this box; the positions must
            // also match.
            if (GModule.Controls.Contains(gPort) && gPort != this
                && gPort.Port.Position == Port.Position) {
              GModule.SwitchPorts(this, gPort);
            }
          }
        }
      }
    }

    protected override void OnDragLeave(System.EventArgs evn) {
      // The redraw removes the preview line left by drag-enter.
      gModule.GMap.Refresh(true);
    }

    internal InPort InPort {
      get {
        return (InPort) port;
      }
    }

    internal GConnection Link {
      get {
        return link;
      }
      set {
        link = value;
      }
    }
  }
}
