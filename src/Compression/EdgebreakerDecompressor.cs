/*
 * Decodes an Edgebreaker-coded triangle mesh from a stream and returns its visible triangles with
 * vertices renumbered compactly. Run hands the stream to an EdgebreakerTopologyDecompressor, reads
 * its flat vertex-index array, drops the triangles it marks invisible, relabels vertex indices by
 * order of first use, and then feeds the relabelled triangles to an EdgebreakerCompressor. The
 * public event handlers are copied onto that compressor, not onto the decompressor, at the start
 * of each Run, so they must be assigned before Run is called. getV reads from the compressor, so
 * it reflects the last Run.
 */
using Jaldefen.Fennonia.Visualization;
using System.IO;
using System.Collections.Generic;
using System;
namespace Jaldefen.Fennonia.Compression
{
    public class EdgebreakerDecompressor
    {
        EdgebreakerTopologyDecompressor topDecompr;
        EdgebreakerCompressor topCompr;
        /// <summary>
        /// Public fields whose current values are copied to topCompr each time a Run method starts,
        /// so a handler changed afterwards takes effect only on the next Run.
        /// </summary>
        public EventHandler firstTriangleEventHandler, newVectorEventHandler, C_EventHandler, L_EventHandler, E_EventHandler, R_EventHandler, S_EventHandler, progressEventHandler;
        Stream inputStream;

        public Stream InputStream
        {
            get { return inputStream; }
            set { inputStream = value; }
        }

        public EdgebreakerDecompressor()
        {
            topDecompr = new EdgebreakerTopologyDecompressor();
            topCompr = new EdgebreakerCompressor();
        }

        public UniformDataArray Run()
        {
            topDecompr.InputStream = inputStream;
            topCompr.progressEventHandler = progressEventHandler;
            topCompr.newVectorEventHandler = newVectorEventHandler;
            topCompr.C_EventHandler = C_EventHandler;
            topCompr.L_EventHandler = L_EventHandler;
            topCompr.E_EventHandler = E_EventHandler;
            topCompr.R_EventHandler = R_EventHandler;
            topCompr.S_EventHandler = S_EventHandler;
            topCompr.firstTriangleEventHandler = firstTriangleEventHandler;
            // The check comes after the stream has already been handed to topDecompr.
            if (inputStream == null || !inputStream.CanRead)
            {
                throw new Exception("Can't read data! Input stream missing!");
            }
            topDecompr.Run();
            // V holds three vertex indices per triangle, with triangle i at V[3i] to V[3i+2]; any
            // remainder shorter than three is ignored by the integer division in the loop bound.
            int[] V = topDecompr.getV();

            LinkedList<Triangle> listSimple = new LinkedList<Triangle>();
            List<int> invisibleTriangle = new List<int>(topDecompr.getInvisibleTriangles());
            // Because this starts at zero, an input with no visible triangles still gives a
            // pointCount of 1.
            int maxIndex = 0;
            for (int i = 0; i < V.Length / 3; i++)
            {
                if (!invisibleTriangle.Contains(i))
                {
                    Triangle trianglePoints = new Triangle(V[i * 3], V[i * 3 + 1], V[i * 3 + 2]);
                    listSimple.AddLast(trianglePoints);

                    if (V[i * 3] > maxIndex)
                    {
                        maxIndex = V[i * 3];
                    }
                    if (V[i * 3 + 1] > maxIndex)
                    {
                        maxIndex = V[i * 3 + 1];
                    }
                    if (V[i * 3 + 2] > maxIndex)
                    {
                        maxIndex = V[i * 3 + 2];
                    }
                }
            }
            // pointCount comes from the largest original index among visible triangles, not from
            // the number of distinct vertices; for visible triangles (5,2,7) and (2,7,9) it is 10
            // even though only four vertices are used.
            int pointCount = maxIndex + 1;

            // Distinct original indices in order of first appearance; a vertex's position in this
            // list becomes its new index.
            List<int> points = new List<int>();
            foreach (Triangle triangle in listSimple)
            {
                if (!points.Contains(triangle.V1))
                    points.Add(triangle.V1);
                if (!points.Contains(triangle.V2))
                    points.Add(triangle.V2);
                if (!points.Contains(triangle.V3))
                    points.Add(triangle.V3);
            }

            List<Triangle> listComplex = new List<Triangle>();

            foreach (Triangle triangle in listSimple)
            {
                Triangle newTriangle = new Triangle();
                // Since points holds no duplicates, LastIndexOf finds the same position as
                // IndexOf. In the example, points is [5,2,7,9], so the triangles become (0,1,2)
                // and (1,2,3).
                newTriangle.V1 = points.LastIndexOf(triangle.V1);
                newTriangle.V2 = points.LastIndexOf(triangle.V2);
                newTriangle.V3 = points.LastIndexOf(triangle.V3);
                listComplex.Add(newTriangle);
            }

            UniformDataArray triangleIndicesUniformDataArray = new UniformDataArray(typeof(Triangle), listSimple.Count);

            for (int i = 0; i < listSimple.Count; i++)
            {
                triangleIndicesUniformDataArray[i] = listComplex[i];
            }

            // The renumbered triangles go through the compressor, which holds the copied event
            // handlers; the array returned is the same object passed in here.
            topCompr.Run(triangleIndicesUniformDataArray, pointCount);
            return triangleIndicesUniformDataArray;
        }

