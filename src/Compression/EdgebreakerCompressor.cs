using System;
using System.Collections.Generic;
using System.IO;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Compression
{
	/// <summary>
	/// Edgebreaker traversal over a corner table. Corner c belongs to triangle c / 3, V[c] is its
	/// vertex, and O[c] is the opposite corner or -1. It emits a CLERS symbol per triangle, raises
	/// events, and writes handles, holes and symbols.
	/// </summary>
	public class EdgebreakerCompressor
	{
		/// <summary>
		/// This eventhandler is raised when the initial triangle was found.
		/// It indicates the begining of the compression process (don't compress this triangle, just store)
		/// </summary>
		public EventHandler firstTriangleEventHandler;
		/// <summary>
		/// This eventhandler is raised when a new vector was found
		/// In no extension it indicates the end of triangle compresion
		/// </summary>
		public EventHandler newVectorEventHandler;
		/// <summary>
		/// This handler is raised when "C"-type vector is founded
		/// </summary>
		public EventHandler C_EventHandler;
		/// <summary>
		/// This handler is raised when "L"-type of vector is founded
		/// </summary>
		public EventHandler L_EventHandler;
		/// <summary>
		/// This handler is raised when "E"-type of vector is founded
		/// </summary>
		public EventHandler E_EventHandler;
		/// <summary>
		/// This handler is raised when "R"-type of vector is founded
		/// </summary>
		public EventHandler R_EventHandler;
		/// <summary>
		/// This handler is raised when "S"-type of vector is founded
		/// </summary>
		public EventHandler S_EventHandler;
		/// <summary>
		/// This eventhandler is raised whenever compression progress is changed
		/// </summary>
		public EventHandler progressEventHandler;

		/// <summary>
		/// All triangles of the input mesh
		/// </summary>
		private Triangle[] triangles;

		/// <summary>
		/// What are the three vertices of a given triangle. 
		/// Indexed as 3*t, 3*t +1 and 3*t +2 where t is the index of the triangle. 
		/// Vertex numbers are indexes in the triangles table.
		/// </summary>
		private int[] V;

		/// <summary>
		/// What is the opposite for each corner. Indexed by corner number, each element contains the corner number of the opposite corner. 
		/// Value -1 if there is no opposite corner.
		/// </summary>
		private int[] O;

		/// <summary>
		/// Marked(-2 hole, -1 vertex, 0 available, (index+1) number of corners)
		/// </summary>
		private int[] M;

		/// <summary>
		/// An array representing if the triangle was already visited.
		/// </summary>
		private int[] U;
		/// <summary>
		/// A list of triangles visited in order
		/// </summary>
		private LinkedList<int> visitedTriangles;

		/// <summary>
		/// CLERS array, contains the CLERS symbols in order as they need to be encoded
		/// </summary>
		private char[] CLERS;
		/// <summary>
		/// Index of the virtually last triangle in the following for loop
		/// </summary>
		private int lastTriangle;
		/// <summary>
		/// Counter of S-type vectors
		/// </summary>
		private int sCounter;

		/// <summary>
		/// Container of a list of triangles form extension
		/// </summary>
		private LinkedList<Integer> handles;
		/// <summary>
		/// Container of a list of scounters and sizes of holes
		/// </summary>
		private LinkedList<Integer> holes;
		/// <summary>
		/// Sequence of the number of S symbols in each component as it is compressed and the index of the hole which the component creates.
		/// </summary>
		private LinkedList<Integer> holeStartingComponents;
		/// <summary>
		/// Counter of compressed component
		/// </summary>
		private int numOfComponents;

		/// <summary>
		/// Helper index rising a progress event every circle in its value
		/// </summary>
		private int progressStep;
		/// <summary>
		/// Number of triangles added between two mesh components
		/// </summary>
		private int invisibleTriangles;

		/// <summary>
		/// Stream for data output
		/// </summary>
		private Stream outputStream;

		/// <summary>
		/// Stream for data output
		/// </summary>
		public Stream OutputStream
		{
			get { return outputStream; }
			set { outputStream = value; }
		}

		/// <summary>
		/// Foe test purposes
		/// </summary>
		/// <param name="inputTris"></param>
		public void Run(UniformDataArray inputTris, int vertices)
		{
			// Assumes the underlying array is a Triangle[].
			this.Run((Triangle[])inputTris.Array, vertices);
		}
		/// <summary>
		/// Runs the edgebreaker compression algorithm
		/// </summary>
		public void Run(Triangle[] inputTris, int vertices)
		{
			this.triangles = inputTris;
            this.verticesCount = vertices;
			int firstTriangleCornerIndex = 0;
			numOfComponents = 0;
            

			// init must run before progressStep is set, because it creates CLERS.
			init();

			// Clamped to 1 so the modulo in compress never divides by zero. Example: 20 triangles
			// give 19 symbols, and 19 / 7 = 2.
			progressStep = Math.Max(1, CLERS.Length / 7);

			for (; ; )
			{
				startCompression(firstTriangleCornerIndex);
				numOfComponents++;
                
				//find next component
				bool notFound = lastTriangle < (U.Length - numOfComponents);
				if (notFound)
				{
                    
					for (int i = 0; i < U.Length; i++)
					{
						if (U[i] == 0)
						{
							// Restart from corner 0 of the first unvisited triangle.
							firstTriangleCornerIndex = i * 3;
							break;
						}
					}
				}
                else
				{
					break;
				}
			}
            
			//write output streams
			if (outputStream != null && outputStream.CanWrite)
			{
				BinaryWriter bw = new BinaryWriter(outputStream);
				ArithCoder ac = new ArithCoder(outputStream);
				bw.Write(numOfComponents);
				bw.Write(handles.Count);
				foreach (int i in handles)
				{
					bw.Write(i);
				}

				bw.Write(holes.Count);
				foreach (int i in holes)
				{
					bw.Write(i);
				}

				bw.Write(holeStartingComponents.Count);
				foreach (int i in holeStartingComponents)
				{
					bw.Write(i);
				}

				// Only the first lastTriangle entries of CLERS are filled.
				int[] CLERSRaw = new int[lastTriangle];
				for (int i = 0; i < CLERSRaw.Length; i++)
				{
					switch (CLERS[i])
					{
						case 'C': CLERSRaw[i] = 0; break;
						case 'L': CLERSRaw[i] = 1; break;
						case 'E': CLERSRaw[i] = 2; break;
						case 'R': CLERSRaw[i] = 3; break;
						case 'S': CLERSRaw[i] = 4; break;
						default: Console.WriteLine("Error! Unknown CLERS symbol"); break;
					}
				}
				ac.Encode(CLERSRaw);
			}
		}

		/// <summary>
		/// Inits the algorithm
		/// </summary>
		void init()
		{
			V = new int[3 * triangles.Length];
			O = new int[3 * triangles.Length];
			// verticesCount must be set before init, since M is sized from it.
			M = new int[verticesCount];
			U = new int[triangles.Length];
            
            visitedTriangles = new LinkedList<int>();

			//init O;
            
			for (int i = 0; i < O.Length; i++)
			{
				O[i] = -1;
			}

			//init M
            
			for (int i = 0; i < M.Length; i++)
			{
				M[i] = 0;
			}

			//init U
			for (int i = 0; i < U.Length; i++)
			{
				U[i] = 0;
			}

			// Holds one symbol per triangle except the first. With no triangles the length is -1,
			// and the allocation throws.
			CLERS = new char[triangles.Length - 1];

			//first loop - build V and get pair lines indecis
			{
				int j = 0;
				Dictionary<Line, int> numberedLines = new Dictionary<Line, int>();
				foreach (Triangle t in triangles)
				{
					V[3 * j] = t.V1;
					V[3 * j + 1] = t.V2;
					V[3 * j + 2] = t.V3;


					//for each line in triangle
					Line l = new Line(t.V1, t.V2, true);
					Line l2 = new Line(t.V3, t.V1, true);
					Line l3 = new Line(t.V2, t.V3, true);
					if (numberedLines.ContainsKey(l3) || numberedLines.ContainsKey(l2) || numberedLines.ContainsKey(l))
					{
						Console.WriteLine("Problem with mesh, possibly non-manifold or inconsistent orientation");
                        
					}
					else
					{
						numberedLines.Add(l3, 3 * j);
						numberedLines.Add(l2, 3 * j + 1);
						numberedLines.Add(l, 3 * j + 2);

						// If a triangle repeats an edge it is skipped, and j does not advance, so
						// the next triangle overwrites its V slots.
						j++;
					}


				}

				//second loop - build O
				for (int i = 0; i < j; i++)
				{
					// The neighbour across an edge stores that edge reversed, so looking up the
					// reversed edge finds the opposite corner.
					Line l = new Line(V[3 * i + 1], V[3 * i], true);
					Line l2 = new Line(V[3 * i], V[3 * i + 2], true);
					Line l3 = new Line(V[3 * i + 2], V[3 * i + 1], true);

					if (numberedLines.ContainsKey(l3))
						O[3 * i] = numberedLines[l3];
					if (numberedLines.ContainsKey(l2))
						O[3 * i + 1] = numberedLines[l2];
					if (numberedLines.ContainsKey(l))
						O[3 * i + 2] = numberedLines[l];
				}
			}
            
			//build M
            
			for (int i = 0; i < O.Length; i++)
			{
				// A corner without an opposite faces a border edge, so both endpoints of that edge
				// are border vertices.
				if (O[i] == -1)
				{
					M[V[next(i)]] = -1;
					M[V[prev(i)]] = -1;
				}
			}

			//init various
			lastTriangle = 0;
			invisibleTriangles = 0;
			sCounter = 0;
			handles = new LinkedList<Integer>();
			holes = new LinkedList<Integer>();
			holeStartingComponents = new LinkedList<Integer>();
            

		}
		/// <summary>
		/// Starts the compression process with given triangle
		/// </summary>
		/// <param name="c"></param>
		void startCompression(int c)
		{//int c - index of corner of the triangle;


			// if triangle is on the border compress from constraint edge,
			// if we cannot find constraint edge compress from any edge
			int startCorner = c;
			// Rotate to a corner whose opposite edge is interior. If all three are border edges,
			// the triangle is isolated and is recorded as a HANDLE hole of length 3.
			while (O[c] == -1)
			{
				c = next(c);
				if (c == startCorner)
				{
                    holeStartingComponents.AddLast(numOfComponents);
					initFirstTriangle(c);

					// M stores corner + 1, so 0 keeps meaning "not visited" even for corner 0.
					M[V[c]] = c + 1;
					M[V[next(c)]] = next(c) + 1;
					M[V[prev(c)]] = prev(c) + 1;

					holes.AddLast((int)HoleTypes.HANDLE);
					holes.AddLast(3);
					
					return;
				}
			}
			int bne = 0;
			int e = 0;
			int brne = 0;
            
			// Each flag marks a corner touching the border. The sum selects a starting case, and 0
			// (default) means no border.
			if (M[V[c]] < 0 || O[next(c)] == -1 || O[prev(c)] == -1) bne++;
			if (M[V[next(c)]] < 0 || O[c] == -1 || O[prev(c)] == -1) e++;
			if (M[V[prev(c)]] < 0 || O[next(c)] == -1 || O[c] == -1) brne++;
			switch (bne + e + brne)
			{
				case 1://standard hole or one triangle hole or aplets
					// Rotate until c sits on a border vertex.
					while (M[V[c]] != -1)
					{
						c = next(c);
					}
                    holeStartingComponents.AddLast(numOfComponents);
					initFirstTriangle(c);

					M[V[c]] = c + 1;
					M[V[next(c)]] = next(c) + 1;
					M[V[prev(c)]] = prev(c) + 1;

					markHole(c);

					// markHole appends (sCounter, counter). That pair is replaced with (type,
					// length), so holes always holds pairs.
					int holeLength = (int)holes.Last.Value;
					holes.RemoveLast();
					holes.RemoveLast();

					holes.AddLast((int)HoleTypes.DG_2Ef);
					holes.AddLast(holeLength);
					break;
				case 2://pinched vertices S-hole group
					if (bne == 0) c = prev(c);
					if (brne == 0) c = next(c);
                    
					initFirstTriangle(c);
					markHole(c);
					holeLength = (int)holes.Last.Value;
					holes.RemoveLast();
					holes.RemoveLast();
                    
					if (O[next(c)] != -1)
					{
						if (M[V[prev(c)]] == -1)
						{
							holes.AddLast((int)HoleTypes.DG_4PE);
							holes.AddLast(holeLength);

							markHole(prev(c));
							holeLength = (int)holes.Last.Value;
							holes.RemoveLast();
							holes.RemoveLast();
							holes.AddLast((int)HoleTypes.DG_4PE);
							holes.AddLast(holeLength);

							M[V[c]] = c + 1;
							M[V[next(c)]] = next(c) + 1;
							M[V[prev(c)]] = prev(c) + 1;
							holeStartingComponents.AddLast(numOfComponents);
						}
						else
						{
							holes.AddLast((int)HoleTypes.DG_3OE);
							holes.AddLast(holeLength);

							M[V[c]] = c + 1;
							M[V[next(c)]] = next(c) + 1;
							M[V[prev(c)]] = prev(c) + 1;
                            
							compress(O[next(c)]);
							holeStartingComponents.AddLast(numOfComponents);
						}
					}
					else
					{
						M[V[c]] = c + 1;
						M[V[next(c)]] = next(c) + 1;
						M[V[prev(c)]] = prev(c) + 1;

						holes.AddLast((int)HoleTypes.DG_2Ofb);
						holes.AddLast(holeLength);
						holeStartingComponents.AddLast(numOfComponents);
					}

					break;
				case 3://bone bubble hole
					if (O[next(c)] == -1 && O[prev(c)] == -1)
					{
						initFirstTriangle(c);
						holeStartingComponents.AddLast(numOfComponents);
						markHole(next(c));
						holeLength = (int)holes.Last.Value;
						holes.RemoveLast();
						holes.RemoveLast();
						holes.AddLast((int)HoleTypes.DG_2Ob);
						holes.AddLast(holeLength);

						M[V[c]] = c + 1;
						M[V[next(c)]] = next(c) + 1;
						M[V[prev(c)]] = prev(c) + 1;
					}
					else if (O[prev(c)] != -1 && O[next(c)] != -1)
					{
						initFirstTriangle(c);

						M[V[c]] = c + 1;
						M[V[next(c)]] = next(c) + 1;
						M[V[prev(c)]] = prev(c) + 1;
						holeStartingComponents.AddLast(numOfComponents);
						markHole(next(c));
						compress(O[prev(c)]);
						compress(O[next(c)]);
                        
						holeLength = (int)holes.Last.Value;
						holes.RemoveLast();
						holes.RemoveLast();
						holes.AddLast((int)HoleTypes.DG_3W);
						holes.AddLast(holeLength);
					}
					else if (O[next(c)] != -1 || O[prev(c)] != -1)
					{
						if (O[prev(c)] != -1)
							c = prev(c);

						initFirstTriangle(c);
						markHole(next(c));
						holeLength = (int)holes.Last.Value;
						holes.RemoveLast();
						holes.RemoveLast();

						if (M[V[prev(c)]] == -1)
						{

							holes.AddLast((int)HoleTypes.DG_4Ofb);
							holes.AddLast(holeLength);

							markHole(prev(c));
							holeLength = (int)holes.Last.Value;
							holes.RemoveLast();
							holes.RemoveLast();
							holes.AddLast((int)HoleTypes.DG_4Ofb);
							holes.AddLast(holeLength);

							M[V[c]] = c + 1;
							M[V[next(c)]] = next(c) + 1;
							M[V[prev(c)]] = prev(c) + 1;
							holeStartingComponents.AddLast(numOfComponents);
						}
						else
						{
							M[V[c]] = c + 1;
							M[V[next(c)]] = next(c) + 1;
							M[V[prev(c)]] = prev(c) + 1;

							compress(O[next(c)]);
							holes.AddLast((int)HoleTypes.DG_2W);
							holes.AddLast(holeLength);
							holeStartingComponents.AddLast(numOfComponents);
						}
					}
					else
					{
						//can't do anything, isolated triangle error
					}
					break;
				default://homeomorphism to sphere
					initFirstTriangle(c);
					M[V[c]] = c + 1;
					M[V[next(c)]] = next(c) + 1;
					M[V[prev(c)]] = prev(c) + 1;
					break;
			}
			// Continue into the unvisited triangle across from c.
			if (U[tri(O[c])] == 0)
			{
				compress(O[c]);
			}
			else
			{
				Console.WriteLine("can't compress ... U[" + tri(O[c]) + "]");
			}
		}

		/// <summary>
		/// Initialises compression of a component
		/// </summary>
		/// <param name="firstTriangleCorner">Corner of the initial triangle</param>
		private void initFirstTriangle(int firstTriangleCorner)
		{//int firstTriangleCorner - corner of the compression stating triangle, not compressed
			U[tri(firstTriangleCorner)] = 1;
            visitedTriangles.AddLast(tri(firstTriangleCorner));

			if (firstTriangleEventHandler != null)
			{
				TopologyEventData args = new TopologyEventData();

				args.CornerVertexIndex = V[firstTriangleCorner];
				args.LeftCornerVertexIndex = V[next(firstTriangleCorner)];
				args.RightCornerVertexIndex = V[prev(firstTriangleCorner)];

				firstTriangleEventHandler(this, args);
			}
		}
		/// <summary>
		/// Compresses new vector, vector that creates new triangle and it is not available yet.
		/// </summary>
		/// <param name="c">cornerindex of a vector</param>
		private void compressNewVector(int c)
		{
			if (newVectorEventHandler != null)
			{
				TopologyEventData args = new TopologyEventData();

				args.CornerVertexIndex = V[c];
				// Left and right are taken around the opposite corner, which gives the decoder the
				// three known vertices it predicts from.
				args.OpositeCornerVertexIndex = V[O[c]];
				args.LeftCornerVertexIndex = V[prev(O[c])];
				args.RightCornerVertexIndex = V[next(O[c])];
				args.NewTriangleIndex = tri(c);
				args.LastTriangleIndex = tri(O[c]);

				newVectorEventHandler(this, args);
			}
		}

		private void CEvent(int c)
		{
			if (C_EventHandler != null)
			{
				TopologyEventData args = new TopologyEventData();

				args.CornerVertexIndex = V[c];
				args.OpositeCornerVertexIndex = V[O[c]];
				args.LeftCornerVertexIndex = V[prev(O[c])];
				args.RightCornerVertexIndex = V[next(O[c])];
				args.NewTriangleIndex = tri(c);
				args.LastTriangleIndex = tri(O[c]);

				C_EventHandler(this, args);
			}
			
		}

		private void LEvent(int c)
		{
			if (L_EventHandler != null)
			{
				TopologyEventData args = new TopologyEventData();

				args.CornerVertexIndex = V[c];
				args.OpositeCornerVertexIndex = V[O[c]];
				args.LeftCornerVertexIndex = V[prev(O[c])];
				args.RightCornerVertexIndex = V[next(O[c])];
				args.NewTriangleIndex = tri(c);
				args.LastTriangleIndex = tri(O[c]);

				L_EventHandler(this, args);
			}
		}
		private void EEvent(int c)
		{
			if (E_EventHandler != null)
			{
				TopologyEventData args = new TopologyEventData();

				args.CornerVertexIndex = V[c];
				args.OpositeCornerVertexIndex = V[O[c]];
				args.LeftCornerVertexIndex = V[prev(O[c])];
				args.RightCornerVertexIndex = V[next(O[c])];
				args.NewTriangleIndex = tri(c);
				args.LastTriangleIndex = tri(O[c]);

				E_EventHandler(this, args);
			}
		}

		private void REvent(int c)
		{
			if (R_EventHandler != null)
			{
				TopologyEventData args = new TopologyEventData();

				args.CornerVertexIndex = V[c];
				args.OpositeCornerVertexIndex = V[O[c]];
				args.LeftCornerVertexIndex = V[prev(O[c])];
				args.RightCornerVertexIndex = V[next(O[c])];
				args.NewTriangleIndex = tri(c);
				args.LastTriangleIndex = tri(O[c]);

				R_EventHandler(this, args);
			}
		}

		private void SEvent(int c)
		{
			if (S_EventHandler != null)
			{
				TopologyEventData args = new TopologyEventData();

				args.CornerVertexIndex = V[c];
				args.OpositeCornerVertexIndex = V[O[c]];
				args.LeftCornerVertexIndex = V[prev(O[c])];
				args.RightCornerVertexIndex = V[next(O[c])];
				args.NewTriangleIndex = tri(c);
				args.LastTriangleIndex = tri(O[c]);

				S_EventHandler(this, args);
			}
		}


		/// <summary>
		/// "recursive" method that iterates for each triangle of the component and perfoms nessessary logic on them
		/// </summary>
		/// <param name="c">corner to compress from</param>
		private void compress(int c)
		{// int c - index of corner;
			while (true)
			{
				// Raises a fixed 0.01 increment every progressStep triangles.
				if (lastTriangle % progressStep == 0)
				{
					if (progressEventHandler != null)
					{
						ProgressEventData args = new ProgressEventData();
						args.Progress = 0.01f;

						progressEventHandler(this, args);
					}
				}

				U[tri(c)] = 1;
                visitedTriangles.AddLast(tri(c));
				lastTriangle++;

				if (right(c) != -1)
				{
					if (U[tri(right(c))] > 1)
					{
						// A U value above 1 was stamped by an S split. Its pair is recorded
						// together with the current corner, offset by components and invisible
						// triangles.
						handles.AddLast(U[tri(right(c))] + 3 * numOfComponents);
						// Example: lastTriangle 5, no earlier components and no invisible
						// triangles give 5 * 3 + 1 = 16.
						handles.AddLast((lastTriangle + numOfComponents + invisibleTriangles) * 3 + 1);
					}
					else if (left(c) != -1 && U[tri(left(c))] > 1)
					{
						handles.AddLast(U[tri(left(c))] + 3 * numOfComponents);
						handles.AddLast((lastTriangle + numOfComponents + invisibleTriangles) * 3 + 2);
					}
				}
                

				// M of 0 (unvisited) or -1 (border) means V[c] is reached here for the first time.
				if (M[V[c]] <= 0)
					compressNewVector(c);

				if (M[V[c]] == 0)
				{
					CLERS[lastTriangle - 1] = 'C';
					CEvent(c);

					M[V[c]] = c + 1;

					c = right(c);

					continue;
				}

				// A border vertex reached for the first time is an S case. Its whole border loop
				// is marked before continuing.
				if (M[V[c]] == -1)
				{
					sCounter++;
					CLERS[lastTriangle - 1] = 'S';
					SEvent(c);

					M[V[c]] = c + 1;

					markHole(c);

					c = right(c);

					continue;
				}

				if (right(c) == -1 || (right(c) != -1 && U[tri(right(c))] > 0))
				{
					if (left(c) == -1 || (left(c) != -1 && U[tri(left(c))] > 0))
					{
						CLERS[lastTriangle - 1] = 'E';
						EEvent(c);
						break;
					}
					else
					{
						CLERS[lastTriangle - 1] = 'R';
						REvent(c);

						c = left(c);
						continue;
					}
				}

				if (left(c) == -1 || (left(c) != -1 && U[tri(left(c))] > 0))
				{
					CLERS[lastTriangle - 1] = 'L';
					LEvent(c);

					c = right(c);

					continue;
				}

				if (checkAvailability(c))
				{
					sCounter++;
					// Stamps the split triangle with a value above 1 so later handle checks find
					// it. Example: lastTriangle 4 with no invisible triangles gives 14.
					U[tri(c)] = (lastTriangle + invisibleTriangles) * 3 + 2;
					CLERS[lastTriangle - 1] = 'S';
					SEvent(c);

					// Recurses into the right branch. If that branch already consumed the left
					// triangle, this loop ends.
					compress(right(c));
					c = left(c);

					if (U[tri(c)] > 0)
						break;

					continue;
				}
				else
				{
					compressNewVector(c);
					CLERS[lastTriangle - 1] = 'C';
					CEvent(c);

					c = right(c);

					continue;
				}

                
			}
		}

		/// <summary>
		/// Marks gone corners in M so we can mark if hole could be compress right away or not
		/// </summary>
		/// <param name="c"></param>
		private void markHole(int c)
		{//int c - corner of triangle before the starting of the hole
			// Walks the border loop starting after c, setting each vertex to -2 and counting it,
			// until it returns to c's triangle. Each hole adds counter + 2 invisible triangles.
			int counter = 0;
            int toPush = c;

			c = next(c);

			
			while (true)
			{
				while (O[c] != -1)
				{
					c = prev(O[c]);

					if (prev(c) == toPush)
					{
						holes.AddLast(sCounter);
						holes.AddLast(counter);
						invisibleTriangles += counter + 2;
						return;
					}
				}

				c = prev(c);
                
				M[V[c]] = -2;
				counter++;
			}
		}

		/// <summary>
		/// Find out wether there is any possible new vector, check if not going backwards
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		private bool checkAvailability(int c)
		{
			// Circles the fan around V[c]. It returns true on reaching a border, or on reaching
			// the corner stored in M for that vertex.
			int o = next(c);
			o = prev(O[o]);
			while (prev(o) != c)
			{
				if (O[o] == -1)
				{
					return true;
				}
				o = prev(O[o]);

				if ((prev(o) == M[V[c]] - 1))
					return true;
                


			}

			return false;
		}

		
		/// <summary>
		/// Cycles within a triangle's three corners. Example: next(5) = 3 and prev(3) = 5.
		/// </summary>
		private int next(int c)
		{
			if (c % 3 == 2)
				return c - 2;
			else
				return c + 1;
		}
		private int prev(int c)
		{
			if (c % 3 == 0)
				return c + 2;
			else
				return c - 1;
		}

		/// <summary>
		/// Gets index of triangle from given corner index
		/// </summary>
		/// <param name="c">corner index</param>
		/// <returns>triangle index</returns>
		private int tri(int c)
		{
			return c / 3;
		}

		private int left(int c)
		{
			// -1 means the neighbouring edge is on the border.
			return O[prev(c)];
		}
		private int right(int c)
		{
			return O[next(c)];
		}

		public int getNumOfComponents() { return numOfComponents; }
		public string getCLERS() { return new string(CLERS, 0, lastTriangle); }
		public UniformDataArray getHandles()
		{
			UniformDataArray arr = new UniformDataArray(typeof(Integer), handles.Count);
			int j=0;

			foreach (Integer i in handles)
			{
				arr[j] = i;
				j++;
			}

			return arr;
		}

		public UniformDataArray getHoles()
		{
			UniformDataArray arr = new UniformDataArray(typeof(Integer), holes.Count);
            int j = 0;

			foreach (Integer i in holes)
			{
				arr[j] = i;
				j++;
			}

			return arr;
		}

		public UniformDataArray getHoleStarts()
		{
			UniformDataArray arr = new UniformDataArray(typeof(Integer), holeStartingComponents.Count);
            int j = 0;

			foreach (Integer i in holeStartingComponents)
			{
				arr[j] = i;
				j++;
			}

			return arr;
		}

        public int[] getVisitedTriangles()
        {
            // Drains the list, so a second call returns an empty array.
            int[] inOrder = new int[visitedTriangles.Count];
            for (int i = 0; i < inOrder.Length; i++)
            {
                inOrder[i] = visitedTriangles.First.Value;
                visitedTriangles.RemoveFirst();
            }
            return inOrder;
        }


        /// <summary>
        /// Returns the internal array itself, not a copy.
        /// </summary>
        public int[] getO()
        {
            return O;
        }
        public int[] getV()
        {
            return V;
        }
        private int verticesCount;
	}
}
