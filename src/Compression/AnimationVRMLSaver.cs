/*
 * Writes a polyhedral animation to a VRML 2.0 file in which the first frame's mesh is the shape
 * and every frame's vertex positions drive a CoordinateInterpolator. Execute first picks the file
 * name from the FileName port if it is linked and gathers one bounding box over all frames. It
 * then writes a viewpoint, an IndexedFaceSet built from the first frame, and the interpolator key
 * and keyValue lists. An optional normal interpolator follows, then a looping TimeSensor and ROUTE
 * lines that connect them. With Optimize on, coordinates and normals are written as integers.
 */
using System;
using System.IO;
using System.Drawing.Design;
using System.ComponentModel;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Strings;

namespace Jaldefen.Fennonia.Compression
{
	/// <summary>
	/// Saves a VRML 2.0 file for a given polyhedral animation.
	/// </summary>
	[PortInfo("Animation","Animation to be saved.")]
	[PortInfo("FileName", "Name of the file to be saved. Should include the .wrl extension. When not connected, then the filename is controlled by the FileName property.")]	
	class AnimationVRMLSaver:Module
	{

		/// <summary>
		/// Default output path. When the FileName port is linked, Execute overwrites this field, so
		/// the property then shows the last linked name.
		/// </summary>
		private string fileName = "animation.wrl";
		
		[Description("Name of the file to be saved. Should include the .wrl extension. Only used when the FileName port is not connected.")]
		[EditorAttribute(typeof(FileNameEditorVRML), typeof(UITypeEditor))]
		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

	

		private bool saveNormals = false;

		/// <summary>
		/// Determines whether or not to save normals with the animation. 
		/// When true, then there should be a Normal3D type point attribute assigned to every 
		/// frame, containing the vertex normals.
		/// </summary>
		[Description("Determines whether or not to save normals with the animation. When true, "
			+ "then there should be a Normal3D type point attribute assigned to every frame, "
			+ "containing the vertex normals.")]
		public bool SaveNormals
		{
			get { return saveNormals; }
			set { saveNormals = value; }
		}

		/// <summary>
		/// Written as-is into the IndexedFaceSet creaseAngle field, which VRML reads in radians.
		/// </summary>
		private double creaseAngle = 1.5;

		/// <summary>
		/// The crease angle parameter used for computing the normals.
		/// </summary>
		public double CreaseAngle
		{
			get { return creaseAngle; }
			set { creaseAngle = value; }
		}

		/// <summary>
		/// When true, vertex coordinates are written as integers on a grid spanning the animation's
		/// bounding box, and normals as integers scaled by 50. When false, both are written as
		/// round-trip decimals.
		/// </summary>
		private bool optimize = true;

		public bool Optimize
		{
			get { return optimize; }
			set { optimize = value; }
		}

		// quantizer digit count.
		private int digitCount = 4;

		/// <summary>
		/// Number of decimal digits of the quantization grid. With 4, there are 10^4 = 10000 steps
		/// across the largest bounding-box extent.
		/// </summary>
		public int DigitCount
		{
			get { return digitCount; }
			set { digitCount = value; }
		}		

		/// <summary>
		/// Creates an instance of an AnimationVRMLSaver module.
		/// </summary>
		public AnimationVRMLSaver() : base() 
		{
			AddInPort("Animation",typeof(UniformDataArray));
			AddInPort("FileName",typeof(FennoniaString),false);
		}

