/*
 * Produces a distorted copy of an animation, a sequence of unstructured grids indexed by the same
 * vertex numbers, by adding a displacement to each vertex in each frame. Execute reads the input
 * port and copies every frame with a fresh point array sized from frame 0. It then fills those
 * points according to the selected DistortionType, using Gaussian noise from the polar-method
 * helper or sine waves over space or time. Several modes scale the displacement by per-vertex edge
 * length, whole-trajectory motion or windowed local motion, each divided by its mean so the
 * average factor is 1. Property setters flag a change so that Execute recomputes even when the
 * input is unchanged.
 */
using System;
using System.Collections.Generic;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using System.ComponentModel;

using System.Linq;
using System.Windows.Forms;


namespace Jaldefen.Fennonia.Compression
{
    [PortInfo("Input animation", "Input original animation" )]
    [PortInfo("Output animation", "Distorted animation" )]
    class AnimationDistorter : Module 
    {
        #region Private members
        
        /// <summary>
        /// Each of the eleven values has its own case in Execute's switch; a value added here
        /// without a case leaves the output points unfilled.
        /// </summary>
        public enum DistortionType { Gauss = 0, GaussConst, GaussConstLength, GaussTraj, GaussTrajLocal, GaussTemp, SinSpat, SinTemp, SinSpatTraj, SinTempTraj, SinTempTrajLocal };
        private DistortionType distortion;

        /// <summary>
        /// One generator is shared by every instance and every Gauss call, and it is not seeded, so
        /// each run draws a different sequence.
        /// </summary>
        private static Random r = new Random();

        /// <summary>
        /// Set by each property setter and cleared at the end of Execute; while it is false,
        /// Execute may skip its work.
        /// </summary>
        private bool paramsChanged = false;
        private double amount = 1.0;
        private double freq = 1.0;

        #endregion Private members


        #region Helper methods

        //Marsaglia's polar method
        public static double Gauss(double amount)
        {
            double a, b, c;
            do
            {
                a = -1.0 + 2.0 * r.NextDouble();
                b = -1.0 + 2.0 * r.NextDouble();
                c = a * a + b * b;
            }
            while (c > 1.0 || c == 0.0);
            return amount * b * Math.Sqrt(-2.0 * Math.Log(c) / c);
        }

        /// <summary>
        /// For each vertex, averages over its distinct incident triangle edges the edge length
        /// summed across all frames. The triangles are taken from frame 0 only, so every frame must
        /// use the same connectivity. For example, a vertex with two edges whose totals are 3.0 and
        /// 5.0 gets (3 + 5) / 2 = 4.0.
        /// </summary>
        private double[] edgeLengths(UniformDataArray data)
        {
            UnstrGrid grid = (UnstrGrid)data[0];
            int[] counts = new int[grid.Points.Count];
            double[] lengths = new double[grid.Points.Count];
            List<Line> edges = new List<Line>();

            UniformDataArray attachedTriangles = grid.GetCells(typeof(Triangle))[0];
            // Each triangle contributes three edges, and an edge shared by neighbouring triangles
            // is counted only once because ProcessLine skips edges already listed.
            foreach (Triangle t in attachedTriangles)
            {
                Line l1 = new Line(t.V1, t.V2, false);
                ProcessLine(data, counts, lengths, edges, l1);
                Line l2 = new Line(t.V1, t.V3, false);
                ProcessLine(data, counts, lengths, edges, l2);
                Line l3 = new Line(t.V3, t.V2, false);
                ProcessLine(data, counts, lengths, edges, l3);
            }
            // counts[i] holds the number of distinct edges that touch vertex i, so this turns each
            // per-vertex sum into a mean.
            for (int i = 0; i < lengths.Length; i++)
                lengths[i] /= counts[i];
            return lengths;
        }

