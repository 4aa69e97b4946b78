/*
 * Builds Direct3D index buffers from a cell array and issues the indexed draw calls for them.
 * Update stores the device, the cells and the vertex buffer. It rebuilds only when the cells'
 * modification time differs from the last one seen, disposing the old buffers first.
 * createIndexBuffer dispatches on the cells' element type to a builder that sets primitiveType and
 * fills indexBuffer, and SetIndexBuffer dispatches on the same type to bind and draw each buffer,
 * so Update must run before drawing. Every builder picks 16-bit or 32-bit indices from the vertex
 * count, and the draw code uses the same test to turn buffer byte sizes back into primitive
 * counts.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX.Direct3D;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Creates and draws index buffers for cells of various primitive types.
	/// </summary>
	public class IndexBufferWrapper : IDisposable
	{
		private Device device;
		private UniformDataArray cells;
		private PrimitiveType primitiveType;
		/// <summary>
		/// Holds one buffer for the list types (Triangle, Line), one per cell for the other types,
		/// and one per polyline for Slice; it stays null until the first rebuild, so SetIndexBuffer
		/// draws nothing before that.
		/// </summary>
		private IndexBuffer[] indexBuffer;
		private VertexBufferWrapper vertexBuffer;

		/// <summary>
		/// Modification time of the cells behind the current buffers; starting at 0 makes the first
		/// Update rebuild unless the cells also report 0.
		/// </summary>
		private long lmtCells;

		public IndexBufferWrapper()
		{
			lmtCells = 0;
		}

		public void Update(Device device, UniformDataArray cells,
			VertexBufferWrapper vertexBuffer)
		{
			this.device = device;
			this.cells = cells;
			this.vertexBuffer = vertexBuffer;

			// The references above are refreshed on every call, so drawing uses the newest device
			// and vertex buffer even when no rebuild happens.
			if (lmtCells != cells.ModificationTime)
			{
				// Releases the previous buffers before the builder replaces the array reference.
				Dispose();
				createIndexBuffer();
				lmtCells = cells.ModificationTime;
			}
		}

		public void SetIndexBuffer()
		{
			if (indexBuffer != null)
			{
				// Matches the element type's full name, so these strings must stay in step with
				// the cases in createIndexBuffer and with the actual type names.
				switch(cells.ElemType.ToString())
				{
					case "Jaldefen.Fennonia.Visualization.Triangle":
						device.Indices = indexBuffer[0];
						// The single list buffer holds 3 indices per cell, so cells.Count
						// triangles are drawn from it.
						device.DrawIndexedPrimitives(primitiveType, 0,
							0, vertexBuffer.Count, 0, cells.Count);
						break;

					case "Jaldefen.Fennonia.Visualization.TriangleStrip":
						for (int i = 0; i < indexBuffer.Length; i++)
						{
							device.Indices = indexBuffer[i];
							// Uses the same size test as createTriangleStripIB so the byte size is
							// divided by the right index width: a 10-point strip with 16-bit
							// indices is 20 bytes, and 20 / 2 - 2 = 8 triangles.
							if (vertexBuffer.Count < ushort.MaxValue)
							{
								device.DrawIndexedPrimitives(primitiveType, 0,
									0, vertexBuffer.Count, 0,
									indexBuffer[i].SizeInBytes / 2 - 2);	
							}
							else
							{
								device.DrawIndexedPrimitives(primitiveType, 0,
									0, vertexBuffer.Count, 0,
									indexBuffer[i].SizeInBytes / 4 - 2);
							}
						}
						break;

					// A fan of n points also yields n - 2 triangles, derived from the byte size in
					// the same way as for strips.
					case "Jaldefen.Fennonia.Visualization.TriangleFan":
						for (int i = 0; i < indexBuffer.Length; i++)
						{
							device.Indices = indexBuffer[i];
							if (vertexBuffer.Count < ushort.MaxValue)
							{
								device.DrawIndexedPrimitives(primitiveType, 0,
									0, vertexBuffer.Count, 0,
									indexBuffer[i].SizeInBytes / 2 - 2);	
							}
							else
							{
								device.DrawIndexedPrimitives(primitiveType, 0,
									0, vertexBuffer.Count, 0,
									indexBuffer[i].SizeInBytes / 4 - 2);
							}                            
						}
						break;

					case "Jaldefen.Fennonia.Visualization.Tetrahedron":
						for (int i = 0; i < indexBuffer.Length; i++)
						{
							device.Indices = indexBuffer[i];
							// Each buffer holds the six indices V1 V2 V3 V4 V1 V2, and drawn as a
							// strip they give 6 - 2 = 4 triangles, one per face.
							device.DrawIndexedPrimitives(primitiveType, 0,
								0, vertexBuffer.Count, 0, 4);
						}
						break;

					case "Jaldefen.Fennonia.Visualization.Line":
						device.Indices = indexBuffer[0];
						// Two indices per cell, so one segment per Line cell.
						device.DrawIndexedPrimitives(primitiveType, 0,
							0, vertexBuffer.Count, 0, cells.Count);
						break;

					case "Jaldefen.Fennonia.Visualization.PolyLine":
						for (int i = 0; i < indexBuffer.Length; i++)
						{
							device.Indices = indexBuffer[i];
							// A line strip of n points has n - 1 segments: a 5-point polyline with
							// 4-byte indices is 20 bytes, and 20 / 4 - 1 = 4 segments.
							if (vertexBuffer.Count < ushort.MaxValue)
							{									
								device.DrawIndexedPrimitives(primitiveType, 0,
									0, vertexBuffer.Count, 0,
									indexBuffer[i].SizeInBytes / 2 - 1);	
							}
							else
							{
								device.DrawIndexedPrimitives(primitiveType, 0,
									0, vertexBuffer.Count, 0,
									indexBuffer[i].SizeInBytes / 4 - 1);
							}        
						}
						break;

					case "Jaldefen.Fennonia.Visualization.Slice":	

						// Slice buffers are built one per polyline across all slices, so this loop
						// runs over polylines rather than cells.
						for (int i = 0; i < indexBuffer.Length; i++)
						{
							device.Indices = indexBuffer[i];
							if (vertexBuffer.Count < ushort.MaxValue)
							{									
								device.DrawIndexedPrimitives(primitiveType, 0,
									0, vertexBuffer.Count, 0,
									indexBuffer[i].SizeInBytes / 2 - 1);	
							}
							else
							{
								device.DrawIndexedPrimitives(primitiveType, 0,
									0, vertexBuffer.Count, 0,
									indexBuffer[i].SizeInBytes / 4 - 1);
							}              
						}
						break;

					default:
						// Unknown element types draw nothing and only write a message to the
						// console.
						Console.WriteLine("{0} not implemented yet, sorry.", cells.ElemType);
						break;
				}
			}
			
		}

		/// <summary>
		/// Chooses the builder by the same full type name used in SetIndexBuffer; for an unknown
		/// type no builder runs and indexBuffer is left unchanged.
		/// </summary>
		private void createIndexBuffer()
		{

			switch (cells.ElemType.ToString())
			{
				case "Jaldefen.Fennonia.Visualization.Triangle":
					createTriangleListIB();
					break;

				case "Jaldefen.Fennonia.Visualization.TriangleStrip":
					createTriangleStripIB();
					break;

				case "Jaldefen.Fennonia.Visualization.TriangleFan":
					createTriangleFanIB();
					break;

				case "Jaldefen.Fennonia.Visualization.Tetrahedron":
					createTetrahedronIB();
					break;

				case "Jaldefen.Fennonia.Visualization.Line":
					createLineListIB();
					break;

				case "Jaldefen.Fennonia.Visualization.PolyLine":
					createLineStripIB();
					break;

				case "Jaldefen.Fennonia.Visualization.Slice":
					createSliceIB();
					break;

				default:
					Console.WriteLine("{0} not implemented yet, sorry.", cells.ElemType);
					break;

			}
		}

		/// <summary>
		/// Collects one line-strip buffer per polyline of every slice into a list, because the
		/// total count is known only after walking all slices, then copies the list into
		/// indexBuffer.
		/// </summary>
		private void createSliceIB()
		{
			// list of ushort or int indices
			List<IndexBuffer> ibList = new List<IndexBuffer>();
			Slice s;
			PolyLine pl;

			primitiveType = PrimitiveType.LineStrip;

			for (int i = 0; i < cells.Count; i++)
			{
				s = cells[i] as Slice;
				
				for (int j = 0; j < s.PolyLineCount; j++)
				{
					pl = s.GetPolyLine(j);					

					// vertex buffer has less than 65535 points, create an index
					// buffer using ushort type (2 bytes) otherwise int (4 bytes)
					if (vertexBuffer.Count < ushort.MaxValue)
					{
						ushort[] indices = new ushort[pl.PointCount];
						for (int k = 0; k < pl.PointCount; k++)
						{
							// The ushort cast keeps only the low 16 bits, which is why this branch
							// is taken only while the vertex count is below ushort.MaxValue.
							indices[k] = (ushort)pl[k];
						}

						// The size argument is a count of indices, not bytes; the Managed pool
						// lets Direct3D keep a system copy so the buffer survives a device reset.
						IndexBuffer ib = new IndexBuffer(typeof(ushort),
							pl.PointCount,
							device,
							Usage.WriteOnly,
							Pool.Managed);
						ib.SetData(indices, 0, LockFlags.None);
						ibList.Add(ib);

					}
					else
					{
						int[] indices = new int[pl.PointCount];
						for (int k = 0; k < pl.PointCount; k++)
						{
							indices[k] = pl[k];
						}
						IndexBuffer ib = new IndexBuffer(typeof(int),
							pl.PointCount,
							device,
							Usage.WriteOnly,
							Pool.Managed);
						ib.SetData(indices, 0, LockFlags.None);
						ibList.Add(ib);				
					}
				}
			}
			indexBuffer = new IndexBuffer[ibList.Count];
			ibList.CopyTo(indexBuffer);
		}

		/// <summary>
		/// Builds one line-strip buffer per PolyLine cell, holding its point indices in order.
		/// </summary>
		private void createLineStripIB()
		{
			primitiveType = PrimitiveType.LineStrip;
			indexBuffer = new IndexBuffer[cells.Count];			
			PolyLine ln;			

			for (int i = 0; i < cells.Count; i++)
			{
				ln = (PolyLine)cells[i];

				// vertex buffer has less than 65535 points, create an index
				// buffer using ushort type (2 bytes) otherwise int (4 bytes)
				if (vertexBuffer.Count < ushort.MaxValue)
				{
					ushort[] indices = new ushort[ln.PointCount];
					for (int j = 0; j < ln.PointCount; j++)
					{
						indices[j] = (ushort)ln[j];
					}

					indexBuffer[i] = new IndexBuffer(typeof(ushort),
						ln.PointCount,
						device,
						Usage.WriteOnly,
						Pool.Managed);
					indexBuffer[i].SetData(indices, 0, LockFlags.None);
				}
				else
				{
					int[] indices = new int[ln.PointCount];
					for (int j = 0; j < ln.PointCount; j++)
					{
						indices[j] = ln[j];
					}

					indexBuffer[i] = new IndexBuffer(typeof(int),
						ln.PointCount,
						device,
						Usage.WriteOnly,
						Pool.Managed);
					indexBuffer[i].SetData(indices, 0, LockFlags.None);
				}
			}					
		}

		/// <summary>
		/// Builds a single line-list buffer in which cell i fills slots 2i and 2i+1 with its V1 and
		/// V2.
		/// </summary>
		private void createLineListIB()
		{
			primitiveType = PrimitiveType.LineList;
			indexBuffer = new IndexBuffer[1];
			
			// vertex buffer has less than 65535 points, create an index
			// buffer using ushort type (2 bytes) otherwise int (4 bytes)
			if (vertexBuffer.Count < ushort.MaxValue)
			{
				indexBuffer[0] = new IndexBuffer(typeof(ushort),
					2 * cells.Count,
					device,
					Usage.WriteOnly,
					Pool.Managed);

				ushort[] indices = new ushort[2 * cells.Count];
				for (int i = 0; i < cells.Count; i++)
				{
					indices[2 * i] = (ushort)((Line)cells[i]).V1;
					indices[2 * i + 1] = (ushort)((Line)cells[i]).V2;
				}
				indexBuffer[0].SetData(indices, 0, LockFlags.None);
			}		
			else
			{
				indexBuffer[0] = new IndexBuffer(typeof(int),
					2 * cells.Count,
					device,
					Usage.WriteOnly,
					Pool.Managed);

				int[] indices = new int[2 * cells.Count];
				for (int i = 0; i < cells.Count; i++)
				{
					indices[2 * i] = ((Line)cells[i]).V1;
					indices[2 * i + 1] = ((Line)cells[i]).V2;
				}
				indexBuffer[0].SetData(indices, 0, LockFlags.None);				
			}
		}

		/// <summary>
		/// Builds one six-index strip buffer per tetrahedron, so all four faces come from one draw
		/// call.
		/// </summary>
		private void createTetrahedronIB()
		{
			primitiveType = PrimitiveType.TriangleStrip;
			indexBuffer = new IndexBuffer[cells.Count];
			
			for (int i = 0; i < cells.Count; i++)
			{
				Tetrahedron ts = (Tetrahedron)cells[i];

				// vertex buffer has less than 65535 points, create an index
				// buffer using ushort type (2 bytes) otherwise int (4 bytes)
				if (vertexBuffer.Count < ushort.MaxValue)
				{			
					indexBuffer[i] = new IndexBuffer(typeof(ushort),
						6,
						device,
						Usage.WriteOnly,
						Pool.Managed);

					ushort[] indices = new ushort[6];
					indices[0] = (ushort)ts.V1;
					indices[1] = (ushort)ts.V2;
					indices[2] = (ushort)ts.V3;
					indices[3] = (ushort)ts.V4;
					// Repeating V1 and V2 makes the last two strip triangles V3 V4 V1 and V4 V1
					// V2, which completes the four faces after V1 V2 V3 and V2 V3 V4.
					indices[4] = (ushort)ts.V1;
					indices[5] = (ushort)ts.V2;
					indexBuffer[i].SetData(indices, 0, LockFlags.None);		
				}
				else
				{
					indexBuffer[i] = new IndexBuffer(typeof(int),
						6,
						device,
						Usage.WriteOnly,
						Pool.Managed);
			
					int[] indices = new int[6];
					indices[0] = ts.V1;
					indices[1] = ts.V2;
					indices[2] = ts.V3;
					indices[3] = ts.V4;
					indices[4] = ts.V1;
					indices[5] = ts.V2;
					indexBuffer[i].SetData(indices, 0, LockFlags.None);
				}
			}
		}

		/// <summary>
		/// Builds one fan buffer per TriangleFan cell from its Points in order, so the first point
		/// becomes the vertex that every triangle shares.
		/// </summary>
		private void createTriangleFanIB()
		{
			primitiveType = PrimitiveType.TriangleFan;
			indexBuffer = new IndexBuffer[cells.Count];
			
			for (int i = 0; i < cells.Count; i++)
			{				
				TriangleFan tf = (TriangleFan)cells[i];
				int pointCount = tf.PointCount;

				// vertex buffer has less than 65535 points, create an index
				// buffer using ushort type (2 bytes) otherwise int (4 bytes)
				if (vertexBuffer.Count < ushort.MaxValue)
				{
					indexBuffer[i] = new IndexBuffer(typeof(ushort),
						pointCount,
						device,
						Usage.WriteOnly,
						Pool.Managed);

					ushort[] indices = new ushort[pointCount];
					
					for (int j = 0; j < indices.Length; j++)
					{
						indices[j] = (ushort)tf.Points[j];
					}
					
					indexBuffer[i].SetData(indices, 0, LockFlags.None);
				}
				else
				{
					indexBuffer[i] = new IndexBuffer(typeof(int),
						pointCount,
						device,
						Usage.WriteOnly,
						Pool.Managed);
			
					// In the 32-bit branch the point array is passed to SetData directly, without
					// a conversion loop.
					indexBuffer[i].SetData(tf.Points, 0, LockFlags.None);				
				}				
			}
		}

		/// <summary>
		/// Builds one strip buffer per TriangleStrip cell from its Points in order; as with fans,
		/// the 32-bit branch writes the array directly.
		/// </summary>
		private void createTriangleStripIB()
		{
			primitiveType = PrimitiveType.TriangleStrip;
			indexBuffer = new IndexBuffer[cells.Count];
			
			for (int i = 0; i < cells.Count; i++)
			{
				TriangleStrip ts = (TriangleStrip)cells[i];

				// vertex buffer has less than 65535 points, create an index
				// buffer using ushort type (2 bytes) otherwise int (4 bytes)
				if (vertexBuffer.Count < ushort.MaxValue)
				{
					indexBuffer[i] = new IndexBuffer(typeof(ushort),
						ts.PointCount,
						device,
						Usage.WriteOnly,
						Pool.Managed);

					ushort[] indices = new ushort[ts.PointCount];
					for (int j = 0; j < indices.Length; j++)
					{
						indices[j] = (ushort)ts.Points[j];
					}
					indexBuffer[i].SetData(indices, 0, LockFlags.None);		
				}
				else
				{
					indexBuffer[i] = new IndexBuffer(typeof(int),
						ts.PointCount,
						device,
						Usage.WriteOnly,
						Pool.Managed);
			
					indexBuffer[i].SetData(ts.Points, 0, LockFlags.None);				
				}
			}
		}

		/// <summary>
		/// Builds a single triangle-list buffer in which cell i fills slots 3i to 3i+2 with V1, V2
		/// and V3; for example, 2 triangles give 6 indices.
		/// </summary>
		private void createTriangleListIB()
		{
			primitiveType = PrimitiveType.TriangleList;
			indexBuffer = new IndexBuffer[1];

			// vertex buffer has less than 65535 points, create an index
			// buffer using ushort type (2 bytes) otherwise int (4 bytes)
			if (vertexBuffer.Count < ushort.MaxValue)
			{
				indexBuffer[0] = new IndexBuffer(typeof(ushort),
					3 * cells.Count,
					device,
					Usage.WriteOnly,
					Pool.Managed);

				ushort[] indices = new ushort[3 * cells.Count];
				for (int i = 0; i < cells.Count; i++)
				{
					indices[3 * i] = (ushort)((Triangle)cells[i]).V1;
					indices[3 * i + 1] = (ushort)((Triangle)cells[i]).V2;
					indices[3 * i + 2] = (ushort)((Triangle)cells[i]).V3;
				}
				indexBuffer[0].SetData(indices, 0, LockFlags.None);
			}
			else
			{
				indexBuffer[0] = new IndexBuffer(typeof(int),
					3 * cells.Count,
					device,
					Usage.WriteOnly,
					Pool.Managed);

				int[] indices = new int[3 * cells.Count];
				for (int i = 0; i < cells.Count; i++)
				{
					indices[3 * i] = ((Triangle)cells[i]).V1;
					indices[3 * i + 1] = ((Triangle)cells[i]).V2;
					indices[3 * i + 2] = ((Triangle)cells[i]).V3;
				}
				indexBuffer[0].SetData(indices, 0, LockFlags.None);
			}
		}


		#region IDisposable Members

		/// <summary>
		/// Disposes every buffer in the current array; Update calls this before each rebuild.
		/// </summary>
		public void Dispose()
		{
			if (indexBuffer == null)
			{
				return;
			}

			foreach (IndexBuffer ib in indexBuffer)
			{
				ib.Dispose();
			}
		}

		#endregion
	}
}
