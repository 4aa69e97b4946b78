/*
 * Turns an input triangle mesh into a scalar equal to one over the longest diagonal of its
 * bounding box, and keeps that scalar between runs. Execute recomputes only when the inputs have
 * changed or nothing has been computed yet. Otherwise it sends out the stored result again, with
 * true as the third SetOutput argument.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Examples
{
    // Module InverseTriangleMeshDiagonal
    [PortInfo("Mesh", "Input mesh that will be used.")]
    [PortInfo("Inverse diagonal", "A scalar value that is equal " +
                                  "to 1/(length of body diagonal) " +
                                  "of the input mesh")]
    class InverseTriangleMeshDiagonal : Module
    {
        public InverseTriangleMeshDiagonal()
        {
            AddInPort("Mesh", typeof(TriangleMesh));
            AddOutPort("Inverse diagonal", typeof(Scalar));
        }

        Scalar result;
        bool resultSet = false;

        // Module execute
        public override void Execute()
        {
            // The resultSet check forces a computation on the first run, even when the framework
            // reports unchanged data.
            if (!IsAllDataSame() || !resultSet)
            {
                TriangleMesh triMesh = (TriangleMesh)GetInput("Mesh");

                double diag = triMesh.BoundingBox.MaxDiag;
                // Example: a longest diagonal of 4.0 gives 0.25. A diagonal of 0 gives infinity
                // under floating-point division.
                diag = 1 / diag;

                result = new Scalar(diag);

                SetOutput("Inverse diagonal", result);
                resultSet = true;
            }
            else
            {
                SetOutput("Inverse diagonal", result, true); // nemelo by se pouzivat
            }
        }
    }
}
