/*
 * Emits a fixed test unstructured grid. Execute builds eight four-component points and two
 * tetrahedra that index into them, attaches both to a new grid, and sends it through the UnstrGrid
 * port declared in the constructor.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Examples
{
    class TestSource : Module
    {
        public TestSource()
        {
            AddOutPort("UnstrGrid", typeof(UnstrGrid));
        }

        public override void Execute()
        {
            UnstrGrid g = new UnstrGrid();

            UniformDataArray points = new UniformDataArray(typeof(PointND), 8);
            points[new int[] { 0 }] = new PointND(new double[] { 0, 0, 0, 0 });
            points[new int[] { 1 }] = new PointND(new double[] { 1, 0, 0, 0 });
            points[new int[] { 2 }] = new PointND(new double[] { 0, 1, 0, 0 });
            points[new int[] { 3 }] = new PointND(new double[] { 0, 0, 1, 1 });
            points[new int[] { 4 }] = new PointND(new double[] { 5, 5, 0, 0 });
            points[new int[] { 5 }] = new PointND(new double[] { 6, 5, 5, 0 });
            points[new int[] { 6 }] = new PointND(new double[] { 5, 6, 5, 0 });
            points[new int[] { 7 }] = new PointND(new double[] { 5, 5, 6, 0 });

            // Each tetrahedron lists four indices into points: the first uses points 0 to 3 and
            // the second 4 to 7, so the two cells share no vertex.
            UniformDataArray tetrahedras = new UniformDataArray(typeof(Tetrahedron), 2);
            tetrahedras[new int[] { 0 }] = new Tetrahedron(new int[] { 0, 1, 2, 3 });
            tetrahedras[new int[] { 1 }] = new Tetrahedron(new int[] { 4, 5, 6, 7 });


            g.Points = points;
            g.AddCells("tetrahedra",tetrahedras);

            SetOutput("UnstrGrid", g);
        }

    }
}
