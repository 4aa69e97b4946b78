/*
 * Computes a squared-error measure between an original and a distorted mesh and publishes it as a
 * Scalar on OutMSE. Execute reads both grids and calls CalculateError, which pairs points by index
 * and sums their squared distances. With Normalize on, the sum is divided by half the summed
 * squared edge lengths of the original triangles; otherwise it is divided by the point count,
 * giving the mean squared distance.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Compression
{
	/// <summary>
	/// Module: MeshComparerMSE
	/// Description: Method for computing MSE by using two mesh as inputs.
	/// Version: 1.3.1
	/// Date: 11.04.2013
	/// </summary>
	[PortInfo("OutMSE", "Mean square error.")]
	[PortInfo("InMeshOriginal", "Original version of the input mesh.")]
	[PortInfo("InMeshDistorted", "Distorted version of the input mesh.")]
	class MeshComparerMSE : Module
	{
		private Scalar _res;
		private bool _done = false;
		private bool normalize = true;
		public MeshComparerMSE():base()
		{
			AddInPort("InMeshOriginal", typeof(UnstrGrid));
			AddInPort("InMeshDistorted", typeof(UnstrGrid));
			AddOutPort("OutMSE", typeof(Scalar));
		}
		public bool Normalize {
			get { return this.normalize; }
			set { this.normalize = value; }
		}
		public override void Execute()
		{
			// Reuses the stored _res only when _done is set and both inputs and user settings are
			// unchanged.
			if (_done && IsAllDataSame() && IsAllUserSettingsSame())
				SetOutput("OutMSE", (IDataObject)_res, true);
			else
			{
				UnstrGrid origMesh = (UnstrGrid)GetInput("InMeshOriginal");
				UnstrGrid distMesh = (UnstrGrid)GetInput("InMeshDistorted");
				_res = (Scalar)CalculateError(origMesh, distMesh);
				WriteLog("MeanSquaredError", (double)_res);
				SetOutput("OutMSE", (IDataObject)_res, false);
			}
		}
		private double CalculateError(UnstrGrid original, UnstrGrid distorted)
		{
			Point3D[] origPoints = (Point3D[])((FennoniaArray)original.Points).Array;
			Point3D[] distPoints = (Point3D[])((FennoniaArray)distorted.Points).Array;
			Point3D origPoint, distPoint;
			double origNorm = 0;
			double res = 0;
			// At least 1 so the modulo below never divides by zero; 250 points give 2, reporting
			// progress every second point.
			int progressDistance = Math.Max(1, origPoints.Length/100);
			if (this.normalize) {
				foreach (Triangle triangle in ((FennoniaArray)original.GetCells(typeof(Triangle))[0])) {
					origNorm += origPoints [triangle.V1].SquareDistanceTo (origPoints [triangle.V2]);
					origNorm += origPoints [triangle.V1].SquareDistanceTo (origPoints [triangle.V3]);
					origNorm += origPoints [triangle.V2].SquareDistanceTo (origPoints [triangle.V3]);
				}
				// Halved because an edge shared by two triangles was added once for each of them.
				origNorm *= 0.5;
			}
			for (int i = 0; i < origPoints.Length; i++)
			{
				origPoint = origPoints[i];
				// The distorted mesh must have at least as many points as the original, in the
				// same order.
				distPoint = distPoints[i];
				res += origPoint.SquareDistanceTo(distPoint);
				if (i % progressDistance == 0) ProgressInfo((double)(i + 1) / origPoints.Length);
			}
			ProgressInfo(1.0);
			if (this.normalize) return res / origNorm;
			else return res / original.Points.Count;
		}
	}
}
