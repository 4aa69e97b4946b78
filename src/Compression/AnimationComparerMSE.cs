/*
 * Compares two animations frame by frame and outputs one mean error over all frames and points.
 * Execute reads both inputs and runs GetPartialSums on every frame index in parallel through
 * ThreadedExecution. It then adds the per-frame sums and divides by frames times points. The
 * result is cached and sent again unchanged while the inputs and settings stay the same.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Compression
{
    [PortInfo("MSE", "MSE value")]
    [PortInfo("AnimationB", "Second input animation")]
    [PortInfo("AnimationA", "First input animation")]
    class AnimationComparerMSE: Module
    {

        /// <summary>
        /// When true, every Execute recomputes the result; Execute never sets it back to false.
        /// </summary>
        public bool ForceRecompute
        {
            get { return recompute; }
            set { recompute = value; }
        }

        private Scalar resultMSE;
        private UniformDataArray input1;
        private UniformDataArray input2;
        bool recompute = false;
        /// <summary>
        /// Starts true so that the first Execute computes a result; Absolute sets it and each
        /// computation clears it.
        /// </summary>
        protected bool paramsChanged = true;

        /// <summary>
        /// Taken from frame 0 of AnimationA and used for every frame of both inputs, so each frame
        /// must have at least this many points.
        /// </summary>
        private int pointCount;      

        private bool absolute = true;
        

        public AnimationComparerMSE()
            : base()
        {
            AddInPort("AnimationA", typeof(UniformDataArray));
            AddInPort("AnimationB", typeof(UniformDataArray));            
            AddOutPort("MSE", typeof(Scalar));
        }

        /// <summary>
        /// True sums Abs() of each point difference; false sums the squared differences of the
        /// coordinates.
        /// </summary>
        public bool Absolute
        {
            get { return absolute; }
            set { absolute = value; paramsChanged = true; }
        }

        /// <summary>
        /// The index is a boxed frame number; the method returns that frame's error sum boxed as a
        /// double.
        /// </summary>
        private object GetPartialSums(object index, params object[] parameters)
        {
            int i = (int)index;
            double partialSum = 0;

            UnstrGrid ug1 = (UnstrGrid) input1[i];
            UnstrGrid ug2 = (UnstrGrid) input2[i];

            UniformDataArray points1 = ug1.Points;
            UniformDataArray points2 = ug2.Points;

            for (int j = 0; j < pointCount; j++)
            {
                Point3D p1 = (Point3D)points1[j];
                Point3D p2 = (Point3D)points2[j];

                // Infinite or NaN coordinates are only logged; they still enter the sum.
                if (double.IsInfinity(p2.X) || double.IsInfinity(p2.Y) || double.IsInfinity(p2.Z))
                {
                    WriteDebug("Found infinity");
                }
                if (double.IsNaN(p2.X) || double.IsNaN(p2.Y) || double.IsNaN(p2.Z))
                {
                    WriteDebug("Found NaN");
                }

                if(absolute)
                    partialSum+=(p1-p2).Abs();
                else
                {
                    partialSum+=(p1.X - p2.X) * (p1.X - p2.X);
                    partialSum+=(p1.Y - p2.Y) * (p1.Y - p2.Y);
                    partialSum+=(p1.Z - p2.Z) * (p1.Z - p2.Z);
                }
            }
           
            return partialSum;
        }
      
        public override void Execute()
        {
            // if data don't change, don't do anything...
            if (!IsAllDataSame() || paramsChanged || recompute)
            {
                input1 = (UniformDataArray)GetInput("AnimationA");
                input2 = (UniformDataArray)GetInput("AnimationB");
                // AnimationA needs at least one frame, and its frame count drives the loop, so
                // AnimationB needs at least as many frames.
                pointCount = ((UnstrGrid)input1[0]).Points.Count;

                int frameCount = input1.Count;

                object[] indices = new object[frameCount];

                for (int i = 0; i < frameCount; i++)
                {
                    indices[i] = i;
                }

                ThreadedExecution<object, object> te = new ThreadedExecution<object, object>(indices, GetPartialSums, ProgressInfo);

                object[] sums = te.Execute();

                double totalSum = 0;
                for (int i = 0; i < frameCount; i++)
                {
                    totalSum+=(double)sums[i];
                }

                // Example in squared mode: 2 frames of 3 points with frame sums 6 and 12 give 18 /
                // (2 * 3) = 3.
                resultMSE = new Scalar(totalSum / (frameCount * pointCount));

                SetOutput("MSE", resultMSE, false);
                WriteLog("MSE", resultMSE.Value);
                paramsChanged = false;
            }
            else
            {
                // The cached result is sent again, with the flag set to true instead of false.
                SetOutput("MSE", resultMSE, true);
            }
        }

    }
}
