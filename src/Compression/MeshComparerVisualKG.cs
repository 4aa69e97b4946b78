/*
 * Scores how far a distorted triangle mesh is from the original by combining per-vertex position
 * error with the difference between each vertex's inverse-distance-weighted Laplacian in the two
 * meshes. Connectivity comes only from the original mesh's first triangle cell array, so both
 * meshes are read with the same vertex indices and must list their points in the same count and
 * order. Mode selects the Karni formula, which averages plain distances, or the Sorkine formula,
 * which blends root sums of squared distances using Alpha.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Compression
{
	[PortInfo("InMeshOriginal", "Original version of the input mesh.")]
	[PortInfo("OutVisualKGError", "Visual error.")]
	[PortInfo("InMeshDistorted", "Distorted version of the input mesh.")]
	public class MeshComparerVisualKG : Module
	{
		public enum MCKGAlgorithmMode
		{
			Karni,
			Sorkine
		}

		public MCKGAlgorithmMode Mode
		{
			get { return _mode; }
			set { _mode = value; }
		}

		[Browsable(true)]
		public double Alpha
		{
			get { return _alpha; }
			set { _alpha = value; }
		}

		Scalar _res;
		bool _done = false;

		MCKGAlgorithmMode _mode = MCKGAlgorithmMode.Karni;
		double _alpha = 0.15;

		public MeshComparerVisualKG()
		{
			AddInPort("InMeshOriginal", typeof(UnstrGrid));
			AddInPort("InMeshDistorted", typeof(UnstrGrid));
			AddOutPort("OutVisualKGError", typeof(Scalar));
		}

        /// <summary>
        /// Shows the Alpha property in setup only in Sorkine mode, because only that formula reads
        /// it.
        /// </summary>
        public override ModuleSetup InvokeSetup()
        {
            if (_mode == MCKGAlgorithmMode.Sorkine)
                ShowPropertySetup("Alpha");
            else
                HidePropertySetup("Alpha");
            return base.InvokeSetup();
        }

		public override void Execute()
		{
			if (_done && IsAllDataSame() && IsAllUserSettingsSame())
			{
				SetOutput("OutVisualKGError", _res, true);
				return;
			}

			// Both inputs are cast to UnstrGrid; the distorted mesh's triangles are never read.
			UnstrGrid og = (UnstrGrid)GetInput("InMeshOriginal");
			UnstrGrid dg = (UnstrGrid)GetInput("InMeshDistorted");

			if (_mode == MCKGAlgorithmMode.Karni)
				_res = (Scalar)CalculateErrorKarni(og, dg);
			else
				_res = (Scalar)CalculateErrorSorkine(og, dg);

			WriteLog("VisualError", (double)_res);

			SetOutput("OutVisualKGError", _res, false);
		}

		/// <summary>
		/// Builds a neighbour list for each vertex from the triangle edges, with no duplicates.
		/// Each edge is added to both endpoints at once, so checking one side is enough to keep the
		/// lists symmetric. Vertices in no triangle get an empty list.
		/// </summary>
		private List<int>[] GetIncidence(UnstrGrid mesh)
		{
			Triangle[] fins = (Triangle[])((FennoniaArray)mesh.GetCells(typeof(Triangle))[0]).Array;
			int npoints = mesh.Points.Count;

			List<int>[] incidence= new List<int>[npoints];

			for (int i = 0; i < npoints; i++)
				incidence[i] = new List<int>();

			Triangle f;
			int a, b, c;
			for (int i = 0; i < fins.Length; i++)
			{
				f = fins[i];
				a = f.V1;
				b = f.V2;
				c = f.V3;

				if (!incidence[a].Contains(b))
				{
					incidence[a].Add(b);
					incidence[b].Add(a);
				}

				if (!incidence[a].Contains(c))
				{
					incidence[a].Add(c);
					incidence[c].Add(a);
				}

				if (!incidence[b].Contains(c))
				{
					incidence[b].Add(c);
					incidence[c].Add(b);
				}
			}

			return incidence;
		}

		/// <summary>
		/// Example: with 2 vertices, sum_p = 0.4 and sum_gl = 0.2, the result is (0.2 + 0.1) / 2 =
		/// 0.15.
		/// </summary>
		private double CalculateErrorKarni(UnstrGrid original, UnstrGrid distorted)
		{
			List<int>[] incidence = GetIncidence(original);
			Point3D[] points_o = (Point3D[])((FennoniaArray)original.Points).Array;
			Point3D[] points_d = (Point3D[])((FennoniaArray)distorted.Points).Array;
            int npoints = points_o.Length;
            double sum_gl = 0.0;
            double sum_p = 0.0;

			Point3D gl_o, gl_d;
			double sum_o, sum_d, wij_x, wij_y, weight_o, weight_d;
			Point3D avg_o_temp, avg_d_temp, neigh_o, neigh_d;
			List<int> neighbors;

			for (int i = 0; i < npoints; i++)
			{
				neighbors = incidence[i];
                neigh_o = points_o[i];
                neigh_d = points_d[i];

                sum_d = sum_o = 0.0;
				avg_o_temp = new Point3D(0.0, 0.0, 0.0);
				avg_d_temp = new Point3D(0.0, 0.0, 0.0);

                foreach (int j in neighbors)
                {
                    Point3D pj_orig = points_o[j];
                    Point3D pj_dist = points_d[j];

					wij_x = neigh_o.DistanceTo(pj_orig);
					wij_y = neigh_d.DistanceTo(pj_dist);

					// Coincident points get weight 0 so that no division by a zero distance
					// happens.
					weight_o = (wij_x < double.Epsilon) ?  0.0 : 1 / wij_x;
					weight_d = (wij_y < double.Epsilon) ?  0.0 : 1 / wij_y;

					avg_o_temp += pj_orig * weight_o;
					avg_d_temp += pj_dist * weight_d;

					sum_o += weight_o;
					sum_d += weight_d;
                }

				gl_o = neigh_o - (avg_o_temp / sum_o);
				gl_d = neigh_d - (avg_d_temp / sum_d);

				// When one mesh's weight sum is zero, its Laplacian is not used and only the other
				// mesh's Abs value is added. When both sums are zero, the vertex adds no Laplacian
				// error.
				if (sum_o != 0.0 && sum_d != 0.0)
					sum_gl += gl_o.DistanceTo(gl_d);
				else if (sum_o != 0.0)
					sum_gl += gl_o.Abs();
				else if (sum_d != 0.0)
					sum_gl += gl_d.Abs();

				sum_p += neigh_o.DistanceTo(neigh_d);

				// Reports progress as the fraction of vertices done; for example, 25 of 100 gives
				// 0.25.
				ProgressInfo((double)(i + 1) / points_o.Length);
			}

            // Vypocet chyby.
			WriteLog("sump", sum_p);
			WriteLog("sumgl", sum_gl);
            return (0.5 * sum_p + 0.5 * sum_gl) / points_o.Length;
		}

		/// <summary>
		/// Uses the same neighbourhood weighting as the Karni version, but sums squared distances.
		/// The result is Alpha times the root of the position sum plus (1 - Alpha) times the root
		/// of the Laplacian sum, divided by the vertex count.
		/// </summary>
		private double CalculateErrorSorkine(UnstrGrid original, UnstrGrid distorted)
		{
			List<int>[] incidence = GetIncidence(original);
			Point3D[] points_o = (Point3D[])((FennoniaArray)original.Points).Array;
			Point3D[] points_d = (Point3D[])((FennoniaArray)distorted.Points).Array;
			int npoints = points_o.Length;
			double sum_gl = 0.0;
			double sum_p = 0.0;

			Point3D gl_o, gl_d;
			double sum_o, sum_d, wij_x, wij_y, weight_o, weight_d;
			Point3D avg_o_temp, avg_d_temp, neigh_o, neigh_d;
			List<int> neighbors;

			for (int i = 0; i < npoints; i++)
			{
				neighbors = incidence[i];
				neigh_o = points_o[i];
				neigh_d = points_d[i];

				sum_d = sum_o = 0.0;
				avg_o_temp = new Point3D(0.0, 0.0, 0.0);
				avg_d_temp = new Point3D(0.0, 0.0, 0.0);

				foreach (int j in neighbors)
				{
					Point3D pj_orig = points_o[j];
					Point3D pj_dist = points_d[j];

					wij_x = neigh_o.DistanceTo(pj_orig);
					wij_y = neigh_d.DistanceTo(pj_dist);

					weight_o = (wij_x < double.Epsilon) ? 0.0 : 1 / wij_x;
					weight_d = (wij_y < double.Epsilon) ? 0.0 : 1 / wij_y;

					avg_o_temp += pj_orig * weight_o;
					avg_d_temp += pj_dist * weight_d;

					sum_o += weight_o;
					sum_d += weight_d;
				}

				gl_o = neigh_o - (avg_o_temp / sum_o);
				gl_d = neigh_d - (avg_d_temp / sum_d);

				if (sum_o != 0.0 && sum_d != 0.0)
					sum_gl += gl_o.SquareDistanceTo(gl_d);
				else if (sum_o != 0.0)
					sum_gl += gl_o.Sqr();
				else if (sum_d != 0.0)
					sum_gl += gl_d.Sqr();

				sum_p += neigh_o.SquareDistanceTo(neigh_d);

				ProgressInfo((double)(i + 1) / points_o.Length);
			}

			// Vypocet chyby.
			WriteLog("sump", sum_p);
			WriteLog("sumgl", sum_gl);
			// Example: Alpha 0.15, sum_p = 4, sum_gl = 1 and 10 vertices give (0.15 * 2 + 0.85 *
			// 1) / 10 = 0.115.
			return (_alpha * Math.Sqrt(sum_p) + (1 - _alpha) * Math.Sqrt(sum_gl)) / points_o.Length;
		}
	}
}