		public override void Execute()
		{
		
			// "r" writes unoptimized coordinates in round-trip form so they reload exactly. "0.00"
			// is used only for the viewpoint position.
			string format = "r";
			string format1 = "0.00";

			if(this.GetInPort("FileName").Link != null)
			{
				fileName = ((FennoniaString) GetInput("FileName")).Value;
			}

			UniformDataArray anim = (UniformDataArray) GetInput("Animation");
					
			double max = 1;

			double digits = Math.Pow(10,digitCount);

			// find min and max
			double minX = Double.MaxValue;
			double minY = Double.MaxValue;
			double minZ = Double.MaxValue;

			double maxX = Double.MinValue;
			double maxY = Double.MinValue;
			double maxZ = Double.MinValue;

			// Bounds are gathered over every frame, not just the first, so one quantization grid
			// covers all the positions the interpolator will produce.
			for (int i1 = 0;i1 < anim.Count; i1++)
			{
				UnstrGrid ug = ((UnstrGrid)anim[i1]);
				UniformDataArray pts = ug.Points;

				for (int i = 0;i < pts.Count;i++)
				{
					Point3D p = (Point3D)pts[i];

					if(p.X > maxX) maxX = p.X;
					if(p.Y > maxY) maxY = p.Y;
					if(p.Z > maxZ) maxZ = p.Z;

					if(p.X < minX) minX = p.X;
					if(p.Y < minY) minY = p.Y;
					if(p.Z < minZ) minZ = p.Z;

				}
			}

			// max is the largest of the three extents. Dividing every axis by it keeps one common
			// scale, so the shape is not stretched. Example: with extents 4, 2 and 1, max is 4,
			// and with four digits a point at minX + 2 quantizes to X = 5000.
			max = maxX - minX;

			if(maxY - minY > max) max = maxY - minY;
			if(maxZ - minZ > max) max = maxZ - minZ;

			// The false argument makes the writer overwrite any existing file rather than append
			// to it.
			StreamWriter w = new StreamWriter(fileName,false);
			
			try
			{
				w.WriteLine("#VRML V2.0 utf8\r\n"+				
					"# Produced by Alex Smith, asmith@mail.example");


				double cx = 0,cy = 0,cz = 0;
				// In optimized mode the coordinates lie in a 0..digits cube. The camera is placed
				// over the centre of the quantized box and pushed back along Z by one full cube
				// size.
				if(optimize)
				{					
					
					cx = (maxX - minX) / 2 / max * digits;
					cy = (maxY - minY) / 2 / max * digits;
					cz = (maxZ - minZ) / 2 / max * digits + digits;

					
				}
				else
				{					
					// Unoptimized camera: centred on the box, lowered by a tenth of the largest
					// extent and moved back along Z by that extent.
					cx = (minX + maxX) / 2;
					cy = (minY + maxY) / 2 - max*0.1; // koeficient nalezen metodou od oka
					cz = (minZ + maxZ) / 2 + max;					
				}

				w.WriteLine("Viewpoint {\r\n\tfieldOfView 0.39\r\n\tposition " 
					+ cx.ToString(format1,Globals.nfi)+" "
					+ cy.ToString(format1,Globals.nfi)+" "
					+ cz.ToString(format1,Globals.nfi)
					+"\r\n\torientation 1 0 0 -0.2\r\n\tjump TRUE\r\n\tdescription \"v1\"\r\n}");

				w.WriteLine("\r\nGroup {\r\n\tchildren [\r\n\t\tShape {\r\n\t\t\tappearance Appearance {\r\n\t\t\t\tmaterial Material {\r\n\t\t\t\t\tdiffuseColor 1.0 0.83 0.0\r\n\t\t\t\t\tambientIntensity 0.3333\r\n\t\t\t\t\tspecularColor 0.8 0.8 0.8\r\n\t\t\t\t\tshininess 0.5\r\n\t\t\t\t\ttransparency 0\r\n\t\t\t\t}\r\n\t\t\t}\r\n\t\t\tgeometry IndexedFaceSet {\r\n\t\t\t\t"
					+"solid FALSE\r\n                creaseAngle " + creaseAngle.ToString(Globals.nfi)+"\r\n"
					+"\t\t\t\tcoord DEF co Coordinate {\r\n\t\t\t\t\tpoint [");

				// Topology comes from the first frame only. Every later frame is read for exactly
				// count points, in the same order, so each frame needs at least that many points
				// matching the first frame's indexing.
				UnstrGrid ugInitial = (UnstrGrid) anim[0];
				
				UniformDataArray points = ugInitial.Points;
				
				int count = points.Count;

				for(int i=0;i < count;i++)
				{
					Point3D p = (Point3D)points[i];

					if(optimize)
					{
                        // Truncation maps the range [min, min + max] onto the integers 0..digits.
                        int x = (int)((p.X - minX) / max * digits);
                        int y = (int)((p.Y - minY)  / max * digits);
                        int z = (int)((p.Z - minZ) / max * digits);

						w.WriteLine(x + " " + y + " " + z + ",");
					}
					else
						w.WriteLine(p.X.ToString(format,Globals.nfi) + " " +
							p.Y.ToString(format,Globals.nfi) + " " +
							p.Z.ToString(format,Globals.nfi) + ",");
				}

				w.WriteLine("]\r\n}\r\ncoordIndex [");

				// Only the first Triangle cell array is written. Each face ends with -1, VRML's
				// face separator.
				foreach(Triangle t in ugInitial.GetCells(typeof(Triangle))[0])
				{
					w.WriteLine(t.V1+","+t.V2+","+t.V3+",-1,");
				}

				w.WriteLine("]\r\n\t\t\t\ttexCoordIndex [ \r\n\t\t\t\t]");

				UniformDataArray normals = null;

				if(saveNormals)
				{
					// Normals are taken from the first frame's first Normal3D point attribute
					// array.
					normals = ugInitial.GetPointAttrs(typeof(Normal3D))[0];

					w.WriteLine("normal DEF no Normal {\r\n\t\t\t\t\tvector [");

					foreach(Normal3D n in normals)
					{
						if(optimize)
						{
                            // Components are scaled by 50 and truncated, so 0.707 becomes 35 and a
                            // unit component becomes 50.
                            int x = (int)(n.Nx * 50);
                            int y = (int)(n.Ny * 50);
                            int z = (int)(n.Nz * 50);

							w.WriteLine(x + " " + y + " " + z + ",");

						}
						else
							w.WriteLine(n.Nx.ToString(format,Globals.nfi) + " " +
								n.Ny.ToString(format,Globals.nfi) + " " +
								n.Nz.ToString(format,Globals.nfi) + ",");
					}

					w.WriteLine("]\r\n\t\t\t\t}");
				}

				// The DEF names co, no, ci, ni and ts are referenced by the ROUTE lines at the
				// end. Renaming one means changing both places.
				w.WriteLine(" \r\n\t\t\t}\r\n\t\t}\r\n\t\tDEF ci CoordinateInterpolator {\r\n\t\t\tkey [");

				// Keys are evenly spaced fractions i/(n-1). With 5 frames they are 0, 0.25, 0.5,
				// 0.75 and 1.
				for(int i=0;i < anim.Count;i++)
				{
					w.WriteLine(((double)i/(anim.Count-1)).ToString("0.0000",Globals.nfi));
				}

				w.WriteLine("]\r\n\t\t\tkeyValue [");

				// keyValue holds count points per key, frame after frame, so block i pairs with
				// key i.
				for(int i=0;i < anim.Count;i++)
				{
					UnstrGrid ug = ((UnstrGrid)anim[i]);

					points = ug.Points;

					for(int j=0;j < count;j++)
					{
						Point3D p = (Point3D)points[j];

						if(optimize)
						{
                            int x = (int)((p.X - minX) / max * digits);
                            int y = (int)((p.Y - minY) / max * digits);
                            int z = (int)((p.Z - minZ) / max * digits);

							w.WriteLine(x + " " + y + " " + z + ",");

						}
						else
						{
							w.WriteLine(p.X.ToString(format,Globals.nfi) + " " +
								p.Y.ToString(format,Globals.nfi) + " " +
								p.Z.ToString(format,Globals.nfi) + ",");
						}
						

					}
				}
		
				w.Write("]\r\n\t\t}");

				if(saveNormals)
				{
					w.WriteLine("DEF ni NormalInterpolator {\r\n\t\t\tkey [");

					for(int i=0;i < anim.Count;i++)
					{
						w.WriteLine(((double)i/(anim.Count - 1)).ToString("0.0000",Globals.nfi));
					}

					w.WriteLine("]\r\n\t\t\tkeyValue [");

					for(int i=0;i < anim.Count;i++)
					{					
						UnstrGrid ug = ((UnstrGrid)anim[i]);					
						// Each frame supplies its own first Normal3D array, read for count entries
						// just like the coordinates.
						normals = ug.GetPointAttrs(typeof(Normal3D))[0];			

						for(int j=0;j < count;j++)
						{							
							Normal3D n = (Normal3D)normals[j];							

							if(optimize)
							{
                                int x = (int)(n.Nx * 50);
                                int y = (int)(n.Ny * 50);
                                int z = (int)(n.Nz * 50);

								w.WriteLine(x + " " + y + " " + z + ",");
							}
							else
								w.WriteLine(n.Nx.ToString(format,Globals.nfi)+" "+
									n.Ny.ToString(format,Globals.nfi)+" "+
									n.Nz.ToString(format,Globals.nfi)+",");
							
						}
					}
		
					w.Write("]\r\n\t\t}");
				}

				w.WriteLine("DEF ts TimeSensor {\r\n\t\t\tcycleInterval ");
				// cycleInterval in seconds at 25 frames per second, so 50 frames loop every 2
				// seconds.
				w.WriteLine((anim.Count / 25.0).ToString(Globals.nfi));
				// The timer fraction drives each interpolator, whose output replaces the
				// Coordinate points (and, below, the Normal vectors) of the shape.
				w.WriteLine("loop TRUE\r\n\t\t}\r\n\t]\r\n"+
					"}\r\nROUTE ts.fraction_changed TO ci.set_fraction\r\nROUTE ci.value_changed TO co.point");

				if(saveNormals)
				{
					w.WriteLine("ROUTE ts.fraction_changed TO ni.set_fraction\r\n"+
						"ROUTE ni.value_changed TO no.vector");
				}		

				// Close flushes the text. The finally block disposes the writer even when writing
				// throws, so the file handle is released.
				w.Close();
			}
			finally {if(w != null) w.Dispose();  }
			
		}


	}
}
