/*
 * Draws one link in the editor, from an out pin through its control points to an in pin, and tests
 * mouse hits against it. The constructor builds one control point for each entry of the in port's
 * stored path, in order. It then registers the connection with both ports, and Disconnect undoes
 * that registration. Hit tests and drawing all go through GetPoints, where control point i sits at
 * points[i + 1] between the two pins.
 */
using System;
using System.Collections;
using System.Drawing;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor {
  /// <summary>
  ///   This object represents a GConnection: the line from a GOutPort
  ///   through its control points to a GInPort.
  /// </summary>
  internal class GConnection {
    // How far from a line or point a click still hits it.
    private const int SELECT_DISTANCE = 3;

    internal static Pen PenNormal = new Pen(Color.Black);
    internal static Brush BrushR = Brushes.Red;
    private static Pen penSelected = new Pen(Color.Red, 2);

    private GMap gMap;
    private GOutPort gOutPort;
    private GInPort gInPort;
    private ArrayList gControlPoints = new ArrayList();

    internal GConnection(
        GMap gMap, GOutPort gOutPort, GInPort gInPort) {
      this.gMap = gMap;
      this.gOutPort = gOutPort;
      this.gInPort = gInPort;

      // List order follows the path order, so index i here matches points[i + 1] in GetPoints.
      foreach (ControlPoint controlPoint in gInPort.InPort.Path) {
        gControlPoints.Add(new GControlPoint(this, controlPoint));
      }

      gOutPort.GConnections.Add(this);
      gInPort.Link = this;
    }

    internal void Disconnect() {
      // The model link is removed first, so if this call throws, the editor's own state is left
      // unchanged.
      gMap.ModuleMap.RemoveConnection(gOutPort.OutPort, gInPort.InPort);

      gMap.GConnections.Remove(this);
      gOutPort.GConnections.Remove(this);
      gInPort.Link = null;

      // Selection is cleared before the control points are dropped, so no removed object stays
      // selected.
      gMap.SelectedGroup.UnselectConnection(this);
      foreach (GControlPoint gControlPoint in gControlPoints) {
        gMap.SelectedGroup.UnselectControlPoint(gControlPoint);
      }
      gControlPoints.Clear();
    }

    internal GControlPoint IsSelectControlPoint(Point location) {
      foreach (GControlPoint gControlPoint in gControlPoints) {
        // With both segment ends equal, Distance measures from a single point. The tolerance is 4
        // pixels, one more than for segments, and the first match in list order wins.
        if (Distance(location, gControlPoint.Point, gControlPoint.Point)
            <= SELECT_DISTANCE + 1) {
          return gControlPoint;
        }
      }

      return null;
    }

    internal int IsSelectedConnection(Point location) {
      Point[] points = GetPoints();

      // Segment i runs from points[i] to points[i + 1], so segment 0 starts at the out pin.
      // Insert(i, point) then places the new point on exactly that segment.
      for (int i = 0; i < points.Length - 1; i++) {
        if (Distance(location, points[i], points[i + 1])
            <= SELECT_DISTANCE) {
          return i;
        }
      }

      return -1;
    }

    internal bool IsPointOnStraightLine(GControlPoint gControlPoint) {
      Point[] points = GetPoints();
      // The point must belong to this connection; the +1 turns its list index into a points index
      // whose neighbours always exist. Example: neighbours (0,0) and (10,0) with the point at
      // (5,2) give distance 2, so the result is true.
      int index = IndexOf(gControlPoint) + 1;

      return Distance(points[index], points[index - 1], points[index + 1])
          <= SELECT_DISTANCE - 1;
    }

    internal void Insert(int index, GControlPoint gControlPoint) {
      gControlPoints.Insert(index, gControlPoint);
    }

    internal void Remove(GControlPoint gControlPoint) {
      gControlPoints.Remove(gControlPoint);
    }

    internal int IndexOf(GControlPoint gControlPoint) {
      return gControlPoints.IndexOf(gControlPoint);
    }

    internal void DrawConnection(System.Drawing.Graphics gr) {
      Point[] points = GetPoints();

      for (int i = 0; i < points.Length; i++) {
        // AutoScrollPosition is zero or negative, so this turns map coordinates into client
        // coordinates. Example: scrolled 100 right, map x 150 is drawn at x 50.
        points[i] += (Size) gMap.AutoScrollPosition;
      }

      gr.DrawLines(gMap.SelectedGroup.IsSelected(this) ? penSelected : PenNormal,
          points);

      for (int i = 0; i < gControlPoints.Count; i++) {
        this[i].DrawControlPoint(gr, points[i + 1],
            gMap.SelectedGroup.IsSelected(this[i]));
      }
    }

    // The out pin, the control points and the in pin, in map coordinates.
    private Point[] GetPoints() {
      Point[] points = new Point[gControlPoints.Count + 2];

      // Subtracting the scroll offset does the reverse: pin (50,20) with offset (-100,0) becomes
      // (150,20).
      points[0] = gOutPort.PinOnMap - (Size) gMap.AutoScrollPosition;
      for (int i = 0; i < gControlPoints.Count; i++) {
        points[i + 1] = this[i].Point;
      }
      points[points.Length - 1] = gInPort.PinOnMap
          - (Size) gMap.AutoScrollPosition;

      return points;
    }

    // Distance of the point p from the line segment a-b.
    private static double Distance(Point p, Point a, Point b) {
      double dx = b.X - a.X, dy = b.Y - a.Y;
      double t = 0;

      // A zero-length segment keeps t = 0 and avoids dividing by zero.
      if (dx != 0 || dy != 0) {
        // t projects p onto a-b, clamped to 0..1, so beyond an end the distance is taken to that
        // end. Example: a=(0,0), b=(10,0), p=(15,4) gives t=1.5, clamped to 1, and a distance of
        // about 6.4.
        t = Math.Max(0, Math.Min(1,
            ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / (dx * dx + dy * dy)));
      }

      dx = a.X + t * dx - p.X;
      dy = a.Y + t * dy - p.Y;

      return Math.Sqrt(dx * dx + dy * dy);
    }

    internal GMap GMap {
      get {
        return gMap;
      }
    }

    internal GOutPort GOutPort {
      get {
        return gOutPort;
      }
    }

    internal GInPort GInPort {
      get {
        return gInPort;
      }
    }

    internal GControlPoint this[int index] {
      get {
        return (GControlPoint) gControlPoints[index];
      }
    }

    internal int Count {
      get {
        return gControlPoints.Count;
      }
    }
  }
}
