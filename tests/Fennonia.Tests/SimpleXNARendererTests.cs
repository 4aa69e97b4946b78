/*
 * Runs the viewer module from a map whose MeshIndex output loops back into a frame source, then
 * watches its windows from the test thread. The checks cover which frames it pulls, its window
 * size and colour, its progress, its frame label, and that closing the viewer closes both windows.
 * MeshFrames gives one triangle per requested index and records each index, while NoMeshFrames
 * throws instead so the error can be followed out of the run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.DorbeVan.SimpleXNARenderer;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using Xunit;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>Gives a triangle per frame index on its input and records the indices it was asked for.</summary>
	public class MeshFrames : Module
	{
		/// <summary>
		/// Filled while the viewer pulls frames; the test reads it only after Execute has returned.
		/// </summary>
		public List<int> Indices = new List<int>();

		public MeshFrames()
		{
			AddInPort("Index", typeof(Integer));
			AddOutPort("UnstrGrid", typeof(UnstrGrid));
		}

		public override void Execute()
		{
			int index = (Integer)GetInput("Index");
			Indices.Add(index);
			UnstrGrid g = new UnstrGrid();
			// The second point moves out with the index, so each frame differs: index 2 puts it at
			// x = 3.
			g.Points = UniformDataArray.FromArray(new Point3D[] { new Point3D(0, 0, 0), new Point3D(1 + index, 0, 0), new Point3D(0, 1, 0) });
			g.AddCells("tris", UniformDataArray.FromArray(new Triangle[] { new Triangle(0, 1, 2) }));
			SetOutput("UnstrGrid", g);
		}
	}

	/// <summary>Fails to give the mesh of any frame.</summary>
	public class NoMeshFrames : MeshFrames
	{
		public override void Execute()
		{
			throw new FennoniaException(this, "The mesh cannot be read.");
		}
	}

	/// <summary>The XNA viewer (009) run from a map under Xvfb.</summary>
	public class SimpleXNARendererTests
	{
		/// <summary>
		/// Polls found up to 200 times, 50 ms apart, and gives its first non-null result; after
		/// about ten seconds it throws TimeoutException.
		/// </summary>
		static T WaitFor<T>(Func<T> found) where T : class
		{
			for (int i = 0; i < 200; i++)
			{
				try
				{
					T t = found();
					if (t != null)
						return t;
				}
				catch (InvalidOperationException)
				{
					// the forms collection changed while it was read
				}
				Thread.Sleep(50);
			}
			throw new TimeoutException();
		}

		static Form Open(string title)
		{
			// Only visible forms count, so a hidden or closed window reads as not open.
			return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible);
		}

		[Fact]
		public void TheViewerPullsItsFramesThenShowsThemUntilItsWindowIsClosed()
		{
			var map = MapRunner.Load("<map><module type='Jaldefen.Fennonia.Tests.MeshFrames' name='Frames'/>" +
				"<module type='Jaldefen.Fennonia.DorbeVan.SimpleXNARenderer.SimpleXNARenderer' name='Viewer'><config><Properties>" +
				"<MeshCount type='System.Int32'>3</MeshCount><Width type='System.Int32'>200</Width><Height type='System.Int32'>150</Height></Properties></config></module>" +
				"<connection from='Viewer' out='MeshIndex' to='Frames' in='Index'/><connection from='Frames' out='UnstrGrid' to='Viewer' in='UnstrGrid'/></map>");
			double progress = 0;
			map.GetModule("Viewer").ProgressInfoChanged += (s, e) => progress = Math.Max(progress, e.Fraction);
			// Execute returns once the frames are pulled while the windows stay open, so every
			// later check waits with WaitFor.
			new Runtime { Map = map }.Execute(1);

			// frame 0 for the view transform, then the frames 0..MeshCount-1
			Assert.Equal(new[] { 0, 0, 1, 2 }, ((MeshFrames)map.GetModule("Frames")).Indices);
			Form window = WaitFor(() => Open("Simple XNA Renderer"));
			var controls = (ControlsWindow)WaitFor(() => Open("Simple XNA Renderer Controls"));
			Assert.Equal(new Size(200, 150), window.ClientSize);
			Assert.Equal(Color.Black.ToArgb(), window.BackColor.ToArgb());
			// Progress keeps the largest fraction reported and must reach 1.
			WaitFor(() => progress == 1 ? window : null);

			WaitFor(() => controls.lFrame.Text == "1 / 3" ? window : null);
			// Setting CurrentMesh 2 from the test must show as 3 / 3, because the label counts
			// from 1.
			controls.ctrlProperty.CurrentMesh = 2;
			WaitFor(() => controls.lFrame.Text == "3 / 3" ? window : null);

			// Invoke runs Close on the window's own thread, because a form must be closed from the
			// thread that created it.
			window.Invoke(new MethodInvoker(window.Close));
			WaitFor(() => Open("Simple XNA Renderer") == null && Open("Simple XNA Renderer Controls") == null ? window : null);
		}

		[Fact]
		public void AnErrorWhileTheFramesArePulledEndsTheRunWithThatError()
		{
			var map = MapRunner.Load("<map><module type='Jaldefen.Fennonia.Tests.NoMeshFrames' name='Frames'/>" +
				"<module type='Jaldefen.Fennonia.DorbeVan.SimpleXNARenderer.SimpleXNARenderer' name='Viewer'/>" +
				"<connection from='Viewer' out='MeshIndex' to='Frames' in='Index'/><connection from='Frames' out='UnstrGrid' to='Viewer' in='UnstrGrid'/></map>");
			var run = System.Threading.Tasks.Task.Run(() => new Runtime { Map = map }.Execute(1));
			// Task.Wait wraps the module's exception in an AggregateException, whose inner
			// exception carries the message NoMeshFrames threw.
			Assert.Contains("The mesh cannot be read.", Assert.Throws<AggregateException>(() => run.Wait(20000)).InnerException.Message);
			// the windows opened before the error have no thread left to close them
			foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Text.StartsWith("Simple XNA Renderer")).ToList())
				form.Dispose();
		}
	}
}
