/*
 * Compares two animations frame by frame and point by point, and outputs copies of the distorted
 * frames, each carrying a per-point attribute of squared distance to the matching original point.
 * When inputs and settings report unchanged, the cached result is resent; otherwise it is rebuilt
 * and the largest error is printed. Frame count comes from Original and point count from its first
 * frame, so Distorted must supply matching frames and points.
 */
using System;
using Jaldefen;
using Jaldefen.Fennonia;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Compression
{
  [PortInfo("Original", "Original version of the input mesh.")]
  [PortInfo("Distorted", "Distorted version of the input mesh.")]
  [PortInfo("Painted", "Distorted version of the input mesh with square distances added as a point parameter.")]
  public class AnimationSqrDistPainter : Module
  {
    private string _attrName = "SqrError";
    public string AttributeName
    {
      get { return _attrName; }
      set { _attrName = value; }
    }

    public AnimationSqrDistPainter()
    {
      AddInPort("Original", typeof(UniformDataArray));
      AddInPort("Distorted", typeof(UniformDataArray));
      AddOutPort("Painted", typeof(UniformDataArray));
    }

    /// <summary>
    /// Cached output kept between runs so an unchanged execution can resend it without recomputing.
    /// </summary>
    private UniformDataArray result = null;

    public override void Execute()
    {
      if (IsAllDataSame() && IsAllUserSettingsSame())
        SetOutput("Painted", result, true);
      else
      {
        UniformDataArray original = (UniformDataArray)GetInput("Original");
        UniformDataArray distorted = (UniformDataArray)GetInput("Distorted");

        int framesCount = original.Count;
        int pointsCount = ((UnstrGrid)original[0]).Points.Count;
        result = new UniformDataArray(distorted.ElemType, framesCount);
        // Squared distances are never negative, so the first compared point always replaces this
        // value.
        double max = double.MinValue;
        int frameMax = -1;
        int pointMax = -1;

        for (int i = 0; i < framesCount; i++)
        {
          UniformDataArray err = new UniformDataArray(typeof(Scalar), pointsCount);
          UnstrGrid o = (UnstrGrid)original[i];
          UnstrGrid d = (UnstrGrid)distorted[i];

          for (int n = 0; n < pointsCount; n++)
          {
            Point3D t1 = (Point3D)o.Points[n];
            Point3D t2 = (Point3D)d.Points[n];
            double sqrDist = (t1).SquareDistanceTo(t2);
            err[n] = (Scalar)sqrDist;
            // Strict comparison keeps the earliest occurrence on ties, e.g. equal maxima in frames
            // 1 and 3 report frame 1.
            if (sqrDist > max)
            {
              max = sqrDist;
              frameMax = i;
              pointMax = n;
            }
          }
          // The error array is attached to the copy, not to the distorted input frame.
          result[i] = (IDataObject)((UnstrGrid)distorted[i]).ShallowCopy();
          ((UnstrGrid)result[i]).AddPointAttrs(_attrName, err);
        }
        Console.WriteLine("{0} has finished:", Name);
        Console.WriteLine("  maximum={0} (frame {1}, point {2})", max,frameMax,pointMax);
        Console.WriteLine("  diagonal={0}", ((UnstrGrid)original[0]).BoundingBox.MaxDiag);
        SetOutput("Painted", result, false);
      }
    }
  }
}