        /// <summary>
        /// Accumulates the total length of edge l over every frame into both of its endpoints and
        /// records the edge so that a repeat is ignored. Duplicate detection relies on how Line
        /// compares in List.Contains.
        /// </summary>
        private static void ProcessLine(UniformDataArray data, int[] counts, double[] lengths, List<Line> edges, Line l)
        {
            if (!edges.Contains(l))
            {
                double total_dist = 0.0;
                for (int j = 0; j < data.Count; j++)
                {
                    UnstrGrid framej = (UnstrGrid)data[j];
                    Jaldefen.Fennonia.Visualization.Point3D framej1 = (Jaldefen.Fennonia.Visualization.Point3D)framej.Points[l.V1];
                    Jaldefen.Fennonia.Visualization.Point3D framej2 = (Jaldefen.Fennonia.Visualization.Point3D)framej.Points[l.V2];
                    total_dist += (framej1 - framej2).Abs();
                }

                counts[l.V1]++;
                lengths[l.V1] += total_dist;
                counts[l.V2]++;
                lengths[l.V2] += total_dist;

                edges.Add(l);
            }
        }

        /// <summary>
        /// Builds a frames-by-points table of local speed: for each frame, it sums the step lengths
        /// between consecutive frames inside a window around that frame and divides by end - start.
        /// For example, with 10 frames, radius 15 and frame 3, start = 0 and end = 10, so steps
        /// 1..9 are summed and divided by 10. Because the radius is positive, end - start is at
        /// least 1.
        /// </summary>
        private double[,] movement(int windowRadius, UniformDataArray data)
        {
            UnstrGrid firstFrame = (UnstrGrid)data[0];
            double[,] movements = new double[data.Count, firstFrame.Points.Count];

            for(int frame = 0; frame < data.Count; frame++)
            {
                for(int p = 0; p < firstFrame.Points.Count; p++)
                {
                    int start = Math.Max(0, frame - windowRadius);
                    int end = Math.Min(data.Count, frame + windowRadius);

                    for (int i = start + 1; i < end; i++)
                    {
                        Jaldefen.Fennonia.Visualization.Point3D p1 = (Jaldefen.Fennonia.Visualization.Point3D)((UnstrGrid)data[i]).Points[p];
                        Jaldefen.Fennonia.Visualization.Point3D p2 = (Jaldefen.Fennonia.Visualization.Point3D)((UnstrGrid)data[i-1]).Points[p];
                        Jaldefen.Fennonia.Visualization.Point3D dif = p1 - p2;

                        movements[frame, p] += dif.Abs();
                    }

                    movements[frame, p] /= end-start;
                }
            }

            return movements;
        }
        #endregion Helper methods

        #region Constructor
        /// <summary>
        /// These port names must match the strings passed to GetInput and SetOutput in Execute.
        /// </summary>
        public AnimationDistorter(): base()
        {
            AddInPort("Input animation", typeof(UniformDataArray));
            AddOutPort("Output animation", typeof(UniformDataArray));
        }
        #endregion Constructor

        #region Properties
        [Description("Specifies the type of distortion")]
        public DistortionType Distortion
        {
            get { return distortion; }
            set
            {
                distortion = value;
                paramsChanged = true;
            }
        }

        [Description("Specifies the amount of distortion")]
        public double Amount 
        {
            get { return amount; }
            set 
            {
                amount = value;
                paramsChanged = true; 
            }
        }

        [Description("Specifies the frequency for sine type of distortion")]
        public double Freq
        {
            get { return freq; }
            set
            {
                freq = value;
                paramsChanged = true;
            }
        }
        #endregion Properties


