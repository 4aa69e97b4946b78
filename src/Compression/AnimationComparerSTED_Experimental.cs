/*
 * Computes one error value between two animations of the same triangle mesh, frame by frame, where
 * both inputs share vertex indexing. Execute builds edge and vertex adjacency from frame 0's
 * triangles and keeps it between runs. It then runs three threaded passes. First, a spatial error
 * per frame from edge-length differences over vertex neighbourhoods. Second, windowed mean
 * reference motion per vertex, written into the shared speeds and counts arrays. Third, a temporal
 * error per frame from motion-length differences divided by those speeds. The speed pass must
 * finish before the temporal pass reads the arrays, and the two normalized errors are combined as
 * a weighted Euclidean norm.
 */
using System;
using System.Collections.Generic;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Compression
{
	/// <since>2.0</since>
	[PortInfo("AnimationA", "First input mesh")]
	[PortInfo("AnimationB", "Second input mesh")]
	[PortInfo("SpatialNormalizeConstant", "Normalization constant. Should be set to the distance of two most distant points in the first frame of the animation. The Distance module from Visualization can be used to evaluate it.")]
	[PortInfo("Error", "Resulting STED value")]
	class AnimationComparerSTED_Experimental : Module
	{

#region Public fields

		/// <summary>
		/// Used as dt, the time component of every motion length, sqrt(dx²+dy²+dz²+dt²). A vertex
		/// that does not move still gets a length of 0.0003, so the reference speeds that divide
		/// temporal differences stay positive.
		/// </summary>
		private double frameDistance=0.0003d;
		public double FrameDistance { get { return frameDistance; } set { frameDistance = value; } }
		/// <summary>
		/// In edgeDifferences, selects whether lengthSum accumulates original edge lengths (true)
		/// or squared lengths (false).
		/// </summary>
		private bool abs = true;
		public bool Abs { get { return abs; } set { abs = value; } }
		/// The size of the neighbourhood from which the errors are evaluated
		private int width = 1;
		/// <summary>
		/// Each step of neighbourhood growth adds all direct neighbours of the current vertex set.
		/// A width of 1 gives a vertex plus its 1-ring, and 2 gives the 2-ring.
		/// </summary>
		public int Width { get { return width; } set { width = value; } }
		/// <summary>
		/// A motion sample at frame j is added to every frame t in [j-wsize, j+wsize), clipped to
		/// [0, frameCount). With wsize 5 and j 3, frames 0 to 7 receive it.
		/// </summary>
		private int wsize = 5;
		public int SpeedWindowSize { get { return wsize; } set { wsize = value; } }
		/// <summary>
		/// Squared and multiplied by the squared temporal error in the final norm, so it scales the
		/// temporal term against the spatial one.
		/// </summary>
		private double weightingConstant = 9.144e-5d; //m/s, formerly 914.4 * 1e-6, which was in mm/s before the code change
		public double WeightingConstant { get { return weightingConstant; } set { weightingConstant = value; } }
		/// <summary>
		/// Forces the adjacency data to be rebuilt even when the first animation and the settings
		/// report no change.
		/// </summary>
		private bool recomputeIncidence = false;
		public bool RecomputeIncidence { get { return recomputeIncidence; } set { recomputeIncidence = value; } }

#endregion

		/// <summary>
		/// A null value here means adjacency has never been built, which triggers the build in
		/// Execute.
		/// </summary>
		private Line[] edgeIncidence;
		/// <summary>
		/// Maps each line to a dense id in first-seen order. These ids index the difs and eLengths
		/// arrays and fill the neighbourhood lists.
		/// </summary>
		private Dictionary<Line, int> edges;
		/// <summary>
		/// Per vertex, the ids of its incident edges. The next list holds its direct neighbours,
		/// and nbhoods holds the edge ids of its width-ring neighbourhood.
		/// </summary>
		private List<int>[] vertexEdgeIncidence;
		private List<int>[] vertexVertexIncidence;
		private List<int>[] nbhoods;
		private UniformDataArray original, distorted;
		private int pointCount=0, frameCount=0;
		private double lastResult=0;
		/// <summary>
		/// The reciprocal of the spatial normalization constant, applied to every displacement in
		/// the speed and temporal passes.
		/// </summary>
		private double invMaxDiag;
		private double dt;

		public AnimationComparerSTED_Experimental() : base()
		{
			this.AddInPort("AnimationA", typeof(UniformDataArray));
			this.AddInPort("AnimationB", typeof(UniformDataArray));
			this.AddInPort("SpatialNormalizeConstant",typeof(Scalar),false);
			this.AddOutPort("Error", typeof(Scalar));
		}

		public override void Execute()
		{
			// Returns the cached result without recomputing when the module reports unchanged data
			// and settings.
			if (IsAllDataSame() && IsAllUserSettingsSame()) { SetOutput("Error", new Scalar(lastResult)); return; }
			else {

				original = (UniformDataArray)GetInput("AnimationA");
				distorted = (UniformDataArray)GetInput("AnimationB");
				frameCount = original.Count;
				UnstrGrid frame0 = (UnstrGrid)original[0];
				// Point count and connectivity come from the first original frame. Every frame of
				// both inputs is indexed with these point ids.
				pointCount = frame0.Points.Count;
				double maxDiag=0;
				// A linked port value takes priority; otherwise the bounding-box diagonal of frame
				// 0 is used.
				if (GetInPort("SpatialNormalizeConstant").Link != null) { maxDiag = (double)(Scalar)GetInput("SpatialNormalizeConstant"); }
				else { maxDiag = frame0.BoundingBox.MaxDiag; }
				invMaxDiag = 1d / maxDiag;
				// Only the first triangle cell array of frame 0 defines the connectivity used for
				// all frames.
				UniformDataArray polys = frame0.GetCells(typeof(Triangle))[0];

				int eid = 0;
				if (edgeIncidence == null || RecomputeIncidence || !IsDataSame("AnimationA") || !IsAllUserSettingsSame())
				{
					edgeIncidence = new Line[polys.Count * 3];
					edges = new Dictionary<Line, int>();
					vertexEdgeIncidence = new List<int>[pointCount];
					vertexVertexIncidence = new List<int>[pointCount];
					nbhoods = new List<int>[pointCount];
					for (int k = 0; k < vertexEdgeIncidence.Length; k++)
					{
						vertexEdgeIncidence[k] = new List<int>();
						vertexVertexIncidence[k] = new List<int>();
						nbhoods[k] = new List<int>();
					}
					foreach (Triangle tri in polys) {
						Line tmp;
						int lid;

						// A new edge gets the id edges.Count before insertion, giving ids 0, 1, 2,
						// and so on. A line already in the dictionary reuses its id, so an edge
						// shared by two triangles is counted once.
						tmp = new Line(tri.V1, tri.V2, false);
						if (!edges.ContainsKey(tmp)) {
							lid = edges.Count;
							edges.Add(tmp, lid);
						} else lid = edges[tmp];

						tmp = new Line(tri.V2, tri.V3, false);
						int lid2;
						if (!edges.ContainsKey(tmp))
						{
							lid2 = edges.Count;
							edges.Add(tmp, lid2);
						}
						else lid2 = edges[tmp];

						tmp = new Line(tri.V3, tri.V1, false);
						int lid3;
						if (!edges.ContainsKey(tmp))
						{
							lid3 = edges.Count;
							edges.Add(tmp, lid3);
						}
						else lid3 = edges[tmp];

						// Each corner records the two triangle edges that touch it. The Contains
						// checks keep the lists free of duplicates across neighbouring triangles.
						if (!vertexEdgeIncidence[tri.V1].Contains(lid)) vertexEdgeIncidence[tri.V1].Add(lid);
						if (!vertexEdgeIncidence[tri.V1].Contains(lid3)) vertexEdgeIncidence[tri.V1].Add(lid3);

						if (!vertexEdgeIncidence[tri.V2].Contains(lid)) vertexEdgeIncidence[tri.V2].Add(lid);
						if (!vertexEdgeIncidence[tri.V2].Contains(lid2)) vertexEdgeIncidence[tri.V2].Add(lid2);

						if (!vertexEdgeIncidence[tri.V3].Contains(lid2)) vertexEdgeIncidence[tri.V3].Add(lid2);
						if (!vertexEdgeIncidence[tri.V3].Contains(lid3)) vertexEdgeIncidence[tri.V3].Add(lid3);

						// Adjacency is stored in both directions, so vertexVertexIncidence is
						// symmetric.
						if (!vertexVertexIncidence[tri.V1].Contains(tri.V2))
						{

							vertexVertexIncidence[tri.V1].Add(tri.V2);

						}
						if (!vertexVertexIncidence[tri.V2].Contains(tri.V1))
						{

							vertexVertexIncidence[tri.V2].Add(tri.V1);

						}

						if (!vertexVertexIncidence[tri.V1].Contains(tri.V3))
						{

							vertexVertexIncidence[tri.V1].Add(tri.V3);

						}
						if (!vertexVertexIncidence[tri.V3].Contains(tri.V1))
						{

							vertexVertexIncidence[tri.V3].Add(tri.V1);

						}

						if (!vertexVertexIncidence[tri.V2].Contains(tri.V3))
						{

							vertexVertexIncidence[tri.V2].Add(tri.V3);

						}
						if (!vertexVertexIncidence[tri.V3].Contains(tri.V2))
						{

							vertexVertexIncidence[tri.V3].Add(tri.V2);

						}

						eid++;

						this.ProgressInfo((double)eid / (double)polys.Count, 0, 4, "Analysing connectivity");
					}

					// For each vertex, the point set grows width times from the vertex itself.
					// Each round appends every neighbour of every point already in the set,
					// skipping points already present.
					for (int i = 0; i < nbhoods.Length; i++) {
						List<int> pts = new List<int>();
						pts.Add(i);
						for (int j = 0; j < width; j++)
						{
							List<int> tmp = new List<int>();
							foreach (int k in pts)
								foreach(int l in vertexVertexIncidence[k])
									tmp.Add(l);
							foreach (int l in tmp)
							{
								if (!pts.Contains(l)) pts.Add(l);
							}
						}
						// The neighbourhood is the set of distinct edges incident to any collected
						// point.
						foreach (int j in pts)
							foreach (int k in vertexEdgeIncidence[j])
								if (!nbhoods[i].Contains(k)) nbhoods[i].Add(k);
					}

				}

				dt = frameDistance;

				//first compute spatial error
				double spatialError = 0;
				this.ProgressInfo(0, 1, 4, "Computing spatial error");
				
				// Frame indices are boxed as objects for ThreadedExecution. Each per-frame result
				// is summed, so the order of summation does not change the total.
				object[] framesList = new object[frameCount];
				for (int i = 0; i < frameCount; i++) framesList[i]=i;
				ThreadedExecution<object, object> spat=new ThreadedExecution<object,object>(framesList, spatError, new ProgressInfoDelegate(this.ProgressInfo));
				object[] sres = spat.Execute();
				for (int i = 0; i < frameCount; i++)
				{
					spatialError += (double)sres[i];
				}

				double temporalError = 0;
				// Each speedCount call writes only its own point's column, so parallel calls touch
				// disjoint cells.
				speeds = new double[frameCount,pointCount];
				counts = new int[frameCount, pointCount];

				this.ProgressInfo(0, 2, 4, "Computing vertex speeds");
				object[] pointsList = new object[pointCount];
				for (int i = 0; i < pointCount; i++) pointsList[i] = i;
				ThreadedExecution<object, object> speco = new ThreadedExecution<object, object>(pointsList, speedCount, new ProgressInfoDelegate(this.ProgressInfo));
				object[] sres2 = speco.Execute();

				this.ProgressInfo(0, 3, 4, "Computing temporal error");

				object[] framesList2 = new object[frameCount-1];
				// Temporal work starts at frame 1 because each frame is compared with the one
				// before it.
				for (int i = 0; i < frameCount-1; i++) framesList2[i]=i+1;
				ThreadedExecution<object, object> temp = new ThreadedExecution<object, object>(framesList2, tempError, new ProgressInfoDelegate(this.ProgressInfo));
				object[] sres3 = temp.Execute();
				for (int i = 0; i < frameCount - 1; i++)
				{
					temporalError += (double)sres3[i];
				}
				
				//normalize errors
				spatialError /= pointCount * frameCount;
				temporalError /= pointCount * (frameCount - 1);

				// For example, a spatial error of 0.01 and a temporal error of 50 give 50 ×
				// 9.144e-5 = 0.004572. The result is sqrt(0.0001 + 0.0000209), which is about
				// 0.011.
				double error = Math.Sqrt(spatialError * spatialError + weightingConstant * weightingConstant * temporalError * temporalError);
				WriteLog("Spatial error", spatialError);
				WriteLog("Temporal error", temporalError);
				WriteLog("Overal error", error);
				SetOutput("Error", new Scalar(error));
				lastResult = error;
			}
		}

		/// <summary>
		/// This method will compute the Euclidean distance of the a point's motion vectors and the speed attenuation factor based on the reference speed of the point
		/// </summary>
		/// <param name="point">a point ID</param>
		/// <param name="parameters">nothing</param>
		/// <returns>nothing</returns>
		private object speedCount(object point, params object[] parameters)
		{
			// Motion length is built from original positions only, so speeds describe the
			// reference animation's motion and not the distorted one's.
			int pid = (int)point;
			for (int j = 1; j < frameCount; j++)
			{
				UnstrGrid orig = (UnstrGrid)original[j];
				UnstrGrid distr = (UnstrGrid)distorted[j];
				UnstrGrid porig = (UnstrGrid)original[j-1];
				UnstrGrid pdistr = (UnstrGrid)distorted[j-1];
				Point3D p1 = (Point3D)porig.Points[pid] ;
				Point3D p2 = (Point3D)pdistr.Points[pid];
				Point3D v1 = (Point3D)orig.Points[pid] ;
				Point3D v2 = (Point3D)distr.Points[pid];
				double ix = (p1.X - v1.X) * invMaxDiag;
				double iy = (p1.Y - v1.Y) * invMaxDiag;
				double iz = (p1.Z - v1.Z) * invMaxDiag;
				double mov = Math.Sqrt(ix * ix + iy * iy + iz * iz + dt * dt);

				// tmax is exclusive. With frameCount 10, wsize 5 and j 8, the sample reaches
				// frames 3 through 9.
				int tmin = Math.Max(0, j-wsize), tmax = Math.Min(frameCount, j+wsize);

				for (int t = tmin; t < tmax; t++)
				{
					speeds[t, pid] += mov;
					counts[t, pid]++;
				}
			}			
			return null;
		}

		/// <summary>
		/// Compute temporal error for a specific frame.
		/// </summary>
		/// <param name="frame">frame ID</param>
		/// <param name="parameters">none</param>
		/// <returns>error</returns>
		private object tempError(object frame, params object[] parameters)
		{
			// The squared error for each point is ((mov2 - mov) / speed)². mov and mov2 are the
			// point's motion lengths from frame f-1 to f in the original and distorted animations.
			// speed is that point's windowed mean reference motion at frame f.
			int f = (int)frame;
			double temporalError = 0;
			
			//First compute pure temporal error.
				//First, find reference speed
				for (int pid = 0; pid < pointCount; pid++)
				{

					UnstrGrid o=(UnstrGrid)original[f], d=(UnstrGrid)distorted[f], po=(UnstrGrid)original[f-1], pd=(UnstrGrid)distorted[f-1];

						Point3D p1 = (Point3D)po.Points[pid] ;
						Point3D p2 = (Point3D)pd.Points[pid] ;
						Point3D v1 = (Point3D)o.Points[pid] ;
						Point3D v2 = (Point3D)d.Points[pid] ;
						//movement vector i,j,z coords
						double ix = (p1.X - v1.X) * invMaxDiag;
						double iy = (p1.Y - v1.Y) * invMaxDiag;
						double iz = (p1.Z - v1.Z) * invMaxDiag;
						double mov = Math.Sqrt(ix * ix + iy * iy + iz * iz + dt * dt);
						//movement vector i',j',z' (prime) coords, i.e. the second vertex movement
						ix = (p2.X - v2.X) * invMaxDiag;
						iy = (p2.Y - v2.Y) * invMaxDiag;
						iz = (p2.Z - v2.Z) * invMaxDiag;
						double mov2 = Math.Sqrt(ix * ix + iy * iy + iz * iz + dt * dt);
						//temporal error: abs(|i'|-|i|)
						double err = mov2 - mov;
						// Every motion sample includes dt, so the mean is at least dt when dt is
						// positive. A vertex that is still in both animations gives mov = mov2 =
						// dt and zero error.
						double speed = speeds[f, pid] / (double)counts[f,pid];
						err /= speed;
						temporalError += err * err;
											
				}
				return temporalError;
		}

		private double[,] speeds;
		private int[,] counts;

		/// <summary>
		/// Compute spatial error for a specific frame
		/// </summary>
		/// <param name="frame">frame ID</param>
		/// <param name="parameters">none</param>
		/// <returns>error</returns>
		private object spatError(object frame, params object[] parameters)
		{
			// For each vertex, w is the summed edge differences over the summed original edge
			// lengths. The vertex error is the square root of the length-weighted variance of each
			// edge's difference-per-length around w. That error is then weighted by the
			// neighbourhood's mean edge length and summed.
			int fid = (int)frame;
			double spatialError = 0;
			//then compute spatial error
			double[] dErrOrig;
			// edgeDifferences fills eLengths with the original edge lengths for this frame,
			// indexed by edge id.
			double[] eLengths = new double[edges.Count];
			double lengthSum = 0;
			dErrOrig = edgeDifferences(original, distorted, edges, ref lengthSum, 0, fid, eLengths);
			for (int i = 0; i < pointCount; i++)
			{
				double sum = 0;
				double norm = 0;
				int count = 0;
				foreach (int j in nbhoods[i])
				{
					sum += dErrOrig[ j];
					norm += eLengths[j];
					count++;
				}
				double w = sum / norm;
				// When every neighbourhood edge has zero length, 0/0 gives NaN and the vertex is
				// skipped.
				if (double.IsNaN(w)) continue;
				sum = 0;
				foreach (int j in nbhoods[i])
				{
					// Edges of near-zero length are left out of the variance to avoid dividing by
					// their length.
					if (eLengths[j] > double.Epsilon)
						sum += ((dErrOrig[j] / eLengths[j] - w) * (dErrOrig[j] / eLengths[j] - w) * eLengths[j]);
				}
				double vertexSpatialError = Math.Sqrt(sum / norm);
				double weight = norm / count;
				spatialError += vertexSpatialError * weight;
				if (double.IsNaN(spatialError)) { this.WriteDebug("Hergot"); }
			}
			return spatialError;
		}



		/// <summary>
		/// This method computes the success of a simplification result. 
		/// The smaller the result, the better. The special case 0 means perfect similarity.
		/// </summary>
		/// <param name="original">The original mesh. The two meshes have to have the same number of polygons, of the same type and with identically indexed vertices.</param>
		/// <param name="distorted">The distorted mesh</param>
		private double[] edgeDifferences(UniformDataArray original, UniformDataArray distorted, Dictionary<Line,int> edges, ref double lengthSum, double zeroLengthPenalty, int f, double[] els)
		{
			double[] difs = new double[edges.Count];
			UnstrGrid o=(UnstrGrid)original[f], d=(UnstrGrid)distorted[f];
			// Differences are scaled by this frame's own original bounding-box diagonal, not by
			// the invMaxDiag used for motion.
			double maxDiag = o.BoundingBox.MaxDiag;
			int eid = 0;
			// eid counts keys in enumeration order. The neighbourhood lists expect this to match
			// the ids stored as dictionary values.
			foreach (Line tmp in edges.Keys)
			{
				Point3D v1 = (Point3D)o.Points[tmp.V2] - (Point3D)o.Points[tmp.V1];
				Point3D v2 = (Point3D)d.Points[tmp.V2] - (Point3D)d.Points[tmp.V1];
				els[eid] = v1.Abs();
				double dif = els[eid] - v2.Abs();
				if (abs) lengthSum += v1.Abs(); else lengthSum += v1.DotProduct(v1);
				double maxLength = maxDiag;
				// An original edge of zero length gets zeroLengthPenalty, which is 0 when called
				// from spatError, in place of a scaled difference.
				if (v1.Abs() > 0) dif /= maxLength; else dif = zeroLengthPenalty;
				difs[eid] = dif;
				eid++;
			}


			return difs;

		}





	}
}
