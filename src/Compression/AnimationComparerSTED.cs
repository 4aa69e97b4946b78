/*
 * Measures how far a distorted mesh animation (AnimationB) deviates from a reference animation
 * (AnimationA), output as the Error scalar. Execute builds edge and vertex adjacency from the
 * triangles of the reference's first frame, then runs three parallel passes through
 * ThreadedExecution: spatError per frame, speedCount per point, tempError per frame transition.
 * The passes share the normalization factor, the edge map, the neighborhoods and the speed tables,
 * so their order in Execute matters. The spatial and temporal averages are combined as sqrt(Espat²
 * + (WeightingConstant·Etemp)²). When inputs and settings are unchanged, the cached result is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Compression
{
    [PortInfo("AnimationA", "First input mesh")]
    [PortInfo("AnimationB", "Second input mesh")]
    [PortInfo("SpatialNormalizeConstant", "Normalization constant. Should be set to the distance of two most distant points in the first frame of the animation. The Distance module from Visualization can be used to evaluate it.")]
    [PortInfo("Error", "Resulting STED value")]
    class AnimationComparerSTED : Module
    {
        private Line[] edgeIncidence;
        /// <summary>
        /// Maps each distinct Line to a sequential id (0, 1, 2, ...) in the order its triangles are
        /// met; the ids index relativeDiffs, edgels and the lists below.
        /// </summary>
        private Dictionary<Line, int> edges;
        /// <summary>
        /// Per point, the ids of edges touching it, without duplicates.
        /// </summary>
        private List<int>[] vertexEdgeIncidence;
        /// <summary>
        /// Per point, its one-ring neighbor points; filled in both directions for every triangle
        /// side.
        /// </summary>
        private List<int>[] vertexVertexIncidence;
        /// <summary>
        /// Per point, the ids of all edges touching any vertex within Width rings of it; these
        /// edges drive the local spatial error.
        /// </summary>
        private List<int>[] nbhoods;
        /// <summary>
        /// One Scalar array per frame holding each point's spatial error; each spatError task
        /// writes only its own frame slot.
        /// </summary>
        private UniformDataArray[] spatialErrorAttributes;
        private UniformDataArray original, distorted;
        /// <summary>
        /// Reciprocal of the size constant; every displacement is multiplied by it so the errors
        /// are relative to model size.
        /// </summary>
        private double invMaxDiag;
        /// <summary>
        /// Indexed [frame, point]: sum of the reference speeds falling in that frame's window,
        /// divided by counts to give the mean speed used in tempError.
        /// </summary>
        private double[,] speeds;
        private int[,] counts;
        private UniformDataArray anim;

        private bool addSpatialErrorAttribute = false;
        public bool AddSpatialErrorAttribute
        {
            get { return addSpatialErrorAttribute; }
            set { addSpatialErrorAttribute = value; }
        }

        /// <summary>
        /// Added under the square root of every speed as a time term, so each speed is at least
        /// this value.
        /// </summary>
        private double frameDistance = 3E-4;
        public double FrameDistance
        {
            get { return frameDistance; }
            set { frameDistance = value; }
        }

        /// <summary>
        /// Number of ring-growth steps used to build each point's neighborhood.
        /// </summary>
        private int width = 1;
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        /// <summary>
        /// Half-width of the frame window over which reference speeds are averaged; it must be at
        /// least 1 so frames from 1 onward get a nonzero count.
        /// </summary>
        private int wsize = 5;
        public int SpeedWindowSize
        {
            get { return wsize; }
            set { wsize = value; }
        }

        /// <summary>
        /// Scales the temporal term against the spatial one in the final combination.
        /// </summary>
        private double weightingConstant = 0.00009144;
        public double WeightingConstant
        {
            get { return weightingConstant; }
            set { weightingConstant = value; }
        }

        private bool recomputeIncidence = false;
        public bool RecomputeIncidence
        {
            get { return recomputeIncidence; }
            set { recomputeIncidence = value; }
        }

        private int pointCount = 0;
        private int frameCount = 0;

        public AnimationComparerSTED()
        {
            AddInPort("AnimationA", typeof(UniformDataArray));
            AddInPort("AnimationB", typeof(UniformDataArray));
            // Execute checks whether this port is linked and otherwise uses the first frame's
            // bounding-box diagonal.
            AddInPort("SpatialNormalizeConstant", typeof(Scalar), false);
            AddOutPort("Error", typeof(Scalar));
            // Only set when AddSpatialErrorAttribute is on; carries the distorted frames with a
            // per-point STEDspat attribute.
            AddOutPort("Animation", typeof(UniformDataArray));
        }

        /// <summary>
        /// Cached value returned when neither inputs nor settings have changed since the last run.
        /// </summary>
        private double lastResult = 0;

        public override void Execute()
        {
            // The cache shortcut also re-emits the last annotated animation; this matches because
            // an unchanged setting means anim was built on the last full run.
            if (IsAllDataSame() && IsAllUserSettingsSame())
            {
                SetOutput("Error", new Scalar(lastResult));
                if (addSpatialErrorAttribute)
                {
                    SetOutput("Animation", anim);
                }

                return;
            }

            original = (UniformDataArray) GetInput("AnimationA");
            distorted = (UniformDataArray) GetInput("AnimationB");
            // Both animations are indexed with the reference's frame count and point indices, so
            // they must have the same number of frames and matching point order.
            frameCount = original.Count;

            UnstrGrid firstCell = (UnstrGrid)original[0];
            pointCount = firstCell.Points.Count;

            double maxDiag = 0;
            if (GetInPort("SpatialNormalizeConstant").Link != null)
            {
                maxDiag = (Scalar)GetInput("SpatialNormalizeConstant");
            }
            else
            {
                maxDiag = firstCell.BoundingBox.MaxDiag;
            }

            invMaxDiag = 1.0 / maxDiag;

            // Connectivity comes from the first triangle cell array of the reference's first frame
            // and is reused for every frame of both animations.
            UniformDataArray faceArray = firstCell.GetCells(typeof(Triangle))[0];

            int faceIndex = 0;
            // Adjacency is rebuilt only when missing, forced, when the reference changed or when a
            // setting such as Width changed; otherwise the previous tables are reused.
            if (edgeIncidence == null || recomputeIncidence || !IsDataSame("AnimationA") || !IsAllUserSettingsSame())
            {
                edgeIncidence = new Line[faceArray.Count * 3];
                edges = new Dictionary<Line, int>();
                vertexEdgeIncidence = new List<int>[pointCount];
                vertexVertexIncidence = new List<int>[pointCount];
                nbhoods = new List<int>[pointCount];
                for (int pointIndex = 0; pointIndex < vertexEdgeIncidence.Length; pointIndex++)
                {
                    vertexEdgeIncidence[pointIndex] = new List<int>();
                    vertexVertexIncidence[pointIndex] = new List<int>();
                    nbhoods[pointIndex] = new List<int>();
                }

                foreach (Triangle tri in faceArray)
                {
                    // Each triangle side either gets the next free id or reuses the id already
                    // stored for that Line.
                    Line edgel1 = new Line(tri.V1, tri.V2);
                    int e12;
                    if (!edges.ContainsKey(edgel1))
                    {
                        e12 = edges.Count;
                        edges.Add(edgel1, e12);
                    }
                    else
                    {
                        e12 = edges[edgel1];
                    }

                    Line edgel2 = new Line(tri.V2, tri.V3);
                    int e23;
                    if (!edges.ContainsKey(edgel2))
                    {
                        e23 = edges.Count;
                        edges.Add(edgel2, e23);
                    }
                    else
                    {
                        e23 = edges[edgel2];
                    }

                    Line edgel3 = new Line(tri.V3, tri.V1);
                    int e31;
                    if (!edges.ContainsKey(edgel3))
                    {
                        e31 = edges.Count;
                        edges.Add(edgel3, e31);
                    }
                    else
                    {
                        e31 = edges[edgel3];
                    }

                    // Each vertex records the two sides of the triangle that meet at it.
                    if (!vertexEdgeIncidence[tri.V1].Contains(e12)) vertexEdgeIncidence[tri.V1].Add(e12);
                    if (!vertexEdgeIncidence[tri.V1].Contains(e31)) vertexEdgeIncidence[tri.V1].Add(e31);

                    if (!vertexEdgeIncidence[tri.V2].Contains(e12)) vertexEdgeIncidence[tri.V2].Add(e12);
                    if (!vertexEdgeIncidence[tri.V2].Contains(e23)) vertexEdgeIncidence[tri.V2].Add(e23);

                    if (!vertexEdgeIncidence[tri.V3].Contains(e23)) vertexEdgeIncidence[tri.V3].Add(e23);
                    if (!vertexEdgeIncidence[tri.V3].Contains(e31)) vertexEdgeIncidence[tri.V3].Add(e31);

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

                    faceIndex++;
                    ProgressInfo(faceIndex / (double) faceArray.Count, 0, 4, "Analysing connectivity");
                }

                #region Compute vertex neighborhoods
                // Grows each point's vertex set Width times through the one-ring lists, e.g. Width
                // 1 gives the point plus its direct neighbors.
                for (int pointIndex = 0; pointIndex < nbhoods.Length; pointIndex++)
                {
                    List<int> nbhelement = new List<int>();
                    nbhelement.Add(pointIndex);

                    for (int w = 0; w < width; w++)
                    {
                        // growth element neighborhood
                        List<int> newnbh = new List<int>();

                        // Neighbors of the whole current set are gathered first and merged
                        // afterwards, so the set is not changed while being enumerated.
                        foreach (int vertex in nbhelement)
                        {
                            foreach (int nbvert in vertexVertexIncidence[vertex])
                            {
                                newnbh.Add(nbvert);
                            }
                        }

                        foreach (int newvert in newnbh)
                        {
                            if (!nbhelement.Contains(newvert)) nbhelement.Add(newvert);
                        }
                    }

                    // Converts the vertex neighborhood into the set of edges touching any of its
                    // vertices.
                    foreach (int vertex in nbhelement)
                    {
                        foreach (int edge in vertexEdgeIncidence[vertex])
                        {
                            if (!nbhoods[pointIndex].Contains(edge)) nbhoods[pointIndex].Add(edge);
                        }
                    }
                }
                #endregion
            }

            double sumEspat = 0;

            ProgressInfo(0, 1, 4, "Computing spatial error");
            object[] frameIndices = new object[frameCount];
            for (int frame = 0; frame < frameCount; frame++)
            {
                frameIndices[frame] = frame;
            }

            // Allocated before the parallel pass so each frame task only fills its own slot.
            if (addSpatialErrorAttribute)
                spatialErrorAttributes = new UniformDataArray[frameCount];

            // One spatError task per frame; tasks only read the shared tables and allocate their
            // own edge buffers.
            ThreadedExecution<object, object> engine = new ThreadedExecution<object, object>(frameIndices, spatError, new ProgressInfoDelegate(ProgressInfo));

            object[] result = engine.Execute();

            // Sums the per-frame spatial errors; each frame's value is already a sum over its
            // points.
            for (int i = 0; i < frameCount; i++)
            {
                sumEspat += (double)result[i];
            }

            // compute average speed of every vertex to prevent divisions by zero in the next phase

            double sumEtemp = 0;
            ProgressInfo(0, 2, 4, "Computing vertex speeds");

            // Fresh tables each run, because speedCount accumulates into them with +=.
            speeds = new double[frameCount, pointCount];
            counts = new int[frameCount, pointCount];

            frameIndices = new object[pointCount];
            // One task per point; each task writes only its own column of speeds and counts, so
            // parallel tasks never touch the same cell.
            for (int frame = 0; frame < pointCount; frame++)
            {
                frameIndices[frame] = frame;
            }

            engine = new ThreadedExecution<object, object>(frameIndices, speedCount, new ProgressInfoDelegate(ProgressInfo));

            result = engine.Execute();

            ProgressInfo(0, 3, 4, "Computing temporal error");
            // Transitions start at frame 1, each comparing a frame with its predecessor, giving
            // frameCount - 1 tasks.
            frameIndices = new object[frameCount - 1];
            for (int frame = 1; frame < frameCount; frame++)
            {
                frameIndices[frame - 1] = frame;
            }

            engine = new ThreadedExecution<object, object>(frameIndices, tempError, new ProgressInfoDelegate(ProgressInfo));

            result = engine.Execute();

            for (int i = 0; i < frameCount - 1; i++)
            {
                sumEtemp += (double)result[i];
            }

            // Averages per point per frame for the spatial term and per point per transition for
            // the temporal term; with a single frame the temporal divisor is zero and the result
            // becomes NaN.
            sumEspat /= (pointCount * frameCount);
            sumEtemp /= (pointCount * (frameCount - 1));
            // Example: Espat 0.01 and Etemp 10 with the default weight give sqrt(0.0001 +
            // 0.0009144²) ≈ 0.01004.
            double sted = Math.Sqrt(sumEspat * sumEspat + weightingConstant * weightingConstant * sumEtemp * sumEtemp);

            WriteLog("Spatial error", sumEspat);
            WriteLog("Temporal error", sumEtemp);
            WriteLog("Overal error", sted);

            SetOutput("Error", new Scalar(sted));
            lastResult = sted;

            if (addSpatialErrorAttribute)
            {
                anim = new UniformDataArray(typeof(UnstrGrid), frameCount);

                for (int i = 0; i < frameCount; i++)
                {
                    // The STEDspat attribute is attached to the copy returned by ShallowCopy
                    // rather than to the input frame.
                    anim[i] = ((UnstrGrid) distorted[i]).ShallowCopy();
                    ((UnstrGrid)anim[i]).AddPointAttrs("STEDspat", spatialErrorAttributes[i]);
                }

                SetOutput("Animation", anim);
            }
        }

        /// <summary>
        /// Computes the reference speed of one point at each transition and spreads it over the
        /// surrounding frame window.
        /// </summary>
        private object speedCount(object point, params object[] parameters)
        {
            int pointIndex = (int)point;

            for (int frame = 1; frame < frameCount; frame++)
            {
                UnstrGrid curr = (UnstrGrid)original[frame];
                UnstrGrid currd = (UnstrGrid)distorted[frame];
                UnstrGrid prev = (UnstrGrid)original[frame - 1];
                UnstrGrid prevd = (UnstrGrid)distorted[frame - 1];

                Point3D prevp = (Point3D) prev.Points[pointIndex];
                Point3D prevdp = (Point3D)prevd.Points[pointIndex];

                Point3D currp = (Point3D)curr.Points[pointIndex];
                Point3D currdp = (Point3D)currd.Points[pointIndex];

                // compute differences
                double vx = (prevp.X - currp.X) * invMaxDiag;
                double vy = (prevp.Y - currp.Y) * invMaxDiag;
                double vz = (prevp.Z - currp.Z) * invMaxDiag;

                // Speed is the normalized displacement length with frameDistance as an extra
                // component, e.g. displacement 0 gives exactly frameDistance.
                double spddiff = Math.Sqrt(vx*vx + vy*vy + vz*vz + frameDistance*frameDistance);

                // Frame f receives transitions frame with f - wsize < frame <= f + wsize; with
                // wsize 5, frame 0 gets transitions 1 to 5 (count 5) and frame 10 gets transitions
                // 6 to 15.
                for (int f = Math.Max(0, frame - wsize); f < Math.Min(frameCount, frame + wsize); f++)
                {
                    speeds[f, pointIndex] += spddiff;
                    counts[f, pointIndex]++;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the sum, over all points, of the absolute relative speed difference between the
        /// two animations at one transition.
        /// </summary>
        private object tempError(object frame, params object[] parameters)
        {
            int frameIndex = (int) frame;

            double Etemp = 0;
            
            UnstrGrid curr = (UnstrGrid)original[frameIndex];
            UnstrGrid currd = (UnstrGrid)distorted[frameIndex];
            UnstrGrid prev = (UnstrGrid) original[frameIndex - 1];
            UnstrGrid prevd = (UnstrGrid) distorted[frameIndex - 1];

            for (int pointIndex = 0; pointIndex < pointCount; pointIndex++)
            {
                Point3D prevp = (Point3D)prev.Points[pointIndex];
                Point3D prevdp = (Point3D)prevd.Points[pointIndex];

                Point3D currp = (Point3D)curr.Points[pointIndex];
                Point3D currdp = (Point3D)currd.Points[pointIndex];

                double px = (prevp.X - currp.X) * invMaxDiag;
                double py = (prevp.Y - currp.Y) * invMaxDiag;
                double pz = (prevp.Z - currp.Z) * invMaxDiag;

                double oriSpd = Math.Sqrt(px*px + py*py + pz*pz + frameDistance*frameDistance);

                double dx = (prevdp.X - currdp.X) * invMaxDiag;
                double dy = (prevdp.Y - currdp.Y) * invMaxDiag;
                double dz = (prevdp.Z - currdp.Z) * invMaxDiag;

                double dSpd = Math.Sqrt(dx*dx + dy*dy + dz*dz + frameDistance*frameDistance);

                double nom = dSpd - oriSpd;

                // Mean reference speed over the window; since each speed is at least
                // frameDistance, this is nonzero whenever frameDistance is nonzero and the count
                // is at least one.
                double denom = speeds[frameIndex, pointIndex] / counts[frameIndex, pointIndex];

                // Example: reference speed 0.02, distorted 0.03, window mean 0.025 add 0.4 to
                // Etemp.
                Etemp += Math.Abs(nom / denom);
            }

            return Etemp;
        }

        /// <summary>
        /// Returns the sum, over all points, of the length-weighted standard deviation of relative
        /// edge-length changes in each point's neighborhood for one frame.
        /// </summary>
        private object spatError(object frame, params object[] parameters)
        {
            int frameIndex = (int) frame;

            double Espat = 0;
            double[] relativeDiffs;
            // Per-task buffer filled by edgeDifferences with the reference edge lengths, used as
            // weights.
            double[] edgels = new double[edges.Count];

            // Zero-length reference edges get a relative change of 0 instead of a division by
            // zero.
            relativeDiffs = edgeDifferences(original, distorted, edges, 0, frameIndex, edgels);

            if (addSpatialErrorAttribute)
                spatialErrorAttributes[frameIndex] = new UniformDataArray(typeof(Scalar), pointCount);

            for (int pointIndex = 0; pointIndex < pointCount; pointIndex++)
            {
                    // average difference in neighborhood
                    double sum = 0;
                    double elsum = 0;

                    int i = 0;
                    foreach (int el in nbhoods[pointIndex])
                    {
                        sum += relativeDiffs[el] * edgels[el];
                        elsum += edgels[el];
                        i++;
                    }

                    // Length-weighted mean change; an empty neighborhood or all-zero lengths give
                    // 0/0 = NaN, and that point then adds nothing and gets no attribute value.
                    double average = sum / elsum;
                    double err = 0;

                    if (!double.IsNaN(average))
                    {
                        sum = 0;
                        foreach (int el in nbhoods[pointIndex])
                        {
                            // Near-zero edges are left out of the variance sum, but their length
                            // stays in elsum.
                            if (edgels[el] > double.Epsilon)
                            {
                                double av = relativeDiffs[el] - average;
                                sum += av*av*edgels[el];
                            }
                            else
                            {
                                WriteDebug("Degenerate edge detected in input mesh (almost zero length) - check mesh consistency.");
                            }
                        }
                        // Example: lengths 1 and 3 with changes 0.1 and 0.2 give mean 0.175 and
                        // sqrt((0.075²·1 + 0.025²·3)/4) ≈ 0.0433.
                        err = Math.Sqrt(sum/elsum);

                        if (addSpatialErrorAttribute)
                        {
                            spatialErrorAttributes[frameIndex][pointIndex] = new Scalar(err);
                        }

                        Espat += err;

                        if (double.IsNaN(Espat))
                        {
                            WriteDebug("Not a number found in resulting spatial error. Check input data.");
                        }
                    }
                }

            return Espat;
        }
        
        /// <summary>
        /// Returns the relative length change of every edge in frame f and writes reference lengths
        /// into els; both arrays are indexed by the edge's position in the key enumeration, which
        /// callers use as the id stored in edges.
        /// </summary>
        private double[] edgeDifferences(UniformDataArray original, UniformDataArray distorted, Dictionary<Line, int> edges, double zeroLengthPenalty, int f, double[] els)
        {
            double[] r = new double[edges.Count];
            UnstrGrid currOrig = (UnstrGrid) original[f];
            UnstrGrid currDist = (UnstrGrid) distorted[f];

            int i = 0;
            foreach (Line key in edges.Keys)
            {
                // Edge vector from V1 to V2, taken in the reference and the distorted frame with
                // the same point indices.
                Point3D dEl = (Point3D) currOrig.Points[key.V2] - (Point3D) currOrig.Points[key.V1];
                Point3D dEl2 = (Point3D) currDist.Points[key.V2] - (Point3D) currDist.Points[key.V1];

                double solEl = dEl.Abs();
                double dstEl = dEl2.Abs();

                els[i] = solEl;
                // Positive when the distorted edge is shorter, e.g. reference 2 and distorted 1.5
                // give 0.25; stretching gives negative values.
                double val = (solEl - dstEl) / solEl;
                // The quotient above is replaced by the penalty when the reference edge has zero
                // length, so no infinity or NaN is stored.
                if (solEl == 0) val = zeroLengthPenalty;

                r[i] = val;
                i++;
            }

            return r;
        }
    }
}
