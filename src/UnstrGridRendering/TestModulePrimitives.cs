/*
 * Builds a fixed demonstration unstructured grid and publishes it on the "outUnstrGrid" output
 * port. The grid has 48 points, each with texture coordinates and a color, plus cell lists for
 * triangle strips, a triangle, a triangle fan, a tetrahedron, line segments, a polyline and
 * slices. The constructor registers the port, builds the grid once and starts the timer. Each
 * Execute call sets the output. When Update is on and more than UpdateDelay milliseconds have
 * passed, Execute first rebuilds the grid into a new object with the same constant data.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// Test module. Generates unstructured grid with sample of all supported primitives.
    /// </summary>
    [ModuleInfo("Sample Author", "Test module. Generates unstructured grid with sample of all supported primitives.")]
    [PortInfo("outUnstrGrid", "Resulting unstructured grid.")]
    public class TestModulePrimitives : Module
    {
        #region Members

        /// <summary>
        /// Stored grid.
        /// </summary>
        private UnstrGrid unstructuredGrid;

        /// <summary>
        /// Update flag.
        /// </summary>
        private bool update;

        /// <summary>
        /// Timer.
        /// </summary>
        private int lastTime;

        /// <summary>
        /// Update delay.
        /// </summary>
        private int updateDelay;

        #endregion Members

        #region Properties

        /// <summary>
        /// Enable/disable unstructured grid update on execute.
        /// </summary>
        [System.ComponentModel.Description("Enable/disable unstructured grid update on execute.")]
        [System.ComponentModel.DefaultValue(false)]
        public bool Update
        {
            get { return update; }
            set { update = value; }
        }

        /// <summary>
        /// If update is enabled, this specifies the delay between updates.
        /// </summary>
        [System.ComponentModel.Description("If update is enabled, this specifies the delay between updates.")]
        [System.ComponentModel.DefaultValue(1000)]
        public int UpdateDelay
        {
            get { return updateDelay; }
            set { updateDelay = value; }
        }

        #endregion Properties

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public TestModulePrimitives()
            : base()
        {
            // init stuff
            this.Update = false;
            // The delay is in milliseconds, because Execute compares it with a difference of
            // Environment.TickCount values. There is no range check, so zero or a negative delay
            // lets almost every Execute call rebuild the grid.
            this.UpdateDelay = 1000;

            // add outports
            this.AddOutPort("outUnstrGrid", typeof(UnstrGrid));

            // create grid
            UpdatePrimitives();

            // start timer 
            lastTime = Environment.TickCount;
        }

        #endregion Constructor

        /// <summary>
        /// Block abstract method implementation.
        /// </summary>
        public override void Execute()
        {
            // update enabled?
            if (this.Update)
            {
                // The test is strictly greater than. With lastTime 1000 and delay 1000, a tick
                // count of 2000 gives 1000 and does not rebuild, while 2001 does. Subtracting
                // keeps the elapsed time right when TickCount wraps, under default unchecked int
                // arithmetic.
                if ((Environment.TickCount - lastTime) > updateDelay)
                {
                    // This assigns a new UnstrGrid, so a consumer that kept the previous output
                    // still holds the old object.
                    UpdatePrimitives();
                    // The timestamp is taken after the rebuild, so the next delay is counted from
                    // the end of this rebuild.
                    lastTime = Environment.TickCount;
                }
            }

            // set output
            this.SetOutput("outUnstrGrid", unstructuredGrid);
        }

        /// <summary>
        /// Updates grid data.
        /// </summary>
        void UpdatePrimitives()
        {
            // create grid
            unstructuredGrid = new UnstrGrid();

            // create point array
            UniformDataArray points = new UniformDataArray(typeof(Point3D), 48);

            // fill point array
            points[0] = new Point3D(-1,0,0);
            // Points 0 to 5 zigzag between y 0 and y 0.5 for the first triangle strip. Points 9 to
            // 11 at y -0.5 are paired with the even points 0, 2 and 4 by the second strip.
            points[1] = new Point3D(-0.8f,0.5,0);
            points[2] = new Point3D(-0.6f,0,0);
            points[3] = new Point3D(-0.4f,0.5,0);
            points[4] = new Point3D(-0.2,0,0);
            points[5] = new Point3D(0,0.5,0);
            // Points 6 to 8 are the corners of the single triangle.
            points[6] = new Point3D(1,-0.5,0);
            points[7] = new Point3D(0.8f,0.5,0);
            points[8] = new Point3D(0.6f,-0.5,0);
            points[9] = new Point3D(-0.8f,-0.5,0);
            points[10] = new Point3D(-0.4f, -0.5, 0);
            points[11] = new Point3D(0, -0.5, 0);
            // Point 12 at the origin is the center of the fan, and points 13 to 17 form its rim on
            // the positive x side.
            points[12] = new Point3D(0,0,0);
            points[13] = new Point3D(0.25,0.5,0);
            points[14] = new Point3D(0.4f,0.4f,0);
            points[15] = new Point3D(0.5,0,0);
            points[16] = new Point3D(0.4f,-0.4f,0);
            points[17] = new Point3D(0.25,-0.5,0);
            // Points 18 to 21 are assigned out of index order. Together they are the tetrahedron
            // corners, at z 0.25 and z 1.
            points[19] = new Point3D(-0.75,0.7f,1);
            points[21] = new Point3D(-0.25,0.8f,1);
            points[20] = new Point3D(-0.6f,0.95f,0.25);
            points[18] = new Point3D(-0.5,0.55f,0.25);
            // Points 22 to 26 feed the separate line segments, and points 27 to 31 feed the
            // polyline.
            points[22] = new Point3D(-0.9f,-0.9f,0);
            points[23] = new Point3D(-0.7f,-0.6f,0);
            points[24] = new Point3D(-0.5,-0.8f,0);
            points[25] = new Point3D(-0.3f,-0.7f,0);
            points[26] = new Point3D(-0.1f,-0.75,0);
            points[27] = new Point3D(0.1f,-0.9f,0);
            points[28] = new Point3D(0.3f,-0.6f,0);
            points[29] = new Point3D(0.5,-0.8f,0);
            points[30] = new Point3D(0.7f,-0.7f,0);
            points[31] = new Point3D(0.9f,-0.75,0);
            // Points 32 to 39 are two squares of side 0.3 at z 0. Points 40 to 47 are smaller
            // squares of side 0.1 at z 0.5, set inside the outlines of the first two.
            points[32] = new Point3D(0.1f,0.9f,0);
            points[33] = new Point3D(0.1f,0.6f,0);
            points[34] = new Point3D(0.4f,0.6f,0);
            points[35] = new Point3D(0.4f,0.9f,0);
            points[36] = new Point3D(0.6f,0.9f,0);
            points[37] = new Point3D(0.6f,0.6f,0);
            points[38] = new Point3D(0.9f,0.6f,0);
            points[39] = new Point3D(0.9f,0.9f,0);
            points[40] = new Point3D(0.2f,0.8f,0.5);
            points[41] = new Point3D(0.2f,0.7f,0.5);
            points[42] = new Point3D(0.3f,0.7f,0.5);
            points[43] = new Point3D(0.3f,0.8f,0.5);
            points[44] = new Point3D(0.7f,0.8f,0.5);
            points[45] = new Point3D(0.7f,0.7f,0.5);
            points[46] = new Point3D(0.8f,0.7f,0.5);
            points[47] = new Point3D(0.8f,0.8f,0.5);

            // set grid points
            unstructuredGrid.Points = points;

            // create point texture coords
            UniformDataArray textureCoords = new UniformDataArray(typeof(TextureCoord), points.Count);

            // fill
            for (int i = 0; i < points.Count; i++)
            {
                Point3D p = (Point3D)points[i];
                // Each point's x and y are copied as u and v. For example, point 5 at (0, 0.5)
                // gets (0, 0.5, 0).
                textureCoords[i] = new TextureCoord((float)p.X,(float)p.Y, 0);
            }
            // add attributes
            this.unstructuredGrid.AddPointAttrs("TextureUV", textureCoords);

            // create point colors
            UniformDataArray colors = new UniformDataArray(typeof(ColorRGBA), points.Count);

            // fill
            for (int i = 0; i < points.Count; i++)
            {
                Point3D p = (Point3D)points[i];
                // Each coordinate is mapped from -1..1 to 0..1 by (c + 1) / 2. Point 0 at (-1, 0,
                // 0) gets (0, 0.5, 0.5, 1). Every point lies within -1..1, so every component
                // stays in 0..1.
                colors[i] = new ColorRGBA((float)(p.X + 1) / 2, (float)(p.Y + 1) / 2, (float)(p.Z + 1) / 2, 1);
            }
            // add attributes
            this.unstructuredGrid.AddPointAttrs("ColorRGBA", colors);

            // create cell types
            UniformDataArray cellList;

            // TriangleStrip
            cellList = new UniformDataArray(typeof(TriangleStrip), 2);

            // Under the usual strip rule, six indices give four triangles, each made of three
            // consecutive indices.
            cellList[0] = new TriangleStrip(new int[] { 0, 1, 2, 3, 4, 5 });
            // This strip shares points 0, 2 and 4 with the first strip and mirrors it below y 0.
            cellList[1] = new TriangleStrip(new int[] { 0, 9, 2, 10, 4, 11 });


            // set cell list
            this.unstructuredGrid.AddCells("TriangleStrip", cellList);

            // Triangle
            cellList = new UniformDataArray(typeof(Triangle), 1);

            cellList[0] = new Triangle(6, 8, 7);


            // set cell list
            this.unstructuredGrid.AddCells("Triangle", cellList);

            // TriangleFan
            cellList = new UniformDataArray(typeof(TriangleFan), 1);

            // Fanning around point 12 gives four triangles: 12-13-14, 12-14-15, 12-15-16 and
            // 12-16-17.
            cellList[0] = new TriangleFan(new int[] { 12, 13, 14, 15, 16, 17 });


            // set cell list
            this.unstructuredGrid.AddCells("TriangleFan", cellList);

            // Tetrahedron
            cellList = new UniformDataArray(typeof(Tetrahedron), 1);

            cellList[0] = new Tetrahedron(18, 19, 20, 21);


            // set cell list
            this.unstructuredGrid.AddCells("Tetrahedron", cellList);

            // Line
            cellList = new UniformDataArray(typeof(Line), 4);

            // Four two-point cells chain points 22 to 26 end to end. The polyline below stores a
            // similar chain as one cell.
            cellList[0] = new Line(22, 23);
            cellList[1] = new Line(23, 24);
            cellList[2] = new Line(24, 25);
            cellList[3] = new Line(25, 26);


            // set cell list
            this.unstructuredGrid.AddCells("Line", cellList);

            // PolyLine
            cellList = new UniformDataArray(typeof(PolyLine), 1);

            cellList[0] = new PolyLine(new int[] { 27,28,29,30,31 });


            // set cell list
            this.unstructuredGrid.AddCells("PolyLine", cellList);

            // Slice
            cellList = new UniformDataArray(typeof(Slice), 2);

            // create slice 1
            Slice s = new Slice();
            // Each polyline repeats its first index at the end to close the square, as in 32, 33,
            // 34, 35, 32. One slice holds two closed loops.
            s.AddPolyLine(new PolyLine(new int[] { 32,33,34,35,32}));
            s.AddPolyLine(new PolyLine(new int[] { 36, 37, 38, 39 ,36}));
            
            cellList[0] = s;

            // create slice 2
            s = new Slice();
            // This second slice uses the smaller squares at z 0.5, which lie over the first
            // slice's squares.
            s.AddPolyLine(new PolyLine(new int[] { 40, 41, 42, 43 ,40}));
            s.AddPolyLine(new PolyLine(new int[] { 44, 45, 46, 47 ,44}));
            
            cellList[1] = s;

            // set cell list
            this.unstructuredGrid.AddCells("Slice", cellList);
        }
    }
}
