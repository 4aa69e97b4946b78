/*
 * Rebuilds triangle-mesh connectivity from an Edgebreaker-style symbol string into a corner table:
 * V[c] is the vertex of corner c, O[c] is its opposite corner, and triangle t owns corners 3t to
 * 3t+2. Run reads the symbols and the handle, hole and hole-start lists, either from a stream or
 * from arguments. initTopology then sizes and clears the tables. Each component grows from a start
 * triangle through decompressTopology, which consumes one symbol per new triangle and calls zip
 * and checkHandle to glue free edges, while createHoleTopology fills holes with invisible
 * triangles. All of these share the position counters, so they work only in the order Run calls
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Jaldefen.Fennonia.Compression
{
    /// <summary>
    /// Class representing the decompressor - can read CLERS and reconstruct topology from it.
    /// </summary>
    public class EdgebreakerTopologyDecompressor
    {
        /// <summary>
        /// Holds the symbols C, L, E, R and S; readNext walks through it using lastCLERS.
        /// </summary>
        private char[] CLERS;      
        /// <summary>
        /// Read in pairs starting at index 2k: the entry at 2k is compared both as a hole type and
        /// as a count of S symbols, and the entry at 2k+1 is the hole length.
        /// </summary>
        private int[] holes;
        /// <summary>
        /// Read in pairs: handles[k+1] is the corner that checkHandle glues to handles[k].
        /// </summary>
        private int[] handles;
        /// <summary>
        /// Holds component indices consumed in order; only the entry at lastHoleStart is compared,
        /// so the values must ascend.
        /// </summary>
        private int[] holeStarts;
        /// <summary>
        /// Holds the triangle indices of the virtual triangles made by createHoleTopology, in
        /// creation order; initTopology fixes its length.
        /// </summary>
        private int[] invisibleTriangles;

        // data structures for topology
        private int[] V;
        /// <summary>
        /// Holds the opposite corner of each corner, or a marker: -3 means never set, -1 means a
        /// free edge waiting for a match, and -2 means an edge that zip or checkHandle must close.
        /// </summary>
        private int[] O;
        /// <summary>
        /// Holds the corners recorded when an S branch returns onto an edge that is already
        /// matched.
        /// </summary>
        private List<int> escapeCorners;

        /// <summary>
        /// Holds the stored component total until Run starts its loop; after that it counts the
        /// components decoded so far, which startTopologyDecompression compares with holeStarts.
        /// </summary>
        private int numOfComponents;

        // variables to track the position in structures
        private int lastTriangle;
        private int lastVertex;
        private int lastHandle;
        /// <summary>
        /// Counts the symbols already read, so it equals the index of the next symbol.
        /// </summary>
        private int lastCLERS;
        private int lastHole;
        private int lastHoleStart;
        /// <summary>
        /// Counts the S symbols read so far; checkHole compares this with the current hole entry.
        /// </summary>
        private int sCounter;
        private int invisibleTriCounter;

        // for NPE purposes
        private int lastCorner1 = 0; 
        /// <summary>
        /// Hold the last pair of corners glued by zip (lastCorner1 = t, lastCorner2 = c) and are
        /// read by the DG_3OE case. The initial 0 keeps them valid indices before any zip runs.
        /// </summary>
        private int lastCorner2 = 0;

        /// <summary>
        /// Run reads from the stream's current position.
        /// </summary>
        private Stream inputStream;
        public Stream InputStream
        {
            get { return inputStream;}
            set {inputStream = value;}
        }

        /// <summary>
        /// Lists the hole types already printed; it is not cleared between runs, so each type is
        /// printed once per instance.
        /// </summary>
        private List<int> usedHoles = new List<int>();
   

        public EdgebreakerTopologyDecompressor()
        {
        }

        /// <summary>
        /// In addition to default Run() method implementation which uses the data from stream
        /// (or throws an exception if no stream is given), this method can read the data directly
        /// from the given parameters
        /// </summary>
        /// <param name="clers"> input CLERS string </param>
        /// <param name="numOfComps">number of components where the first one is the starting component,
        /// n-th component follows the (n-1)th in CLERS. Additionally, there are N-1 other components
        /// all "starting" with 'S' symbol in the CLERS string, 0&lt;n&lt;=N </param>
        /// <param name="holes">components sorted by holes between them. Even in the array contain the hole type, the odd in
        /// the array contain the hole size.</param>
        /// <param name="hStarts">the sorted numbers of 'S' symbols with starting component. For example, the component indexed by
        /// 0 is the first one (S), component number 2 is after the second S symbol in the CLERS string</param>
        /// <param name="handles">natural numbers representing triangles with handles.
        /// Note that this list may be null to create a pure-triangular mesh</param>

        public void Run(char[] clers, int numOfComps, int[] holes, int[] hStarts, int[] handles)
        {
            // A readable stream takes precedence, and the arguments are then ignored.
            if ((inputStream != null) && (inputStream.CanRead))
            {
                // The header is read with BinaryReader before the arithmetic-coded symbols. The
                // order is the component count, then the handles, holes and hole starts, each as a
                // UInt32 count followed by that many Int32 values.
                BinaryReader br = new BinaryReader(inputStream);
                ArithCoder arithCoder = new ArithCoder(inputStream);

                numOfComponents = br.ReadInt32();

                int handleCount = (int)br.ReadUInt32();
                this.handles = new int[handleCount];
                for (int i = 0; i < handleCount; i++)
                {
                    this.handles[i] = br.ReadInt32();
                }
                int holeCount = (int)br.ReadUInt32();
                this.holes = new int[holeCount];
                for (int i = 0; i < holeCount; i++)
                {
                    this.holes[i] = br.ReadInt32();
                }
                int holeStartCount = (int)br.ReadUInt32();
                this.holeStarts = new int[holeStartCount];
                for (int i = 0; i < holeStartCount; i++)
                {
                    this.holeStarts[i] = br.ReadInt32();
                }

                // Codes 0 to 4 map to C, L, E, R and S. Any other code is reported and leaves the
                // default char in that slot, which decompressTopology later reports as unknown.
                int[] res = arithCoder.Decode();
                this.CLERS = new char[res.Length];

                for (int i = 0; i < res.Length; i++)
                {
                    switch (res[i])
                    {
                        case 0: this.CLERS[i] = 'C';
                            break;
                        case 1: this.CLERS[i] = 'L';
                            break;
                        case 2: this.CLERS[i] = 'E';
                            break;
                        case 3: this.CLERS[i] = 'R';
                            break;
                        case 4: this.CLERS[i] = 'S';
                            break;
                        default: Console.WriteLine("Error! Unknown CLERS symbol");
                            break;
                    }
                }
                
            }
            else 
            {
                // The arrays are used as given; handles may be null.
                CLERS = clers;
                numOfComponents = numOfComps;
                this.holes = holes;
                holeStarts = hStarts;
                this.handles = handles;
            }

            // Called while numOfComponents still holds the total, because the triangle count
            // depends on it.
            initTopology();

            int components = numOfComponents;
            // From here on, numOfComponents is the index of the component being decoded.
            numOfComponents = 0;

            Console.WriteLine("Hole types:");
            // Each pass decodes one component from a fresh start triangle. The loop stops only
            // once every symbol is read and at least the stored number of components is decoded,
            // so extra passes run while symbols remain.
            while (true)
            {
                startTopologyDecompression();
                numOfComponents++;

                if (lastCLERS >= CLERS.Length && numOfComponents >= components) break;
            }

        }

        /// <summary>
        /// Reads the data from stream (bit-stream containing the CLERS string and data structures).
        /// </summary>
        public void Run()
        {
            // Uses the same stream format as Run with arguments, but has no fallback to arguments.
            if ((inputStream != null) && (inputStream.CanRead))
            {
                BinaryReader br = new BinaryReader(inputStream);
                ArithCoder arithCoder = new ArithCoder(inputStream);

                numOfComponents = br.ReadInt32();

                int handleCount = (int)br.ReadUInt32();
                handles = new int[handleCount];
                for (int i = 0; i < handleCount; i++)
                {
                    handles[i] = br.ReadInt32();
                }
                int holeCount = (int)br.ReadUInt32();
                holes = new int[holeCount];
                for(int i = 0; i<holeCount; i++) {
                    holes[i] = br.ReadInt32();
                }
                int holeStartCount = (int)br.ReadUInt32();
                holeStarts = new int[holeStartCount];
                for (int i = 0; i < holeStartCount; i++)
                {
                    holeStarts[i] = br.ReadInt32();
                }

                int[] res = arithCoder.Decode();
                CLERS = new char[res.Length];

                for (int i = 0; i < res.Length; i++)
                {
                    switch (res[i])
                    {
                        case 0: CLERS[i] = 'C';
                            break;
                        case 1: CLERS[i] = 'L';
                            break;
                        case 2: CLERS[i] = 'E';
                            break;
                        case 3: CLERS[i] = 'R';
                            break;
                        case 4: CLERS[i] = 'S';                                        
                            break;
                        default: Console.WriteLine("Error! Unknown CLERS symbol");
                            break;
                    }
                }
                
            }
            else
            {
                throw new System.Exception("Can't read data! Input stream missing!");
            }

            initTopology();

            int components = numOfComponents;
            numOfComponents = 0;

            Console.WriteLine("Hole types:");
            while (true)
            {
                startTopologyDecompression();
                numOfComponents++;

                if (lastCLERS >= CLERS.Length && numOfComponents >= components) break;
            }
        }

        private void initTopology()
        {
            // Compute the number of triangles from CLERS string, handles and the number of components
            int numOfTris = CLERS.Length + numOfComponents;
            // Each hole that is not a HANDLE adds length + 2 virtual triangles, matching what
            // createHoleTopology builds. Example: 10 symbols, 1 component and one hole of length 4
            // give 10 + 1 + 6 = 17 triangles, 6 of them invisible, and 51 corners.
            for (int i = 0; i < holes.Length/2; i++)
            {
                if (holes[2*i] != (int)HoleTypes.HANDLE)
                    numOfTris += holes[2*i+1] + 2;
            }

            // count the number of invisible triangles for initialisation
            invisibleTriangles = new int[numOfTris-(CLERS.Length+numOfComponents)];
            
            V = new int[3 * numOfTris];
            O = new int[3 * numOfTris];

            // initialize null values 
            for (int i = 0; i < V.Length; i++)
            {
                // -1 marks a vertex not yet assigned, and zip fills such entries; -3 marks an
                // opposite corner that was never touched.
                V[i] = -1;
                O[i] = -3;
            }

            // init the positions in all structures;
            lastTriangle = -1;
            // These start at -1 so that the first increment yields triangle 0 and vertex 0.
            lastVertex = -1;
            lastHandle = 0;
            lastHole = 0;
            lastHoleStart = 0;
            lastCLERS = 0;
            sCounter = 0;
            invisibleTriCounter = 0;

            escapeCorners = new List<int>();
        }


        private void startTopologyDecompression()
        {
            // The start triangle gets three new vertices; with no earlier triangles, corners 0, 1
            // and 2 get vertices 0, 1 and 2.
            lastTriangle++;
            int corner = lastTriangle*3;
            
            lastVertex++;
            V[corner] = lastVertex;
            lastVertex++;
            V[corner + 1] = lastVertex;
            lastVertex++;
            V[corner + 2] = lastVertex;

            // 3 unsolved corners
            O[corner + 1] = -1;
            O[corner + 2] = -1;

            // if the component we are starting with is the start of some hole
            if ((holeStarts.Length != 0) && (lastHoleStart < holeStarts.Length)
                && (holeStarts[lastHoleStart] == numOfComponents))
            {
                // Each hole-start entry is consumed once, when its component index comes up.
                lastHoleStart++;
                if ((holes.Length != 0) && (2*lastHole < holes.Length))
                {
                    // switch by the type of hole
                    switch (holes[2*lastHole])
                    {
                        // The offsets below (corner + 9, corner + 10, and so on) address the
                        // virtual triangles that createHoleTopology has just allocated right after
                        // the start triangle. With start triangle t, corner + 10 is corner 1 of
                        // triangle t + 3.
                        case (int)HoleTypes.DG_2Ef:
                            createHoleTopology(corner + 1, holes[2*lastHole + 1]);
                            lastHole++;
                            decompressTopology(corner);
                            // The code for each hole type is printed only the first time that type
                            // appears.
                            if (!(usedHoles.Contains((int)HoleTypes.DG_2Ef))) { usedHoles.Add((int)HoleTypes.DG_2Ef); Console.WriteLine("-1"); }
                            break;

                        case (int)HoleTypes.DG_2Ofb:
                            createHoleTopology(corner + 1, holes[2 * lastHole + 1]);
                            lastHole++;
                            O[corner + 1] = corner + 10;
                            O[corner + 10] = corner + 1;
                            V[corner + 9] = V[corner + 2];
                            V[corner + 14] = V[corner + 2];
                            decompressTopology(corner);
                            if (!(usedHoles.Contains((int)HoleTypes.DG_2Ofb))) { usedHoles.Add((int)HoleTypes.DG_2Ofb); Console.WriteLine("-2"); }
                            break;
                        case (int)HoleTypes.DG_2Ob:
                            createHoleTopology(corner + 2, holes[2 * lastHole + 1]);
                            lastHole++;
                            O[corner + 2] = corner + 10;
                            O[corner + 10] = corner + 2;
                            O[corner + 1] = corner + 13;
                            O[corner + 13] = corner + 1;
                            V[corner + 9] = V[corner];
                            V[corner + 14] = V[corner];
                            V[corner + 12] = V[corner + 2];
                            V[corner + 17] = V[corner + 2];
                            decompressTopology(corner+5);
                            if (!(usedHoles.Contains((int)HoleTypes.DG_2Ob))) { usedHoles.Add((int)HoleTypes.DG_2Ob); Console.WriteLine("-3"); }
                            break;
                        case (int)HoleTypes.DG_3OE:
                            createHoleTopology(corner + 1, holes[2 * lastHole + 1]);
                            lastHole++;
                            decompressTopology(corner + 1);
                            // Between the two branches, the vertex id at next(lastCorner2), left
                            // by the latest zip, is copied to two corners near lastCorner1.
                            V[prev(lastCorner1)] = V[next(lastCorner2)];
                            V[prev(O[next(lastCorner1)])] = V[next(lastCorner2)];
                            decompressTopology(corner);
                            if (!(usedHoles.Contains((int)HoleTypes.DG_3OE))) { usedHoles.Add((int)HoleTypes.DG_3OE); Console.WriteLine("-4"); }
                            break;
                        case (int)HoleTypes.DG_2W:
                            createHoleTopology(corner+2, holes[2 * lastHole + 1]);
                            lastHole++;
                            O[corner + 2] = corner + 10;
                            O[corner + 10] = corner + 2;
                            V[corner + 9] = V[corner];
                            V[corner + 14] = V[corner];
                            decompressTopology(corner + 1);
                            decompressTopology(corner + 5);
                            if (!(usedHoles.Contains((int)HoleTypes.DG_2W))) { usedHoles.Add((int)HoleTypes.DG_2W); Console.WriteLine("-5"); }
                            break;
                        case (int)HoleTypes.DG_3W:
                            createHoleTopology(corner+2, holes[2 * lastHole + 1]);
                            lastHole++;
                            decompressTopology(corner + 2);
                            decompressTopology(corner + 1);
                            decompressTopology(corner + 5);
                            if (!(usedHoles.Contains((int)HoleTypes.DG_3W))) { usedHoles.Add((int)HoleTypes.DG_3W); Console.WriteLine("-6"); }
                            break;
                        // This type fills two holes and takes two consecutive hole entries.
                        case (int)HoleTypes.DG_4PE:
                            createHoleTopology(corner + 1, holes[2 * lastHole + 1]);
                            lastHole++;
                            createHoleTopology(corner, holes[2 * lastHole + 1]);
                            lastHole++;
                            decompressTopology(corner);
                            if (!(usedHoles.Contains((int)HoleTypes.DG_4PE))) { usedHoles.Add((int)HoleTypes.DG_4PE); Console.WriteLine("-7"); }
                            break;
                        case (int)HoleTypes.DG_4Ofb:
                            createHoleTopology(corner + 2, holes[2 * lastHole + 1]);
                            lastHole++;
                            O[corner + 2] = corner + 10;
                            O[corner + 10] = corner + 2;
                            V[corner + 9] = V[corner];
                            V[corner + 14] = V[corner];
                            createHoleTopology(corner, holes[2 * lastHole + 1]);
                            lastHole++;
                            decompressTopology(corner + 5);
                            if (!(usedHoles.Contains((int)HoleTypes.DG_4Ofb))) { usedHoles.Add((int)HoleTypes.DG_4Ofb); Console.WriteLine("-8"); }
                            break;
                        // A HANDLE entry only advances the hole position; no topology is decoded
                        // in this pass.
                        case (int)HoleTypes.HANDLE:
                            lastHole++;
                            if (!(usedHoles.Contains((int)HoleTypes.HANDLE))) { usedHoles.Add((int)HoleTypes.HANDLE); Console.WriteLine("-9"); }
                            break;
                        // Any other type still decodes the component as a plain one.
                        default: 
                            Console.WriteLine("Unknown type of starting component");
                            decompressTopology(corner);
                            break;                        
                    }
                }
            }
            else
            {
                // No hole starts here, so the component grows from corner 0 of the start triangle.
                decompressTopology(corner);
            }
        }

        /// <summary>
        /// Builds holeLength + 2 virtual triangles next to the triangle of corner c and records
        /// each of them in invisibleTriangles. They are one triangle copying the three vertices of
        /// c's triangle, one degenerate triangle whose corners all share a vertex, holeLength - 1
        /// triangles each with a new vertex, and a closing triangle. Their outer edges are marked
        /// -1 so that later decoding can zip onto them. Example: holeLength 3 adds 5 triangles and
        /// 2 vertices. The count must match initTopology, or the writes run past the end of
        /// invisibleTriangles.
        /// </summary>
        private void createHoleTopology(int c, int holeLength)
        {
            // Virtual triangle number 1
            lastTriangle++;
            invisibleTriangles[invisibleTriCounter] = lastTriangle;
            invisibleTriCounter++;

            // Gluing across next(c) first makes O[next(c)] corner 0 of the new triangle, which the
            // next step follows.
            O[next(c)] = 3 * lastTriangle;
            O[3 * lastTriangle] = next(c);

            V[3 * lastTriangle] = V[prev(c)];
            V[3 * lastTriangle + 1] = V[c];
            V[3 * lastTriangle + 2] = V[next(c)];

            c = O[next(c)];

            O[prev(c)] = -1;

            c = next(c);

            // Triangle number 2
            lastTriangle++;
            invisibleTriangles[invisibleTriCounter] = lastTriangle;
            invisibleTriCounter++;

            O[c] = 3 * lastTriangle;
            O[3 * lastTriangle] = c;

            V[3 * lastTriangle] = V[prev(c)];
            V[3 * lastTriangle + 1] = V[prev(c)];
            V[3 * lastTriangle + 2] = V[prev(c)];

            c = next(O[c]);

            // Saves corner 2 of the second triangle; the closing triangle is glued to it at the
            // end.
            int corner = next(c);

            // Each step glues a triangle to the current corner, gives it a new vertex and moves c
            // to prev of the new triangle's corner.
            for (int i = 0; i < holeLength - 1; i++)
            {
                // virtual triangle
                lastTriangle++;
                invisibleTriangles[invisibleTriCounter] = lastTriangle;
                invisibleTriCounter++;

                O[c] = 3 * lastTriangle;
                O[3 * lastTriangle] = c;

                lastVertex++;
                V[3 * lastTriangle] = lastVertex;
                V[3 * lastTriangle + 1] = V[prev(c)];
                V[3 * lastTriangle + 2] = V[next(c)];

                c = prev(O[c]);
                O[prev(c)] = -1;
            }

            // last virtual triangle
            lastTriangle++;
            invisibleTriangles[invisibleTriCounter] = lastTriangle;
            invisibleTriCounter++;

            O[c] = 3 * lastTriangle;
            O[3 * lastTriangle] = c;

            V[3 * lastTriangle] = V[prev(c)];
            V[3 * lastTriangle + 1] = V[prev(c)];
            V[3 * lastTriangle + 2] = V[next(c)];

            c = prev(O[c]);

            O[prev(c)] = -1;

            // Closes the ring by pairing the final corner with the corner saved after the second
            // triangle.
            O[c] = corner;
            O[corner] = c;           
        }

        /// <summary>
        /// Grows one branch. Each pass attaches a new triangle across the free corner c, copies two
        /// vertices from c's triangle, and reads one symbol to decide the new tip and where to go
        /// next. The branch ends on E, or after an S whose right branch has already matched the
        /// current edge. An S without a hole recurses, so nesting depth follows the number of open
        /// S branches.
        /// </summary>
        private void decompressTopology(int c)
        {
            while (true)
            {
                lastTriangle++;

                O[c] = 3 * lastTriangle;
                O[3 * lastTriangle] = c;
                V[3 * lastTriangle + 1] = V[prev(c)];
                V[3 * lastTriangle + 2] = V[next(c)];

                // c now points to corner 1 of the new triangle, so next(c) is corner 2 and the tip
                // is corner 0.
                c = next(O[c]);

                switch (readNext(CLERS))
                {
                    case 'C': // add new vertex to the triangles
                        // C leaves next(c) free (-1) for a later match, and the walk stays on c.
                        O[next(c)] = -1;
                        lastVertex++;
                        V[3 * lastTriangle] = lastVertex;

                        break;

                    case 'L': // Left turn, topology go to the next corner
                        // The edge at next(c) is closed against a handle if one is due there;
                        // otherwise zip closes it.
                        O[next(c)] = -2;
                        if (!checkHandle(next(c))) zip(next(c));                       
                        break;

                    case 'E':  // end triangle
                        // Both remaining corners become -2; only next(c) starts a zip, and only
                        // when no handle claims it.
                        O[c] = -2;
                        O[next(c)] = -2;
                        checkHandle(c);
                        if (!checkHandle(next(c))) zip(next(c));  
                        return;

                    case 'R': // right turn, topology go the the opposite corner of current triangle
                        // After c is closed, the walk continues from next(c).
                        O[c] = -2;
                        if (!checkHandle(c)) zip(c);
                        c = next(c);
                        break;

                    case 'S': // start new component from the given corner
                        sCounter++;
                        // A hole at this S gets a new tip vertex and virtual triangles around c
                        // instead of a new branch.
                        if (checkHole()) // if the component is start of a hole
                        {
                            lastVertex++;
                            V[3 * lastTriangle] = lastVertex;
                            createHoleTopology(c, holes[2 * lastHole + 1]);
                            lastHole++;
                        }
                        else
                        {
                            // Decodes the right branch first. If zip has matched next(c) by the
                            // time it returns, that corner is recorded and this branch ends.
                            decompressTopology(c);
                            c = next(c);
                            if (O[c] >= 0) { escapeCorners.Add(c); return; }
                        }
                        break;

                    // An unknown symbol still uses up a triangle but leaves its tip vertex at -1
                    // unless zip fills it.
                    default: Console.WriteLine("...unknown CLERS symbol!"); 
                        break;
                }
            }
        }

        /// <summary>
        /// Starts at a -2 corner c and walks from next(c) across matched opposites (t = next(O[t]))
        /// to the first unmatched corner; c and t are glued only if that corner is free (-1). It
        /// then fills unset vertex ids along the fan from next(c) with V[next(t)] and walks back
        /// from prev(c) the same way. The loop repeats while the corner reached there is -2, so one
        /// call can close several edges in a row.
        /// </summary>
        private void zip(int c)
        {
            while (true)
            {
                // try to find a corner with unsolved opposite
                int t = next(c);

                // Stops at an unmatched corner or on returning to c.
                while ((O[t] >= 0) && (O[t] != c))
                {
                    t = next(O[t]);
                }

                // Returns unless t is free (-1), including when the walk came back to c.
                if (O[t] != -1) return;

                O[c] = t;
                O[t] = c;

                // For NPE purposes
                lastCorner1 = t;
                lastCorner2 = c;
                
                int n = next(c);

                // Only unset entries are written, so vertex ids already assigned stay as they are.
                if (V[next(n)] < 0) V[next(n)] = V[next(t)];

                while ((O[n] >= 0) && (n != t))
                {
                    n = next(O[n]);
                    if (V[next(n)] < 0) V[next(n)] = V[next(t)];
                }

                c = prev(c);
                while ((O[c] >= 0) && (c != t))
                {
                    c = prev(O[c]);
                }

                if (O[c] != -2)
                {
                    return;
                }
            }
        }

        private bool checkHole()
        {
            bool answer = false;
            
            // True when the even entry of the current hole pair equals the count of S symbols so
            // far. Example: with holes = {2, 5}, the second S starts a hole of length 5.
            if ((2 * lastHole < holes.Length) && (sCounter == holes[2 * lastHole])) answer = true;

            return answer;
        }

        /// <summary>
        /// Handles are consumed in pairs, in order. When c equals the second corner of the current
        /// pair, c is glued to the first corner, zip runs at any -2 corner reached by walking each
        /// side, and lastHandle moves to the next pair. It returns false, leaving c unglued, when
        /// there is no handle list, no pairs are left, or c is not the expected corner.
        /// </summary>
        private bool checkHandle(int c)
        {
            if ((handles == null) || (lastHandle >= handles.Length) || (c != handles[lastHandle + 1]))
            {
                return false;
            }
            else
            {
                O[c] = handles[lastHandle];
                O[handles[lastHandle]] = c;               

                int t = prev(c);
                // Walks from prev(c) over matched opposites to the next unmatched corner; a -2
                // there is closed by zip.
                while ((O[t] >= 0) && (t != handles[lastHandle]))
                {
                    t = prev(O[t]);
                }

                if (O[t] == -2) zip(t);

                t = prev(O[c]);
                while ((O[t] >= 0) && (t != c))
                {
                    t = prev(O[t]);
                }

                if (O[t] == -2) zip(t);

                lastHandle += 2;

                return true;
            }
        }

        /// <summary>
        /// Advances first, so lastCLERS counts consumed symbols; reading past the end throws
        /// IndexOutOfRangeException.
        /// </summary>
        private char readNext(char[] clers)
        {
            lastCLERS++;
            return clers[lastCLERS - 1];
        }

        /// <summary>
        /// Cycles within a triangle, for example next(3) = 4 and next(5) = 3; expects c &gt;= 0.
        /// </summary>
        private int next(int c)
        {
            if (c % 3 == 2)
            {
                return c - 2;
            }
            return c + 1;
        }

        /// <summary>
        /// For example, prev(3) = 5 and prev(4) = 3.
        /// </summary>
        private int prev(int c)
        {
            if (c % 3 == 0)
            {
                return c + 2;
            }
            return c - 1;
        }

        /// <summary>
        /// Returns the table itself; entries may still hold the markers -1, -2 or -3.
        /// </summary>
        public int[] getO()
        {
            return this.O;
        }

        /// <summary>
        /// Holds a vertex id per corner, or -1 where none was assigned.
        /// </summary>
        public int[] getV()
        {
            return this.V;
        }

        /// <summary>
        /// Method, which returns the array of invisible triangles positions.
        /// </summary>
        public int[] getInvisibleTriangles()
        {
            return this.invisibleTriangles;
        }

        /// <summary>
        /// Filled only during Run; each initTopology creates a fresh list.
        /// </summary>
        public List<int> getEscapeCorners()
        {
            return escapeCorners;
        }

    }
}
