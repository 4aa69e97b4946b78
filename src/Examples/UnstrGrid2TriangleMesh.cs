/*
 * Converts an unstructured grid into a triangle mesh that keeps only the grid's triangle cell
 * sets. The mesh shares the grid's point array. It takes each triangle cell set with its cell
 * attributes under the same names, and every point attribute. The mesh is kept between runs and
 * rebuilt only when the inputs change or none exists yet.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Examples
{
    // Module UnstrGrid2TriangleMesh
    class UnstrGrid2TriangleMesh : Module
    {
        public UnstrGrid2TriangleMesh()
        {
            AddInPort("UnstrGrid", typeof(UnstrGrid));
            AddOutPort("TriangleMesh", typeof(TriangleMesh));
        }

        TriangleMesh result;

        // Module execute
        public override void Execute()
        {
            if (!IsAllDataSame() || result == null)
            {
                UnstrGrid unstr = (UnstrGrid)GetInput("UnstrGrid");
                result = new TriangleMesh();
                // The point array is assigned, not copied, so the mesh and the input grid share
                // it.
                result.Points = unstr.Points;

                UniformDataArray cell;
                foreach (string cellTypeName in unstr.GetCellIds())
                {
                    cell = unstr.GetCells(cellTypeName);
                    // Cell sets of any other element type, together with their attributes, are
                    // left out.
                    if (cell.ElemType == typeof(Triangle))
                    {
                        result.AddCells(cellTypeName, cell);
                        foreach (string cellAttrName in unstr.GetCellAttrsIds(cellTypeName))
                        {
                            result.AddCellAttrs(cellTypeName, cellAttrName, unstr.GetCellAttrs(cellTypeName, cellAttrName));
                        }
                    }
                }

                foreach (string ptAttrName in unstr.GetPointAttrsIds())
                {
                    result.AddPointAttrs(ptAttrName, unstr.GetPointAttrs(ptAttrName));
                }

                // false marks a newly built mesh, while the else branch re-sends the stored one
                // with true.
                SetOutput("TriangleMesh", result, false);
            }
            else
                SetOutput("TriangleMesh", result, true);
        }
    }
}
