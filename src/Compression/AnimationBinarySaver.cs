using System;
using System.IO;
using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Strings;

namespace Jaldefen.Fennonia.Compression
{
	///<summary>
	///<para>Description: Save an input animation (sequence of meshes) into a file. Currently, only a triangular mesh is saved as
	///the animation. Moreover, only vertex coordinates (and optionally vertex normals) are saved, other properties are not supported.</para>
	///<para>Version: 1.0</para>
	///<para>Date: 7.10.2014</para>
	///</summary>
	///
	[PortInfo("FileName", "Name of the file to be saved to. Port connection is not required, if nothing is connected then the module uses the FileName property")]
	[PortInfo("Animation", "Input animation to be saved into a file")]
	class AnimationBinarySaver : Module
    { //Class Attributes
		private string fileName = "animation.dat";
		private double mult = 1;
		private bool saveNormals = true;
		private bool useFloats = true;
		
		public AnimationBinarySaver()
			: base()
        { //Constructor of the class
			//Input Ports
			AddInPort("Animation", typeof(UniformDataArray));
			AddInPort("FileName", typeof(FennoniaString), false);
        }		
		
		[Description("Name of the file to save to. Only used when the FileName port is unconnected.")]
		public string FileName
		{
			get { return fileName; }
            set { this.fileName = value; }
		}

		public double Mult
		{
			get { return this.mult; }
			set { this.mult = value; }
		}

		public bool IncludeNormals
		{
			get { return this.saveNormals; }
			set { this.saveNormals = value; }
		}

		public bool UseFloats
		{
			get { return this.useFloats; }
			set { this.useFloats = value; }
		}

        ///<summary>The Execute method contains whole algorithm of the module.
        ///</summary>
        public override void Execute()
        { // Execution of the method
			if (GetInPort("FileName").Link != null)
			{
				FennoniaString fennoniaString = (FennoniaString)GetInput("FileName");
				fileName = fennoniaString.Value;
			}

			// FileMode.Create overwrites any existing file of this name, and the file is opened
			// before the input is read.
			using (BinaryWriter w = new BinaryWriter(new FileStream(fileName, FileMode.Create)))
			{
				//Get input data
				UniformDataArray animation = (UniformDataArray)GetInput("Animation");

				// Connectivity and the vertex count come from the first mesh only. Every later
				// mesh is read with the same vertex count, so all meshes must share this topology.
				UnstrGrid sample = (UnstrGrid) animation[0];
				// Only the first triangle array of the mesh is written; other cell arrays are
				// ignored.
				UniformDataArray triangles = sample.GetCells(typeof(Triangle))[0];

				// File layout: triangle count, three int vertex indices per triangle, the four
				// header values below, then per-vertex data for every mesh.
				w.Write(triangles.Count);
				for (int t = 0; t < triangles.Count; t++)
				{
					Triangle tri = (Triangle)triangles[t];
					w.Write(tri.V1);
					w.Write(tri.V2);
					w.Write(tri.V3);
				}

				int vertNum = sample.Points.Count;
				// A reader must take these header values in exactly this order.
				w.Write(animation.Count);							// number of meshes
				w.Write(vertNum);									// number of vertices per mesh
				w.Write(this.saveNormals);							// do we save normals?
				w.Write(this.useFloats);							// do we use floats as real coord types?
				
				// Find out the longest vertex coordinate and compute multiplication factor
				double maxPos = 0.0;
				for (int i = 0; i < animation.Count; ++i)
				{
					UnstrGrid m = (UnstrGrid) animation[i];
					for (int j = 0; j < vertNum; ++j)
					{
						Point3D vert = (Point3D) m.Points[j];
						if (Math.Abs(vert.X) > maxPos) { maxPos = Math.Abs(vert.X); }
						if (Math.Abs(vert.Y) > maxPos) { maxPos = Math.Abs(vert.Y); }
						if (Math.Abs(vert.Z) > maxPos) { maxPos = Math.Abs(vert.Z); }
					}
				}

				// Save data into the file; save relative positions (original pos. * mult. factor)
				for (int i = 0; i < animation.Count; ++i)
				{
					UnstrGrid m = (UnstrGrid)animation[i];
					UniformDataArray normals = null;

					// Save normals only if the use wants it
					if (this.saveNormals) normals = m.GetPointAttrs(typeof(Normal3D))[0];

                    // Save position (and if required also normal) of each vertex
					if (this.useFloats)
					{
						// Per vertex this writes 12 bytes, or 24 with normals. For example, 1000
						// vertices with normals take 24000 bytes per mesh.
						for (int j = 0; j < vertNum; ++j)
						{
							Point3D vert = (Point3D)m.Points[j];
							// Mult scales positions only; normals are written unscaled.
							w.Write((float)(vert.X * this.mult));
							w.Write((float)(vert.Y * this.mult));
							w.Write((float)(vert.Z * this.mult));
							if (this.saveNormals)
							{
								Normal3D normal = (Normal3D)normals[j];
								w.Write((float)normal.Nx);
								w.Write((float)normal.Ny);
								w.Write((float)normal.Nz);
							}
						}
					}
					else
					{
						// The double branch doubles the sizes: 24 bytes per vertex, 48 with
						// normals.
						for (int j = 0; j < vertNum; ++j)
						{
							Point3D vert = (Point3D)m.Points[j];
							w.Write(vert.X * this.mult);
							w.Write(vert.Y * this.mult);
							w.Write(vert.Z * this.mult);
							if (this.saveNormals)
							{
								Normal3D normal = (Normal3D)normals[j];
								w.Write(normal.Nx);
								w.Write(normal.Ny);
								w.Write(normal.Nz);
							}
						}
					}
				}

			}
        }
		
    }//class AnimationBinarySaver

}
