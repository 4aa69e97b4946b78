/*
 * Wraps one ControlPoint of a GConnection and gives the map editor its coordinates, drawing and
 * snapping. AlignToNeighbour pulls the point onto the same row or column as the points before and
 * after it in the connection. For the first and last control points, those neighbours are the
 * output and input port pins. AlignToNearPoint snaps the point onto any control point on the map
 * within MOVE_DISTANCE. Both change the underlying ControlPoint in place.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor {
  /// <summary>
  ///   This object represents a GControlPoint.
  /// </summary>
  public class GControlPoint {
    /// <summary>
    /// Snap tolerance in pixels, used both per axis and as a radius.
    /// </summary>
    internal const int MOVE_DISTANCE = 5;

    private GConnection gConnection;
    private ControlPoint controlPoint;

    internal GControlPoint(
        GConnection gConnection, ControlPoint controlPoint) {
      this.gConnection = gConnection;
      this.controlPoint = controlPoint;
    }

    internal void AlignToNeighbour() {
      Point refPoint;
      int index = gConnection.IndexOf(this);

      if (index == 0) {
        refPoint = gConnection.GOutPort.PinOnMap
            - (Size) gConnection.GMap.AutoScrollPosition;
      } else {
        refPoint = gConnection[index - 1].Point;
      }

      // Only one axis snaps per neighbour, and X is tested first: with the neighbour at (100,50)
      // and this point at (103,80), X becomes 100 and Y is left alone.
      if (Math.Abs(refPoint.X - controlPoint.X) <= MOVE_DISTANCE) {
        controlPoint.X = refPoint.X;
      } else if (Math.Abs(refPoint.Y - controlPoint.Y) <= MOVE_DISTANCE) {
        controlPoint.Y = refPoint.Y;
      }

      // The following neighbour is checked after the previous one, so it can snap the other axis
      // or override an X snap.
      if (index == gConnection.Count - 1) {
        refPoint = gConnection.GInPort.PinOnMap
            - (Size) gConnection.GMap.AutoScrollPosition;
      } else {
        refPoint = gConnection[index + 1].Point;
      }

      if (Math.Abs(refPoint.X - controlPoint.X) <= MOVE_DISTANCE) {
        controlPoint.X = refPoint.X;
      } else if (Math.Abs(refPoint.Y - controlPoint.Y) <= MOVE_DISTANCE) {
        controlPoint.Y = refPoint.Y;
      }
    }

    internal void AlignToNearPoint() {
      ArrayList gConnections = gConnection.GMap.GConnections;

      // Every control point of every connection is scanned, including this one. A later match
      // overwrites an earlier one, so the last point in range in list order wins. For example, an
      // offset of (3,4) gives a distance of exactly 5, which still snaps.
      for (int i = 0; i < gConnections.Count; i++) {
        GConnection g = gConnections[i] as GConnection;

        for (int j = 0; j < g.Count; j++) {
          Point point = g[j].Point;

          if (Math.Sqrt((point.X - controlPoint.X)
              * (point.X - controlPoint.X) + (point.Y - controlPoint.Y)
              * (point.Y - controlPoint.Y)) <= MOVE_DISTANCE) {
            controlPoint.Point = point;
          }
        }
      }
    }

    internal void DrawControlPoint(
        System.Drawing.Graphics gr, System.Drawing.Point point,
        bool selected) {

      // A selected point is a filled 7-pixel disc centred near the point; otherwise it is a
      // 4-pixel outline circle.
      if (selected) {
        gr.FillEllipse(GConnection.BrushR,
            point.X - 4, point.Y - 4, 7, 7);
      } else {
        gr.DrawEllipse(GConnection.PenNormal,
            point.X - 2, point.Y - 2, 4, 4);
      }
    }

    internal GConnection GConnection {
      get {
        return gConnection;
      }
    }

    internal ControlPoint ControlPoint {
      get {
        return controlPoint;
      }
    }

    internal System.Drawing.Point Point {
      get {
        return controlPoint.Point;
      }
      set {
        controlPoint.Point = value;
      }
    }

    internal int X {
      get {
        return controlPoint.X;
      }
      set {
        controlPoint.X = value;
      }
    }

    internal int Y {
      get {
        return controlPoint.Y;
      }
      set {
        controlPoint.Y = value;
      }
    }

    public static explicit operator System.Drawing.Point(
        GControlPoint cp) {
      return new System.Drawing.Point(cp.X, cp.Y);
    }

    /// <summary>
    /// Adds component-wise and returns a new Point; the control point itself is not changed.
    /// </summary>
    public static System.Drawing.Point operator + (
        GControlPoint a, System.Drawing.Point b) {
      return new System.Drawing.Point(a.X + b.X, a.Y + b.Y);
    }

    public static System.Drawing.Point operator - (
        GControlPoint a, System.Drawing.Point b) {
      return new System.Drawing.Point(a.X - b.X, a.Y - b.Y);
    }
  }
}
