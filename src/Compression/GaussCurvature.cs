/*
 * Computes a per-vertex Gaussian curvature estimate for a triangle mesh from the angle deficit, 2π
 * minus the sum of triangle angles meeting at the vertex. The result is optionally divided by a
 * third of the surrounding triangle area. One pass over the triangles accumulates angles and areas
 * per vertex and finds border edges. A second pass turns the sums into a "GC" scalar point
 * attribute on a shallow copy of the input. Results are cached in fields and reused while inputs
 * and settings are unchanged.
 */
using System;
using System.Collections.Generic;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Compression
{
	/// <summary>
	/// http://en.wikipedia.org/wiki/Gaussian_curvature
	/// Calculates the curvature of a triangular mesh based on the angle deficit.
	/// The curvature can optionally be normalized by the area around each vertex,
	/// and vertices on border edges can be set to zero.
	/// </summary>
	class GaussCurvature: Module
	{
		// user settings
		bool normalizeArea = true;

		/// <summary>
		/// When true, both endpoints of every border edge get curvature 0, since their angle sums
		/// do not cover a full neighbourhood.
		/// </summary>
		bool excludeBorder = true;

		public bool ExcludeBorder
		{
			get { return excludeBorder; }
			set { excludeBorder = value; }
		}

		public bool NormalizeArea
		{
			get { return normalizeArea; }
			set { normalizeArea = value; }
		}

		UnstrGrid input;

		UnstrGrid result;

		/// <summary>
		/// Per vertex, the sum in radians of the interior angles of all triangles that touch it.
		/// </summary>
		double[] values; // allocated in Execute

		/// <summary>
		/// Per vertex, one third of the area of each triangle that touches it.
		/// </summary>
		double[] areas; // allocated in Execute

		public GaussCurvature() : base()
		{
			AddInPort("Input", typeof(UnstrGrid));
			AddOutPort("Output", typeof(UnstrGrid));
		}

		public override void Execute()
		{
			// Recomputes only when input data or settings changed; otherwise the cached result is
			// published again.
			if(!IsAllDataSame() || !IsAllUserSettingsSame())
			{
				input = (UnstrGrid) GetInput("Input");

				UniformDataArray cells = input.GetCells(typeof(Triangle))[0];

				// Edge toggle set: an edge is added the first time it is seen and removed the next
				// time. The keys left at the end are edges seen an odd number of times, which for
				// a manifold mesh are the border edges used by one triangle.
				Dictionary<Line,int> bad = new Dictionary<Line,int>();

				values = new double[input.Points.Count];
				areas = new double[input.Points.Count];

				for(int i=0;i<cells.Count;i++)
				{
					Triangle t = (Triangle)cells[i];

					Line l = new Line(t.V1,t.V2,false);

					if(bad.ContainsKey(l))
					{
						bad.Remove(l);
					}
					else
						bad.Add(l,t.V3);
					
					l = new Line(t.V2,t.V3,false);
					if(bad.ContainsKey(l))
					{
						bad.Remove(l);
					}
					else
						bad.Add(l,t.V1);
					
					l = new Line(t.V1,t.V3,false);
					if(bad.ContainsKey(l))
					{
						bad.Remove(l);
					}
					else
						bad.Add(l,t.V2);

					// triangle
					// V1-------V3
					//	\      /
					//	  \  /
					//    V2
					Point3D v2v1 = (Point3D)input.Points[t.V2] - (Point3D)input.Points[t.V1];
					Point3D v3v1 = (Point3D)input.Points[t.V3] - (Point3D)input.Points[t.V1];
					Point3D v3v2 = (Point3D)input.Points[t.V3] - (Point3D)input.Points[t.V2];
					

					Point3D cross = v2v1.CrossProduct(v3v1);
					// The cross product's length is twice the triangle area, so dividing by 6
					// gives the third of the area credited to each corner.
					double area = cross.Abs() / 6;

					
					areas[t.V1] += area;
					areas[t.V2] += area;
					areas[t.V3] += area;
					
					double v1v2distance = v2v1.Abs();
					double v1v3distance = v3v1.Abs();
					double v3v2distance = v3v2.Abs();
					
					// Each corner angle is the arccosine of the normalized dot product of the two
					// edges leaving that corner.
					double v1AngleCos = v2v1.DotProduct(v3v1) / (v1v2distance * v1v3distance);
					double v2AngleCos = (-v2v1).DotProduct(v3v2) / (v1v2distance * v3v2distance);
					double v3AngleCos = (-v3v1).DotProduct(-v3v2) / (v1v3distance * v3v2distance);

					values[t.V1] += Math.Acos(v1AngleCos);
					values[t.V2] += Math.Acos(v2AngleCos);
					values[t.V3] += Math.Acos(v3AngleCos);
				}

				UniformDataArray resultValues = new UniformDataArray(typeof(Scalar),input.Points.Count);

				for(int i=0;i < input.Points.Count;i++)
				{
					double gc = 0;
					if(normalizeArea)
						gc = (2 * Math.PI - values[i]) / areas[i];
					else
						gc = (2 * Math.PI - values[i]);

					// A vertex in no triangle has zero area, giving 2π/0 = infinity, and
					// degenerate triangles can give NaN. Both are stored as 0.
					if(Double.IsInfinity(gc) || Double.IsNaN(gc))
						gc = 0;

					resultValues[i] = new Scalar(gc);
				}

				if(excludeBorder)
				{
					foreach(Line l in bad.Keys)
					{
						resultValues[l.V1] = new Scalar(0);
						resultValues[l.V2] = new Scalar(0);
					}
				}

				// The copy shares the input's data and gains the "GC" attribute, leaving the input
				// grid as it was.
				result = input.ShallowCopy();
				result.AddPointAttrs("GC",resultValues);

				SetOutput("Output", result);
			}
			else
				SetOutput("Output",result,true);
		}
	}
}
