/*
 * Blends two unstructured grids point by point into one output grid, either linearly or with a
 * cosine-eased weight. The weight comes from the Mix property. When the Mix port is linked, its
 * scalar overwrites that value on each recomputation. Setting either property marks the parameters
 * as changed. Execute recomputes only then or when the inputs change, and otherwise sends out the
 * stored result again.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Examples
{
    class PointInterpolator : Module
    {
        public enum interpolator { Linear, Cosine };

        private interpolator interp;

        public interpolator Interpolator
        {
            get { return interp; }
            set { interp = value;
                  paramsChanged = true;
                }
        }

        private bool paramsChanged = true;
        /// <summary>
        /// Holds the weight of mesh B: 0 gives mesh A and 1 gives mesh B. Both modes read it.
        /// </summary>
        private double mix = 0.5; // for linear interpolation

        public double Mix
        {
            get { return mix; } 
            set { mix = value;
                  paramsChanged = true;
                }
        } 

        public PointInterpolator()
        {
            AddInPort("Mesh A", typeof(Jaldefen.Fennonia.Visualization.UnstrGrid));
            AddInPort("Mesh B", typeof(Jaldefen.Fennonia.Visualization.UnstrGrid));
            AddInPort("Mix", typeof(Jaldefen.Fennonia.Numerics.Scalar), false);
            AddOutPort("Output mesh", typeof(Jaldefen.Fennonia.Visualization.UnstrGrid));
        }

        UnstrGrid result;

        // Module execute
        public override void Execute()
        {
            if (!IsAllDataSame() || paramsChanged == true)
            {
                // While the Mix port is unlinked, the value from the Mix property stays in effect.
                if (GetInPort("Mix").Link != null)
                {
                    // The linked value is written into the field, so the Mix property afterwards
                    // reports it.
                    mix = (double)(Scalar)GetInput("Mix");
                }
                UnstrGrid meshA = (UnstrGrid)GetInput("Mesh A");
                UnstrGrid meshB = (UnstrGrid)GetInput("Mesh B");

                // Porovnani poctu a rokuvtelne delky bodu
                if (meshA.Points.Count != meshB.Points.Count)
                {
                    throw new FennoniaException(this, "Interpolating meshes with "+
                        "different number of points. Number of points must be equal.");
                }

                // Points are paired by index, so both meshes must match in point count and point
                // type.
                if (meshA.Points.ElemType != meshB.Points.ElemType)
                {
                    throw new FennoniaException(this, "Interpolating meshes with " +
                        "different Point type. Point type must be equal.");
                }

                // The output reuses mesh A's structure through a shallow copy, and only its point
                // array is replaced below.
                result = meshA.ShallowCopy();
                
                // Vypocet hodnot bodu vyzadovane vahy
                UniformDataArray newPoints = new UniformDataArray(meshA.Points.ElemType, meshA.Points.Count);
                // Example: mix 0.25 gives coef (1 - cos(0.25π))/2 ≈ 0.146, so cosine mode stays
                // closer to mesh A than linear mode does.
                double coef = (-Math.Cos(mix * Math.PI) + 1.0) / 2.0; // used by cosine interpolation

                for (int i = 0; i < newPoints.Count; i++)
                {
                    // Copying the point from mesh A gives an object of the right type and length,
                    // whose components are then overwritten.
                    IPoint newPoint = (IPoint)meshA.Points[i].DeepCopy();
                    for (int j = 0; j < newPoint.Length; j++)
                    {
                        if (interp == interpolator.Linear)
                        {
                            // Example: components 2 and 6 with mix 0.25 give 2*0.75 + 6*0.25 = 3.
                            newPoint[j] = ((IPoint)meshA.Points[i])[j] * (1.0 - mix) +
                                          ((IPoint)meshB.Points[i])[j] * mix;
                        }
                        else
                        {
                            newPoint[j] = ((IPoint)meshA.Points[i])[j] * (1.0 - coef) +
                                          ((IPoint)meshB.Points[i])[j] * coef;
                        }
                    }
                    newPoints[i] = newPoint;
                }

                result.Points = newPoints;
                SetOutput("Output mesh", result);
                // This flag is cleared only after a run completes, so a thrown exception leaves
                // the next run to recompute.
                paramsChanged = false;
            }
            else
            {
                SetOutput("Output mesh", result, true); // nemelo by se pouzivat
            }
        }
    }
}