        /// <summary>
        /// Repeats the steps of the parameterless Run, without the check on the input stream.
        /// </summary>
        public UniformDataArray Run(char[] clers, int numOfComponents, int[] holes, int[] holeStarts, int[] handles)
        {
            topDecompr.InputStream = inputStream;
            topCompr.progressEventHandler = progressEventHandler;
            topCompr.newVectorEventHandler = newVectorEventHandler;
            topCompr.C_EventHandler = C_EventHandler;
            topCompr.L_EventHandler = L_EventHandler;
            topCompr.E_EventHandler = E_EventHandler;
            topCompr.R_EventHandler = R_EventHandler;
            topCompr.S_EventHandler = S_EventHandler;
            topCompr.firstTriangleEventHandler = firstTriangleEventHandler;

            topDecompr.Run();
            int[] V = topDecompr.getV();

            LinkedList<Triangle> listSimple = new LinkedList<Triangle>();
            List<int> invisibleTriangle = new List<int>(topDecompr.getInvisibleTriangles());
            int maxIndex = 0;
            for (int i = 0; i < V.Length / 3; i++)
            {
                if (!invisibleTriangle.Contains(i))
                {
                    Triangle trianglePoints = new Triangle(V[i * 3], V[i * 3 + 1], V[i * 3 + 2]);
                    listSimple.AddLast(trianglePoints);

                    if (V[i * 3] > maxIndex)
                    {
                        maxIndex = V[i * 3];
                    }
                    if (V[i * 3 + 1] > maxIndex)
                    {
                        maxIndex = V[i * 3 + 1];
                    }
                    if (V[i * 3 + 2] > maxIndex)
                    {
                        maxIndex = V[i * 3 + 2];
                    }
                }
            }
            int pointCount = maxIndex + 1;

            List<int> points = new List<int>();
            foreach (Triangle triangle in listSimple)
            {
                if (!points.Contains(triangle.V1))
                    points.Add(triangle.V1);
                if (!points.Contains(triangle.V2))
                    points.Add(triangle.V2);
                if (!points.Contains(triangle.V3))
                    points.Add(triangle.V3);
            }

            List<Triangle> listComplex = new List<Triangle>();

            foreach (Triangle triangle in listSimple)
            {
                Triangle newTriangle = new Triangle();
                newTriangle.V1 = points.LastIndexOf(triangle.V1);
                newTriangle.V2 = points.LastIndexOf(triangle.V2);
                newTriangle.V3 = points.LastIndexOf(triangle.V3);
                listComplex.Add(newTriangle);
            }

            UniformDataArray triangleIndicesUniformDataArray = new UniformDataArray(typeof(Triangle), listSimple.Count);

            for (int i = 0; i < listSimple.Count; i++)
            {
                triangleIndicesUniformDataArray[i] = listComplex[i];
            }

            topCompr.Run(triangleIndicesUniformDataArray, pointCount);
            return triangleIndicesUniformDataArray;
        }

        /// <summary>
        /// Returns the indices of triangles the decompressor marked invisible, the same ones
        /// skipped when building the result of Run.
        /// </summary>
        public int[] getInvisibleTriangles()
        {
            if (topDecompr != null)
                return topDecompr.getInvisibleTriangles();
            return null;
        }

        /// <summary>
        /// Taken from topCompr rather than topDecompr, so it gives the index array from the
        /// re-compression in the last Run, not the decoded V.
        /// </summary>
        public int[] getV()
        {
            return topCompr.getV();
        }
    }
}
