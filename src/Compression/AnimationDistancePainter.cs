using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Compression
{
    /// <summary>
    /// Paints vertices with distance to the corresponding vertex in the original.
    /// </summary>
    /// <since>2.0</since>
    [PortInfo("Original", "Original version of the input mesh.")]
	[PortInfo("Distorted", "Distorted version of the input mesh.")]
	[PortInfo("Painted", "Distorted version of the input mesh with the distances added as a point parameter.")]
	class AnimationDistancePainter : Module
    {
        UniformDataArray result = null;

        public AnimationDistancePainter() : base()
        {
            this.AddInPort("Original", typeof(UniformDataArray));
            this.AddInPort("Distorted", typeof(UniformDataArray));
            this.AddOutPort("Painted", typeof(UniformDataArray));
        }

        public override void Execute()
        {
            // When inputs and settings are unchanged, the output built on the previous run is sent
            // again instead of recomputing every frame.
            if (IsAllDataSame() && IsAllUserSettingsSame()) { SetOutput("Painted", result, true); return; }
            else {

                UniformDataArray org = (UniformDataArray)GetInput("Original");
                UniformDataArray dist = (UniformDataArray)GetInput("Distorted");
                int frameCount = org.Count;
                // The point count comes from the first original frame and is used for every frame
                // of both inputs. So Original needs at least one frame, and each frame in both
                // inputs must have at least that many points.
                int ptCount =((UnstrGrid)org[0]).Points.Count;
                // Output frames keep the element type of the Distorted input.
                result = new UniformDataArray(dist.ElemType, frameCount);

                //for each texture = frame
                for (int f = 0; f < frameCount; f++)
                {
                    //make one texture/frame
                    UniformDataArray texture = new UniformDataArray(typeof(Scalar), ptCount);
                    UnstrGrid ogrid = (UnstrGrid)org[f];
                    UnstrGrid dgrid = (UnstrGrid)dist[f];

                    // Points are paired by index, so both meshes must list corresponding vertices
                    // in the same order.
                    for (int i = 0; i < ptCount; i++)
                    {
                        //compute the point distance
                        Point3D orig = (Point3D)ogrid.Points[i];
                        Point3D distorted = (Point3D)dgrid.Points[i];
                        Point3D diff = orig - distorted;
                        //set point attribute value (point has the same index as in the original dataset)
                        texture[i] = new Scalar(diff.Abs());

                    }
                    //set new frame
                    result[f] = ((UnstrGrid)dist[f]).ShallowCopy();
                    //add texture as point attribute of its corresponding frame
                    ((UnstrGrid)result[f]).AddPointAttrs("distortion", texture);
                }

                SetOutput("Painted", result);
            }
        }
    }
}