        /// <summary>
        /// Returns early only when no parameter changed and IsAllDataSame() is true; otherwise it
        /// rebuilds the whole output.
        /// </summary>
        public override void Execute()
        {
            if (!paramsChanged && IsAllDataSame())
            {
                return;
            }

            // All displaced coordinates are read from this copy of the input, and the new
            // positions are written into the output frames' own point arrays.
            UniformDataArray input = (UniformDataArray)GetInput("Input animation").DeepCopy();
            int frames = input.Count;
            UniformDataArray output = new UniformDataArray(input.ElemType, input.Count);

            for (int i = 0; i < frames; i++)
            {
                // Each output frame keeps its copied grid data, but its Points are replaced by an
                // array sized from frame 0, which every case below fills slot by slot. Every input
                // frame must therefore have at least as many points as frame 0.
                output[i] = input[i].DeepCopy();
                ((UnstrGrid)output[i]).Points = new UniformDataArray(typeof(Point3D), ((UnstrGrid)input[0]).Points.Count);
            }

            switch (distortion)
            {
                // Independent noise for each coordinate of each vertex in each frame, so vertices
                // jitter from frame to frame.
                case DistortionType.Gauss:
                    for (int i = 0; i < frames; i++)
                    {
                        UnstrGrid outFrame = (UnstrGrid)output[i];
                        UnstrGrid movFrame = (UnstrGrid)input[i];
                        for (int j = 0; j < outFrame.Points.Count; j++)
                        {
                            Point3D newPoint = (Point3D)movFrame.Points[j];
                            newPoint.X += Gauss(this.amount);
                            newPoint.Y += Gauss(this.amount);
                            newPoint.Z += Gauss(this.amount);
                            outFrame.Points[j] = newPoint;
                        }
                    }
                    break;
                // One random vector per frame is added to all of that frame's vertices, so each
                // whole frame is shifted as a unit.
                case DistortionType.GaussTemp:
                    for (int i = 0; i < frames; i++)
                    {
                        Point3D p = new Point3D(Gauss(this.amount), Gauss(this.amount), Gauss(this.amount));
                        UnstrGrid outFrame = (UnstrGrid)output[i];
                        UnstrGrid movFrame = (UnstrGrid)input[i];
                        for (int j = 0; j < outFrame.Points.Count; j++)
                        {
                            Point3D newPoint = (Point3D)movFrame.Points[j];
                            newPoint += p;
                            outFrame.Points[j] = newPoint;
                        }
                    }

                    break;
                // One random offset per vertex, stored as three consecutive values at 3j, 3j+1 and
                // 3j+2, is reused in every frame, so the shape is deformed the same way
                // throughout.
                case DistortionType.GaussConst:
                    UnstrGrid tmpFrame = (UnstrGrid)output[0];
                    double[] movementsGauss = new double[tmpFrame.Points.Count * 3];
                    for (int i = 0; i < movementsGauss.Length; i++) {
                        movementsGauss[i] = Gauss(this.amount);
                    }

                    for (int i = 0; i < frames; i++)
                    {
                        UnstrGrid outFrame = (UnstrGrid)output[i];
                        UnstrGrid movFrame = (UnstrGrid)input[i];
                       
                        for (int j = 0; j < outFrame.Points.Count; j++)
                        {
                            Point3D newPoint = (Point3D)movFrame.Points[j];
                            newPoint.X += movementsGauss[3*j];
                            newPoint.Y += movementsGauss[3*j + 1];
                            newPoint.Z += movementsGauss[3*j + 2];
                            outFrame.Points[j] = newPoint;
                        }
                    }

                    break;
                    #region GaussConstLength
                // Same fixed per-vertex offsets as GaussConst, but each one is weighted by that
                // vertex's mean edge length. Variables such as tmpFrame and movementsGauss were
                // declared in an earlier case; all switch sections share one scope, so they are
                // only reassigned here.
                case DistortionType.GaussConstLength:
                    tmpFrame = (UnstrGrid)output[0];
                    movementsGauss = new double[tmpFrame.Points.Count * 3];
                    for (int i = 0; i < movementsGauss.Length; i++)
                    {
                        movementsGauss[i] = Gauss(this.amount);
                    }

                    double[] lengths = edgeLengths(input);
                    double sum = 0.0;
                    foreach (double d in lengths) sum += d;
                    // constant is 1 / mean length, so lengths[j] * constant averages 1. For
                    // example, lengths {2, 6} give sum 8, constant 0.25 and factors 0.5 and 1.5.
                    double constant = lengths.Length / sum;

                    for (int i = 0; i < frames; i++)
                    {
                        UnstrGrid outFrame = (UnstrGrid)output[i];
                        UnstrGrid movFrame = (UnstrGrid)input[i];

                        for (int j = 0; j < outFrame.Points.Count; j++)
                        {
                            Point3D newPoint = (Point3D)movFrame.Points[j];
                            newPoint.X += movementsGauss[3 * j] * lengths[j] * constant;
                            newPoint.Y += movementsGauss[3 * j + 1] * lengths[j] * constant;
                            newPoint.Z += movementsGauss[3 * j + 2] * lengths[j] * constant;
                            outFrame.Points[j] = newPoint;
                        }
                    }

                    break;
                #endregion
                case DistortionType.GaussTraj:
                    tmpFrame = (UnstrGrid)output[0];
                    movementsGauss = new double[tmpFrame.Points.Count * 3];
                    double[] movementsMagnitude = new double[tmpFrame.Points.Count];

                    // Sums each vertex's frame-to-frame step lengths into its total path length;
                    // frame 0 contributes no step.
                    for (int frame = 1; frame < frames; frame++)
                    {
                        UnstrGrid prevFrame = (UnstrGrid)input[frame - 1];
                        UnstrGrid currFrame = (UnstrGrid)input[frame];

                        for (int j = 0; j < prevFrame.Points.Count; j++)
                        {
                            Point3D prevPoint = (Point3D)prevFrame.Points[j];
                            Point3D currPoint = (Point3D)currFrame.Points[j];

                            Point3D mag = currPoint - prevPoint;
                            movementsMagnitude[j] += mag.Abs();
                        }
                    }

                    sum = 0.0;
                    foreach (double d in movementsMagnitude) sum += d;
                    // When nothing moves, sum is 0 and constant becomes 0, so every offset is 0
                    // instead of dividing by zero.
                    constant = sum > 0 ? movementsMagnitude.Length / sum : 0;

                    // The offsets are drawn once and weighted by normalized path length, so
                    // vertices that travel further get proportionally larger fixed offsets.
                    for (int i = 0; i < movementsMagnitude.Length; i++)
                    {
                        movementsGauss[3 * i] = Gauss(this.amount) * movementsMagnitude[i] * constant; 
                        movementsGauss[3 * i + 1] = Gauss(this.amount) * movementsMagnitude[i] * constant;
                        movementsGauss[3 * i + 2] = Gauss(this.amount) * movementsMagnitude[i] * constant;

                    }

                    for (int i = 0; i < frames; i++)
                    {
                        UnstrGrid outFrame = (UnstrGrid)output[i];
                        UnstrGrid movFrame = (UnstrGrid)input[i];

                        for (int j = 0; j < outFrame.Points.Count; j++)
                        {
                            Point3D newPoint = (Point3D)movFrame.Points[j];
                            newPoint.X += movementsGauss[3 * j];
                            newPoint.Y += movementsGauss[3 * j + 1];
                            newPoint.Z += movementsGauss[3 * j + 2];
                            outFrame.Points[j] = newPoint;
                        }
                    }

                break;
                // Draws fresh noise for each frame and coordinate, scaled by the vertex's windowed
                // speed at that frame divided by the mean over the whole table, so fast-moving
                // parts jitter more.
                case DistortionType.GaussTrajLocal:
                    double[,] movements = movement(15, input);

                    sum = 0.0;
                    foreach (double d in movements) sum += d;
                    constant = sum > 0 ? movements.GetLength(0) * movements.GetLength(1) / sum : 0;
                    
                    for (int i = 0; i < frames; i++)
                    {
                        UnstrGrid outFrame = (UnstrGrid)output[i];
                        UnstrGrid movFrame = (UnstrGrid)input[i];

                        for (int j = 0; j < outFrame.Points.Count; j++)
                        {
                            Point3D newPoint = (Point3D)movFrame.Points[j];
                            newPoint.X += Gauss(this.amount) * movements[i, j] * constant;
                            newPoint.Y += Gauss(this.amount) * movements[i, j] * constant;
                            newPoint.Z += Gauss(this.amount) * movements[i, j] * constant;
                            outFrame.Points[j] = newPoint;
                        }
                    }

                    break;
                // Shifts each axis by a sine of that coordinate's position inside the frame's
                // bounding box, with freq full periods across the box's extent. For example, a box
                // spanning x 0..2 with freq 1 gives freqX = π, so a point at x = 0.5 moves by
                // sin(π/2) * amount = +amount.
                case DistortionType.SinSpat:
                    for (int i = 0; i < frames; i++)
                    {
                        UnstrGrid outFrame = (UnstrGrid)output[i];
                        UnstrGrid movFrame = (UnstrGrid)input[i];
                        BoundingBox bb = movFrame.BoundingBox;

                        double freqX = this.freq * 2.0 * Math.PI / (bb.MaxPoint[0] - bb.MinPoint[0]);
                        double freqY = this.freq * 2.0 * Math.PI / (bb.MaxPoint[1] - bb.MinPoint[1]);
                        double freqZ = this.freq * 2.0 * Math.PI / (bb.MaxPoint[2] - bb.MinPoint[2]);

                        for (int j = 0; j < outFrame.Points.Count; j++)
                        {
                            Point3D newPoint = (Point3D)movFrame.Points[j];
                            newPoint.X += Math.Sin((newPoint.X - bb.MinPoint[0]) * freqX) * this.amount;
                            newPoint.Y += Math.Sin((newPoint.Y - bb.MinPoint[1]) * freqY) * this.amount;
                            newPoint.Z += Math.Sin((newPoint.Z - bb.MinPoint[2]) * freqZ) * this.amount;
                            outFrame.Points[j] = newPoint;
                        }
                    }
                    break;
                // Same spatial sine as SinSpat, weighted per frame and vertex by windowed speed
                // normalized to a mean of 1.
                case DistortionType.SinSpatTraj:
                    double[,] distances = movement(15, input);

                    sum = 0.0;
                    foreach (double d in distances) sum += d;
                    constant = sum > 0 ? distances.GetLength(0) * distances.GetLength(1) / sum : 0;


                    for (int i = 0; i < frames; i++)
                    {
                        UnstrGrid outFrame = (UnstrGrid)output[i];
                        UnstrGrid movFrame = (UnstrGrid)input[i];

                        BoundingBox bb = movFrame.BoundingBox;

                        double freqX = this.freq * 2.0 * Math.PI / (bb.MaxPoint[0] - bb.MinPoint[0]);
                        double freqY = this.freq * 2.0 * Math.PI / (bb.MaxPoint[1] - bb.MinPoint[1]);
                        double freqZ = this.freq * 2.0 * Math.PI / (bb.MaxPoint[2] - bb.MinPoint[2]);

                        for (int j = 0; j < outFrame.Points.Count; j++)
                        {
                            Point3D newPoint = (Point3D)movFrame.Points[j];
                            newPoint.X += Math.Sin((newPoint.X - bb.MinPoint[0]) * freqX) * this.amount * distances[i, j] * constant;
                            newPoint.Y += Math.Sin((newPoint.Y - bb.MinPoint[1]) * freqY) * this.amount * distances[i, j] * constant;
                            newPoint.Z += Math.Sin((newPoint.Z - bb.MinPoint[2]) * freqZ) * this.amount * distances[i, j] * constant;
                            outFrame.Points[j] = newPoint;
                        }
                    }
                    break;
                // One delta per frame is added to all three axes of every vertex, completing freq
                // periods over the animation's length. For example, with 4 frames and freq 1,
                // frames 0..3 get 0, amount, about 0 and -amount.
                case DistortionType.SinTemp:
                    for (int i = 0; i < frames; i++)
                    {
                        UnstrGrid outFrame = (UnstrGrid)output[i];
                        UnstrGrid movFrame = (UnstrGrid)input[i];

                        double delta = Math.Sin(this.freq * i * Math.PI * 2.0 / frames) * this.amount;

                        for (int j = 0; j < outFrame.Points.Count; j++)
                        {
                            Point3D newPoint = (Point3D)movFrame.Points[j];
                            newPoint.X += delta;
                            newPoint.Y += delta;
                            newPoint.Z += delta;
                            outFrame.Points[j] = newPoint;
                        }
                    }

                    break;
                // Uses the same per-frame sine as SinTemp, with each vertex's share weighted by
                // its normalized total path length, so still vertices stay put.
                case DistortionType.SinTempTraj:
                    tmpFrame = (UnstrGrid)output[0];
                    movementsMagnitude = new double[tmpFrame.Points.Count];

                    for (int frame = 1; frame < frames; frame++)
                    {
                        UnstrGrid prevFrame = (UnstrGrid)input[frame - 1];
                        UnstrGrid currFrame = (UnstrGrid)input[frame];

                        for (int j = 0; j < prevFrame.Points.Count; j++)
                        {
                            Point3D prevPoint = (Point3D)prevFrame.Points[j];
                            Point3D currPoint = (Point3D)currFrame.Points[j];

                            Point3D mag = currPoint - prevPoint;
                            movementsMagnitude[j] += mag.Abs();
                        }
                    }

                    sum = 0.0;
                    foreach (double d in movementsMagnitude) sum += d;
                    constant = sum > 0 ? movementsMagnitude.Length / sum : 0;

                    for (int i = 0; i < frames; i++)
                    {
                        UnstrGrid outFrame = (UnstrGrid)output[i];
                        UnstrGrid movFrame = (UnstrGrid)input[i];

                        double delta = Math.Sin(this.freq*i * Math.PI * 2.0 / frames) * this.amount;

                        for (int j = 0; j < outFrame.Points.Count; j++)
                        {
                            Point3D newPoint = (Point3D)movFrame.Points[j];
                            newPoint.X += delta * movementsMagnitude[j] * constant;
                            newPoint.Y += delta * movementsMagnitude[j] * constant;
                            newPoint.Z += delta * movementsMagnitude[j] * constant;
                            outFrame.Points[j] = newPoint;
                        }
                    }

                    break;
                // Uses the same per-frame sine, weighted by the vertex's windowed speed at that
                // frame, normalized to a mean of 1 over the table.
                case DistortionType.SinTempTrajLocal:
                    movements = movement(15, input);

                    sum = 0.0;
                    foreach (double d in movements) sum += d;
                    constant = sum > 0 ? movements.GetLength(0) * movements.GetLength(1) / sum : 0;

                    for (int i = 0; i < frames; i++)
                    {
                        UnstrGrid outFrame = (UnstrGrid)output[i];
                        UnstrGrid movFrame = (UnstrGrid)input[i];

                        double delta = Math.Sin(this.freq * i * Math.PI * 2.0 / frames) * this.amount;

                        for (int j = 0; j < outFrame.Points.Count; j++)
                        {
                            Point3D newPoint = (Point3D)movFrame.Points[j];
                            newPoint.X += delta * movements[i, j] * constant;
                            newPoint.Y += delta * movements[i, j] * constant;
                            newPoint.Z += delta * movements[i, j] * constant;
                            outFrame.Points[j] = newPoint;
                        }
                    }
                    break;
            }
            // paramsChanged is cleared only after the output is set, so a new setting made before
            // this point still leads to recomputation on the next call.
            SetOutput("Output animation", output, false);
            paramsChanged = false;
            WriteLog("Distortion", distortion);
            WriteLog("Amount", amount);
        }
    }

}
