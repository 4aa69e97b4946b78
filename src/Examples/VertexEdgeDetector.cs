/*
 * Counts, for each vertex of a triangle mesh, how many boundary edges touch it, and attaches those
 * counts as an integer point attribute on a shallow copy of the mesh. Execute picks a triangle
 * cell set by name, or takes the first one found. It then toggles each triangle edge in a
 * dictionary keyed by an ordered vertex pair, so an edge seen an odd number of times stays and one
 * seen an even number drops out. The edges that remain are tallied at both end vertices. Results
 * are kept and rebuilt when a property changes, the inputs change or nothing has been built yet.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Examples
{
    // Module VertexEdgeDetector
    [PortInfo("TriMesh", "A mesh to be checked.")]
    [PortInfo("OutMesh", "Reference to the input TriMesh.")]
    [ModuleInfo("Petr Dvorak", "A module that computes the number of " +
                              "edges of a mesh. This module is useful for " +
                              "checking of consistence of meshes. Adds a new " +
                              "point attribute to the input mesh, that determines " +
                              "the number of open edges for each vertex.")]
    public class VertexEdgeDetector : Module
    {
        /// <summary>
        /// An empty name selects the first triangle cell set found in the mesh.
        /// </summary>
        private string triangleCellsName = "";
        private bool paramsChanged = true;
        /// <summary>
        /// Names the point attribute added to the output mesh.
        /// </summary>
        private string outputAttributeName = "connectivity";

        [Description("Gets or sets the identifier of triangle cells that will be " +
                     "used for computation. If set to an empty string, then the " +
                     "first triangle cells will be used.")]
        public string TriangleCellsName
        {
            get { return triangleCellsName; }
            set 
            {
                triangleCellsName = value;
                paramsChanged = true;
            }
        }

        [Description("Gets or sets the name of the output point attribute.")]
        public string OutputAttributeName
        {
            get { return outputAttributeName; }
            set 
            {
                // Only the empty string is refused here.
                if (value == "")
                {
                    throw new FennoniaException(this, "Output attribute name for VertexEdgeDetector cannot be an empty string.");
                }

                outputAttributeName = value;
                paramsChanged = true;
            }
        }

        // Constructor
        public VertexEdgeDetector()
        {
            AddInPort("TriMesh", typeof(TriangleMesh));
            AddOutPort("OutMesh", typeof(TriangleMesh));
        }

        /// <summary>
        /// Edges are stored with the smaller vertex index first, so comparing V1 and V2 directly is
        /// enough for equality.
        /// </summary>
        private class LineEqualityComparer : IEqualityComparer<Line>
        {
            /// <summary>
            /// This field is static and shared by every comparer instance. Execute sets it to the
            /// point count before the dictionary is built.
            /// </summary>
            public static int pointCount = 1;

            public bool Equals(Line l1, Line l2)
            {
                return (l1.V1 == l2.V1 && l1.V2 == l2.V2);                

            }

            public int GetHashCode(Line l)
            {
                // With pointCount equal to the number of points, each pair gets its own value
                // while the product stays in range. Example: with 10 points, edge (3,7) hashes to
                // 3*10 + 7 = 37.
                return l.V1 * pointCount + l.V2;
            }
        }

        TriangleMesh output;

        // Module execute
        public override void Execute()
        {
            if (paramsChanged || !IsAllDataSame() || output == null)
            {
                TriangleMesh tm = (TriangleMesh)GetInput("TriMesh");

                UniformDataArray triangles;
                if (triangleCellsName != "")
                {
                    // A named set is used as returned. A missing name reaches the null check below
                    // only if GetCells returns null.
                    triangles = tm.GetCells(triangleCellsName);
                }
                else
                {
                    UniformDataArray[] found = tm.GetCells(typeof(Triangle));
                    // Takes the first triangle cell set, or null when the mesh has none, which
                    // raises the error below.
                    triangles = found.Length > 0 ? found[0] : null;
                }
                if (triangles == null)
                {
                    throw new FennoniaException(this, "Triangle cells not found.");
                }

                // This must be set before any edge is hashed, because the hash reads it.
                LineEqualityComparer.pointCount = tm.Points.Count;
                Dictionary<Line, object> edges
                    = new Dictionary<Line, object>(2*triangles.Count,
                                                   new LineEqualityComparer());
                
                foreach(Triangle tr in triangles)
                {
                    Line line;

                    // Each edge is put in (smaller, larger) order, so the same edge coming from
                    // two triangles produces an equal key.
                    if (tr.V1 < tr.V2)
                    {
                        line.V1 = tr.V1;
                        line.V2 = tr.V2;
                    }
                    else
                    {
                        line.V1 = tr.V2;
                        line.V2 = tr.V1;
                    }
                    // Toggles the edge. An edge shared by two triangles is added and then removed,
                    // so only edges used an odd number of times remain. Example: triangles (0,1,2)
                    // and (1,3,2) share edge (1,2), which cancels and leaves four boundary edges.
                    if (edges.ContainsKey(line))
                    {
                        edges.Remove(line);
                    }
                    else
                    {
                        edges.Add(line, null);
                    }

                    if (tr.V1 < tr.V3)
                    {
                        line.V1 = tr.V1;
                        line.V2 = tr.V3;
                    }
                    else
                    {
                        line.V1 = tr.V3;
                        line.V2 = tr.V1;
                    }
                    if (edges.ContainsKey(line))
                    {
                        edges.Remove(line);

                    }
                    else
                    {
                        edges.Add(line, null);
                    }


                    if (tr.V2 < tr.V3)
                    {
                        line.V1 = tr.V2;
                        line.V2 = tr.V3;
                    }
                    else
                    {
                        line.V1 = tr.V3;
                        line.V2 = tr.V2;
                    }
                    if (edges.ContainsKey(line))
                    {
                        edges.Remove(line);

                    }
                    else
                    {
                        edges.Add(line, null);
                    }
                }

                int edgesCount = 0;
                // spocitat, ktere body jsou propojene s kolika hranami
                int[] pointToEdgesMapping = new int[tm.Points.Count];

                // Each remaining edge adds one to both of its endpoints. A closed mesh gives 0
                // everywhere, and a vertex on a simple open rim gets 2.
                foreach (Line line in edges.Keys)
                {
                    pointToEdgesMapping[line.V1]++;
                    pointToEdgesMapping[line.V2]++;
                    edgesCount++;
                }

                UniformDataArray output_array = new UniformDataArray(typeof(Integer), tm.Points.Count);
                for (int i = 0; i < pointToEdgesMapping.Length; i++)
                {
                    output_array[i] = new Integer(pointToEdgesMapping[i]);
                }
                // The attribute is added to a shallow copy of the input mesh, and that copy is
                // what OutMesh carries.
                output = (TriangleMesh) tm.ShallowCopy();
                output.AddPointAttrs(outputAttributeName, output_array);
                SetOutput("OutMesh", output, false);
                // This flag is cleared only after the output is set, so a failed run recomputes
                // next time.
                paramsChanged = false;
            }
            else
            {
                SetOutput("OutMesh", output, true); // nemelo by se pouzivat
            }

        }
    }
}
