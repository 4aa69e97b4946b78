using System;
using System.ComponentModel;
using System.Threading;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Module that generates triangle mesh with funny waves. Generating is done in background thread
	/// in time the same module is executed. Module output is swapped the first time it is executed
	/// after update generation is finished.
	/// </summary>
	[ModuleInfo("Sam Sample", "Test module. Generates triangle mesh that is changing in real time.")]
	[PortInfo("outTriangleMesh", "Resulting triangle mesh.")]
	public class TestModuleFunnyFunction : Module
	{
		#region Fields
		private BackgroundWorker backgroundWorker;
		private bool swap;
		private TriangleMesh triangleMesh;
		private TriangleMesh tmpTriangleMesh;
		private TriangleMesh tmpTriangleMesh1;
		private TriangleMesh tmpTriangleMesh2;

		private int lastTime;
		private float[,] lastValues;

		private int updateDelay;
		private int gridSize;
		#endregion
		#region Properties
		/// <summary>
		/// Property containing delay between updates in milisecond.
		/// </summary>
		public int UpdateDelay
		{
			get { return updateDelay; }
			set { updateDelay = value; }
		}
		/// <summary>
		/// Property containing dimensions of grid.
		/// </summary>
		public int GridSize
		{
			get { return gridSize; }
			// Reallocates the height history and both mesh buffers, because their sizes all derive
			// from GridSize.
			set { gridSize = value; ResetLastValues(); }
		}
		#endregion

		private System.Random random = new System.Random();

		/// <summary>
		/// Create instance of TestModuleFunnyFunction class.
		/// </summary>
		public TestModuleFunnyFunction()
		{
			// params
			gridSize = 40;
			updateDelay = 150;
			// ports
			AddOutPort("outTriangleMesh", typeof(TriangleMesh));
			// events
			SimulationStarted += new Module.SimulationStartedEventHandler(TestModuleFunnyFunction_SimulationStarted);

			// Each RunWorkerAsync runs DoWork on a pool thread; only one run can be active at a
			// time.
			backgroundWorker = new BackgroundWorker();
			backgroundWorker.WorkerSupportsCancellation = false;
			backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);

			lastTime = Environment.TickCount;
		}
		/// <summary>
		/// Fills the mesh buffer that Execute did not just publish; SimulationStarted filled buffer
		/// 1 and set swap, so this run fills buffer 2, the next buffer 1, and so on.
		/// </summary>
		private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			if (swap)
				tmpTriangleMesh = UpdateFunnyFunction(tmpTriangleMesh2);
			else
				tmpTriangleMesh = UpdateFunnyFunction(tmpTriangleMesh1);
			swap = !swap;
		}
		private void TestModuleFunnyFunction_SimulationStarted(object source)
		{
			// Buffers must be sized to the current GridSize before the first update writes into
			// them.
			ResetLastValues();
			tmpTriangleMesh = UpdateFunnyFunction(tmpTriangleMesh1);
			swap = true;
		}

		/// <summary>
		/// Method that is called every time module is to do its computations.
		/// Grid is generated in background thread.
		/// </summary>
		public override void Execute()
		{
			// A null mesh forces the first publish regardless of the delay; the int TickCount
			// difference stays correct across wrap-around because the subtraction is unchecked.
			if (triangleMesh == null || Environment.TickCount - lastTime > updateDelay)
			{
				lastTime = Environment.TickCount;
				// previous computation might be still working
				while (backgroundWorker.IsBusy)
					Thread.Sleep(0);
				// set output, Execute had not been called between the two threads run
				triangleMesh = tmpTriangleMesh;
				SetOutput("outTriangleMesh", triangleMesh, false);
				// start new
				backgroundWorker.RunWorkerAsync();
			}
			else
			{
				SetOutput("outTriangleMesh", triangleMesh);
			}
		}

		private void ResetLastValues()
		{
			lastValues = new float[GridSize, GridSize];
			for (int i = 0; i < GridSize; i++)
			{
				for (int j = 0; j < GridSize; j++)
					lastValues[i, j] = 0;
			}
			tmpTriangleMesh1 = new TriangleMesh();
			// For GridSize 40: 1600 points and 2 * 39 * 39 = 3042 triangles, two per grid cell.
			tmpTriangleMesh1.Points = new UniformDataArray(typeof(Point3D), GridSize * GridSize);
			tmpTriangleMesh1.AddPointAttrs("ColorRGBA", new UniformDataArray(typeof(ColorRGBA), tmpTriangleMesh1.Points.Count));
			tmpTriangleMesh1.AddCells("Triangle", new UniformDataArray(typeof(Triangle), 2 * (GridSize - 1) * (GridSize - 1)));
			tmpTriangleMesh2 = new TriangleMesh();
			tmpTriangleMesh2.Points = new UniformDataArray(typeof(Point3D), GridSize * GridSize);
			tmpTriangleMesh2.AddPointAttrs("ColorRGBA", new UniformDataArray(typeof(ColorRGBA), tmpTriangleMesh2.Points.Count));
			tmpTriangleMesh2.AddCells("Triangle", new UniformDataArray(typeof(Triangle), 2 * (GridSize - 1) * (GridSize - 1)));
		}

		/// <summary>
		/// Method that recalculates position of points, colors of points etc to create funny waving.
		/// </summary>
		/// <param name="triangleMesh">Triangle mesh to be updated.</param>
		/// <returns>Updated triangle mesh.</returns>
		private TriangleMesh UpdateFunnyFunction(TriangleMesh triangleMesh)
		{
			// compute new height (last line is not computed)
			for (int r = GridSize - 1; r > 0; r--)
			{
				// Rows are shifted from the bottom up so row r-1 is copied before it is
				// overwritten; the oldest row is dropped.
				for (int c = 0; c < GridSize; c++)
					lastValues[r, c] = lastValues[r - 1, c];
			}
			// Yields the worker's time slice between phases so the render thread is not starved.
			Thread.Sleep(0);

			float phase = (float)random.NextDouble();
			float frequency = (float)random.NextDouble();
			for (int c = 0; c < GridSize; c++)
			{
				// The new front row is 0.6 times the previous front row plus a cosine of amplitude
				// 0.08. At frequency 1 the row spans 16π, which is eight periods. Requires
				// GridSize of at least 2.
				lastValues[0, c] = 4 * (0.15f * lastValues[1, c] + (float)Math.Cos(phase * Math.PI + frequency * 16 * Math.PI / GridSize * c) / 50);
				// Values beyond ±1 are pulled back by 0.1 rather than clamped, so they can stay
				// slightly outside the range.
				if (lastValues[0, c] > 1.0f)
					lastValues[0, c] -= 0.1f;
				if (lastValues[0, c] < -1.0f)
					lastValues[0, c] += 0.1f;
			}
			Thread.Sleep(0);

			UniformDataArray points = triangleMesh.Points;
			for (int r = 0; r < GridSize; r++)
			{
				for (int c = 0; c < GridSize; c++)
					points[r * GridSize + c] = new Point3D(2 * (r - GridSize / 2) / (float)GridSize, lastValues[r, c],
						2 * (c - GridSize / 2) / (float)GridSize);
				Thread.Sleep(0);
			}

			UniformDataArray colors = triangleMesh.GetPointAttrs("ColorRGBA");
			for (int i = 0; i < points.Count; i++)
			{
				Point3D point = (Point3D)points[i];
				// X and Z map to red and blue in [0, 1). Height is scaled by 4 into green, so a
				// height of 0 gives 0.5. Alpha is fixed at one half.
				colors[i] = new ColorRGBA(
					(float)(point.X + 1) / 2,
					(float)(4 * point.Y + 1) / 2,
					(float)(point.Z + 1) / 2,
					(float)0.5);
			}
			Thread.Sleep(0);

			UniformDataArray triangles = triangleMesh.GetCells("Triangle");
			for (int r = 0; r < GridSize - 1; r++)
			{
				for (int c = 0; c < GridSize - 1; c++)
				{
					// Two triangles per cell share the diagonal from (r, c) to (r+1, c+1); cell
					// (r, c) owns slots 2c and 2c+1 of row r's 2 * (GridSize - 1) slots.
					triangles[r * 2 * (GridSize - 1) + 2 * c] = new Triangle(r * GridSize + c, (r + 1) * GridSize + c + 1, (r + 1) * GridSize + c);
					triangles[r * 2 * (GridSize - 1) + 2 * c + 1] = new Triangle(r * GridSize + c, r * GridSize + c + 1, (r + 1) * GridSize + c + 1);
				}
				Thread.Sleep(0);
			}
			return triangleMesh;
		}
	}
}
