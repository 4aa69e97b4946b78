/*
 * Reads a VRML text file into an array of triangle meshes and publishes it on the module's
 * Animation port. LoadAnimation scans the file line by line. A point block supplies the vertex
 * count and the rest coordinates, and a coordIndex block supplies the triangles. When a
 * CoordinateInterpolator is present, its key and keyValue blocks supply one mesh per key, each
 * with its own vertex positions, and all meshes share the triangles. Execute takes the file name
 * from the FileName port when that port is linked and its data changed, and otherwise from the
 * property. It reparses only when the name changed or Reload is set, and otherwise republishes the
 * cached result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Globalization;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Strings;

namespace Jaldefen.Fennonia.Compression
{
    /// <summary>
    /// Loads animation from VRML file.
    /// </summary>
    [PortInfo("FileName", "Name of the file to be loaded. Should include the .wrl extension. When not connected, then the filename is controlled by the FileName property."),
     PortInfo("Animation", "The loaded animation.")]
    class AnimationVRMLLoader : Module
    {
        /// <summary>
        /// Cached output of the last successful load, reused while neither the file name nor Reload
        /// asks for a new parse.
        /// </summary>
        private UniformDataArray result;
        private string fileName = "animation.wrl";
        /// <summary>
        /// Starts true, so the first Execute always parses. The FileName setter raises it, and
        /// Execute clears it only after LoadAnimation returns, so a load that throws is retried on
        /// the next run.
        /// </summary>
        private bool paramsChanged = true;
        private bool reload = false;
        public AnimationVRMLLoader(): base()
        {
			// The FileName input may stay unlinked; Execute checks its Link before reading it.
			AddInPort("FileName", typeof(FennoniaString), false);
			AddOutPort("Animation", typeof(UniformDataArray));
        }

        [
			Editor(typeof(FileNameEditorVRML), typeof(UITypeEditor)),
			Description("Name of the file to be loaded. Should include the .wrl extension. Only used when the FileName port is not connected.")
		]
		public string FileName
        {
            get { return fileName; }
            set
            {
                // Any assignment, even of the same name, marks the parameters changed and forces
                // the next Execute to reparse.
                fileName = value;
                paramsChanged = true;
            }
        }

        /// <summary>
        /// When true, every Execute reparses the file even if the name is unchanged; Execute never
        /// resets it.
        /// </summary>
        public bool Reload
        {
            get { return reload; }
            set { reload = value; }
        }

        /// <summary>
        /// Returns one mesh per interpolator key, or a single mesh built from the point block when
        /// no CoordinateInterpolator was read. All meshes take their vertex count pc from the point
        /// block and receive the same triangle array from coordIndex. Blocks are recognised by
        /// substrings anywhere on a line, and each block is read up to the first line containing
        /// ']'.
        /// </summary>
        public static TriangleMesh[] LoadAnimation(string fileName)
        {
            TriangleMesh[] result = null;
            // pc sizes every frame's point array and decides when keyValue parsing moves to the
            // next frame, so the point block must come before the interpolator's key block in the
            // file.
            int pc = 0;
            int keyCount = 0;
            List<Triangle> tris = new List<Triangle>();
            // Set when an interpolator header is seen and cleared by the next 'key [' line, which
            // pairs each key block with the interpolator seen before it.
            bool interpCoords = false;
            bool interpNormals = false;
            StreamReader sr = new StreamReader(fileName);
            string line = "";
            List<double> initialCoords = new List<double>();

            // Starts as the empty string, so the first pass only reaches the ReadLine at the
            // bottom of the loop.
            while (line != null)
            {
                if (line.Contains("point ["))
                {
                    // Drops everything up to the bracket, so a coordinate list that begins on the
                    // header line is parsed too.
                    line = line.Substring(line.IndexOf("[") + 1);
                    while (line != null)
                    {
                        // Only text before ']' is read, split on spaces and commas. A line with
                        // three or more tokens adds tokens/3 vertices: '1 2 3, 4 5 6' gives 6
                        // tokens and pc += 2. Every token that parses as a number is kept in
                        // initialCoords.
                        string[] lineData = line.Split(']')[0].Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (lineData.Length > 2)
                        {
                            pc += lineData.Length / 3;
                        }
                        foreach (string s in lineData)
                        {
                            double d = 0;
                            if (double.TryParse(s, NumberStyles.Float, Globals.nfi, out d))
                                initialCoords.Add(d);
                        }
                        // The closing line has already been parsed; leaving line on it lets the
                        // checks below still examine that line.
                        if (line.Contains("]")) break;
                        line = sr.ReadLine();
                    }
                }
                if (line.Contains("coordIndex ["))
                {
                    line = line.Substring(line.IndexOf("[") + 1);
                    int ci = 0;
                    Triangle t = new Triangle();
                    while (line != null)
                    {
                        if (line.Trim() != "")
                        {
                            // Indices are split on commas only, and each trimmed token must parse
                            // as an integer or int.Parse throws.
                            string[] lineData = line.Split(']')[0].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string s in lineData)
                            {
                                string t2 = s.Trim();
                                if (t2 == "") continue;
                                int res = int.Parse(t2);
                                // A negative index closes the current face: the triangle is stored
                                // and the following indices start again at corner 0. For example,
                                // '0, 1, 2, -1, 2, 3, 0, -1' yields two triangles, while indices
                                // after the last negative value are not stored.
                                if (res < 0)
                                {
                                    ci = 0;
                                    tris.Add(t);
                                    t = new Triangle();
                                    continue;
                                }
                                t[ci] = res;
                                ci++;
                            }
                        }
                        if (line.Contains("]")) break;
                        line = sr.ReadLine();
                    }
                }
                if (line.Contains("CoordinateInterpolator"))
                {
                    interpCoords = true;
                }
                if (line.Contains("NormalInterpolator"))
                {
                    interpNormals = true;
                }
                // Both interpolators use the same 'key [' and 'keyValue [' layout, and the flags
                // decide which branch reads this block.
                if (line.Contains("key ["))
                {
                    // Reads through the normal interpolator's key and keyValue blocks, so the
                    // outer scan resumes after them and their triples are not taken as
                    // coordinates.
                    if (interpNormals)
                    {
                        interpNormals = false;
                        keyCount = 0;
                        line = line.Substring(line.IndexOf("[") + 1);
                        while (line != null)
                        {
                            if (line.Trim() != "")
                            {
                                string[] lineData = line.Split(']')[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string s in lineData)
                                {
                                    keyCount++;
                                }
                            }
                            if (line.Contains("]")) break;
                            line = sr.ReadLine();
                        }
                        int cc = 0;
                        int kc = 0;
                        while (line != null && !line.Contains("keyValue ["))
                        {
                            line = sr.ReadLine();
                        }
                        if (line != null)
                        {
                            line = line.Substring(line.IndexOf("[") + 1);
                            while (line != null && !line.Contains("]"))
                            {
                                if (line.Trim() != "")
                                {
                                    string[] lineData = line.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    if (lineData.Length > 2)
                                    {
                                        double X = double.Parse(lineData[0], Globals.nfi);
                                        double Y = double.Parse(lineData[1], Globals.nfi);
                                        double Z = double.Parse(lineData[2], Globals.nfi);
                                        cc++;
                                        if (cc == pc)
                                        {
                                            cc = 0;
                                            kc++;
                                        }
                                    }
                                }
                                line = sr.ReadLine();
                            }
                        }
                    }
                    if (interpCoords)
                    {
                        interpCoords = false;
                        keyCount = 0;
                        line = line.Substring(line.IndexOf("[") + 1);
                        while (line != null)
                        {
                            if (line.Trim() != "")
                            {
                                // Each space-separated token before ']' counts as one key, and
                                // that count sets how many frame meshes are allocated.
                                string[] lineData = line.Split(']')[0].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string s in lineData)
                                {
                                    keyCount++;
                                }
                            }
                            if (line.Contains("]")) break;
                            line = sr.ReadLine();
                        }
                        // Allocates keyCount meshes of pc points each before keyValue is read;
                        // three keys with pc = 4 give 3 meshes of 4 points.
                        result = new TriangleMesh[keyCount];
                        for (int i = 0; i < keyCount; i++)
                        {
                            TriangleMesh t = new TriangleMesh();
                            t.Points = new UniformDataArray(typeof(Point3D), pc);
                            result[i] = t;
                        }

                        // data jsou ulozena po px, py, pz {px, py, pz, px, py, pz, ...}
                        int cc = 0;
                        int kc = 0;
                        // Skips lines until keyValue; if the file ends first, line becomes null
                        // and no positions are filled.
                        while (line != null && !line.Contains("keyValue ["))
                        {
                            line = sr.ReadLine();
                        }

                        if (line != null)
                        {
                            line = line.Substring(line.IndexOf("[") + 1);
                            // A line containing ']' ends the block without being parsed, so only
                            // lines before it contribute positions.
                            while (line != null && !line.Contains("]"))
                            {
                                if (line.Trim() != "")
                                {
                                    string[] lineData = line.Split(new char[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    // Each line with at least three tokens gives one point from
                                    // its first three numbers, and further tokens on that line are
                                    // ignored.
                                    if (lineData.Length > 2)
                                    {
                                        double X = double.Parse(lineData[0], Globals.nfi);
                                        double Y = double.Parse(lineData[1], Globals.nfi);
                                        double Z = double.Parse(lineData[2], Globals.nfi);
                                        Point3D p = new Point3D(X, Y, Z);
                                        TriangleMesh tr = result[kc];
                                        tr.Points[cc] = new Point3D(X, Y, Z);
                                        cc++;
                                        // Positions fill frame kc in order, and after pc points
                                        // the next frame starts. With pc = 4, the fifth triple
                                        // lands in result[1].Points[0].
                                        if (cc == pc)
                                        {
                                            cc = 0;
                                            kc++;
                                        }
                                    }
                                }
                                line = sr.ReadLine();
                            }
                        }
                    }
                }
                // Advances the outer scan; null at the end of the file ends the loop.
                line = sr.ReadLine();
            }
            sr.Close();
            
            Triangle[] trs = tris.ToArray();
            UniformDataArray _tris = UniformDataArray.FromArray(trs);
            // No CoordinateInterpolator was read, so a single static mesh is built from the point
            // block. It uses the first 3*pc parsed numbers as x, y, z triples.
            if (result == null)
            {
                result = new TriangleMesh[1];
                result[0] = new TriangleMesh();
                result[0].AddCells("triangles", _tris);
                Point3D[] _ps = new Point3D[pc];
                for (int i = 0; i < pc; i++)
                {
                    _ps[i] = new Point3D(initialCoords[3 * i], initialCoords[3 * i + 1], initialCoords[3 * i + 2]);
                }
                result[0].Points = UniformDataArray.FromArray(_ps);
            }
            else
            {
                // The same triangle array is passed to every frame, so all frames have the same
                // connectivity.
                foreach (TriangleMesh tr in result)
                {
                    tr.AddCells("triangles", _tris);
                }
            }
            return result;
        }

		public override void Execute()
		{
			// The port overrides the property only when it is linked and its data differ from the
			// last run. Assigning FileName also raises paramsChanged.
			if (GetInPort("FileName").Link != null)
            {
				if (!IsAllDataSame())
				{
                    FileName = ((FennoniaString)GetInput("FileName")).Value;
                    paramsChanged = true;
				}
			}

            WriteLog("Dataset", fileName);
            // opet zkontrolovat parametry a pokud se nezmenily nepocitat znovu
            if (paramsChanged || reload)
            {
                // If this call throws, paramsChanged is not cleared below, so the next Execute
                // tries again.
                TriangleMesh[] animationMesh = LoadAnimation(fileName);
                result = UniformDataArray.FromArray(animationMesh);
                SetOutput("Animation", result, false);
                paramsChanged = false;
            }
            else
            {
                // With unchanged parameters the cached array is republished, and the third
                // argument is true only on this path.
                SetOutput("Animation", result, true);
            }
        }
    }
}
