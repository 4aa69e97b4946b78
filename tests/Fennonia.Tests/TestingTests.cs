/*
 * Exercises the simulation and test modules by building map XML from string snippets, running it
 * through MapRunner or the RunMap program, and checking port outputs or pictures of module
 * windows. Four helper modules feed the maps. Two are fixed sources of a position and a small
 * image. One turns the WinForms cross-thread check on during a run and off when the simulation
 * ends. The last draws each visible open form into a bitmap kept in a static dictionary keyed by
 * window title, which the tests read under the same lock the probe writes with.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using Xunit;
using static Jaldefen.Fennonia.Tests.Programs;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>A fixed point of the plane, made for the tests.</summary>
	public class Vector2DSource : Module
	{
		/// <summary>
		/// Filled from the map's Properties config, as the Point helper writes it; Execute copies
		/// both into a new Vector2D on each run.
		/// </summary>
		public double X { get; set; }
		public double Y { get; set; }

		public Vector2DSource()
		{
			AddOutPort("Position", typeof(Vector2D));
		}

		public override void Execute()
		{
			SetOutput("Position", new Vector2D { X = X, Y = Y });
		}
	}

	/// <summary>A black image of Width x Height with one white pixel at (1, 1), made for the tests.</summary>
	public class ImageSource : Module
	{
		public int Width { get; set; } = 4;
		public int Height { get; set; } = 3;

		public ImageSource()
		{
			// Tests connect to this port by the name "Image", and UniformArray2RegGrid reads it as
			// its "Input array".
			AddOutPort("Image", typeof(UniformDataArray2D));
		}

		public override void Execute()
		{
			// Indexed [x, y] with x over Width, so the default image has 4 columns and 3 rows, the
			// size the grid test expects.
			var image = new UniformDataArray2D(typeof(ColorRGBA), Width, Height);
			for (int x = 0; x < Width; x++)
				for (int y = 0; y < Height; y++)
					image[x, y] = x == 1 && y == 1 ? new ColorRGBA(1f, 1f, 1f) : new ColorRGBA(0f, 0f, 0f);
			SetOutput("Image", image);
		}
	}

	/// <summary>Makes WinForms throw, while the map runs, when a window is used from a thread that is not its own (as under a debugger).</summary>
	public class CrossThreadCheck : Module
	{
		public CrossThreadCheck()
		{
			// The flag is static on Control and so holds for the whole process; resetting it when
			// the simulation ends keeps it from reaching later tests.
			SimulationEnding += delegate { Control.CheckForIllegalCrossThreadCalls = false; };
		}

		public override void Execute()
		{
			// Set on every run step, not once, so it holds while the other modules of the map
			// repaint.
			Control.CheckForIllegalCrossThreadCalls = true;
		}
	}

	/// <summary>Looks at the module windows while the map runs: their titles and a picture of them.</summary>
	public class FormsProbe : Module
	{
		/// <summary>
		/// Keyed by form.Text, so a later picture of a window with the same title replaces the
		/// earlier one; entries persist across tests.
		/// </summary>
		public static Dictionary<string, Bitmap> Seen = new Dictionary<string, Bitmap>();

		public FormsProbe()
		{
			// Execute never reads this input; it is here so a connection can place the probe at a
			// level after the module whose windows it must see.
			AddInPort("After", typeof(Scalar), false);
		}

		public override void Execute()
		{
			foreach (Form form in Application.OpenForms)
				if (form.Visible)
				{
					// Only the client area is drawn, so the bitmap holds what the module painted,
					// not the frame.
					var bitmap = new Bitmap(form.ClientSize.Width, form.ClientSize.Height);
					form.DrawToBitmap(bitmap, new Rectangle(Point.Empty, form.ClientSize));
					lock (Seen)
						Seen[form.Text] = bitmap;
				}
		}
	}

	/// <summary>The simulation and test modules (011), each run from a map; the windows under Xvfb.</summary>
	public class TestingTests
	{
		static string Source(string name, double number)
		{
			// Globals.nfi is passed to ToString so the number's text does not follow the current
			// culture.
			return "<module type='Jaldefen.Fennonia.Numerics.ScalarSource' name='" + name + "'><config number='" + number.ToString(Globals.nfi) + "' random='False'/></module>";
		}

		static string Point(string name, double x, double y)
		{
			return "<module type='Jaldefen.Fennonia.Tests.Vector2DSource' name='" + name + "'><config><Properties><X type='System.Double'>" + x.ToString(Globals.nfi) +
				"</X><Y type='System.Double'>" + y.ToString(Globals.nfi) + "</Y></Properties></config></module>";
		}

		/// <summary>Mean column and row of the pixels of the colour.</summary>
		static PointF Find(Bitmap bitmap, Func<Color, bool> colour)
		{
			// Assert.NotEmpty stops the test with a clear failure before Average would throw on an
			// empty list; pixels at (2, 3) and (4, 5) give (3, 4).
			var found = new List<Point>();
			for (int x = 0; x < bitmap.Width; x++)
				for (int y = 0; y < bitmap.Height; y++)
					if (colour(bitmap.GetPixel(x, y)))
						found.Add(new Point(x, y));
			Assert.NotEmpty(found);
			return new PointF((float)found.Average(p => p.X), (float)found.Average(p => p.Y));
		}

		[Fact]
		public void OscilationGivesTheDampedSpringAcceleration()
		{
			var map = MapRunner.Run("<map>" + Source("X", 2) + Source("V", 1) + "<module type='Jaldefen.Fennonia.Testing.Oscilation' name='O'/>" +
				"<connection from='X' out='Number' to='O' in='x'/><connection from='V' out='Number' to='O' in='v'/></map>");
			// For x = 2 and v = 1 the expected acceleration is -0.1 - 0.09 = -0.19, compared to 12
			// decimal places.
			Assert.Equal(-0.05 * 2 - 0.09, ((Scalar)MapRunner.Output(map, "O", "a")).Value, 12);
		}

		[Fact]
		public void PendulumShowsItsWindowDuringTheRunAndDrawsTheStoneAtThePosition()
		{
			// the pendulum loop of examples/pendulum.xml, two runs: x = 1, then 0.95; Look runs after the Pendulum
			var probe = MapRunner.Run(File.ReadAllText(Path.Combine(Root(), "examples", "pendulum.xml")).Replace("</map>",
				"<module type='Jaldefen.Fennonia.Numerics.ScalarAbsoluteValue' name='Abs'/><connection from='X' out='Subtraction' to='Abs' in='Arg'/>" + Look + "</map>"), 2);
			// The second argument of Run is the run count, so the Subtraction output holds the x
			// of the last run.
			Assert.Equal(0.95, ((Scalar)MapRunner.Output(probe, "X", "Subtraction")).Value, 6);
			Bitmap seen;
			// "PendulumPanel" is the window title the probe stored; a missing key throws and fails
			// the test.
			lock (FormsProbe.Seen)
				seen = FormsProbe.Seen["PendulumPanel"];
			// the stone (grey) is drawn at y/2 * (1 + x/3) for x = 0.95
			Assert.InRange(Find(seen, c => c.R == 96 && c.G == 96 && c.B == 96).Y - seen.Height / 2 * (1 + 0.95 / 3), -1.5, 1.5);
			// The window must be closed by the time Run returns.
			Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Text == "PendulumPanel");
		}

		/// <summary>The probe, one level below the module Abs.</summary>
		const string Look = "<module type='Jaldefen.Fennonia.Tests.FormsProbe' name='Look'/><connection from='Abs' out='Result' to='Look' in='After'/>";

		const string Gravity = "<module type='Jaldefen.Fennonia.Testing.GravityAcceleration' name='G'/>" +
			"<connection from='P1' out='Position' to='G' in='pos1'/><connection from='P2' out='Position' to='G' in='pos2'/>" +
			"<connection from='W1' out='Number' to='G' in='weight1'/><connection from='W2' out='Number' to='G' in='weight2'/>";

		[Fact]
		public void GravityAccelerationPullsTheBodiesTogether()
		{
			// distance 1, weights 1 and 2; the unconnected "oveckin" keeps its default 0.0001
			var map = MapRunner.Run("<map>" + Point("P1", 0.5, 0) + Point("P2", -0.5, 0) + Source("W1", 1) + Source("W2", 2) + Gravity + "</map>");
			var a1 = (Vector2D)MapRunner.Output(map, "G", "acceleration1");
			var a2 = (Vector2D)MapRunner.Output(map, "G", "acceleration2");
			// With the constant 0.0001 and distance 1, body 1 at x = 0.5 is pulled towards x =
			// -0.5 by 0.0001 * 2 = 0.0002, and body 2 the other way by 0.0001 * 1.
			Assert.Equal(-0.0002, a1.X, 12);
			Assert.Equal(0.0001, a2.X, 12);
			Assert.Equal(0.0, a1.Y);
		}

		[Fact]
		public void PositionRendererShowsItsWindowWithTheTwoPositions()
		{
			// S and Abs carry no data for the renderer; they only put the probe Look one level
			// after R, so it runs once R has drawn.
			var map = MapRunner.Run("<map>" + Point("P1", 0.5, 0) + Point("P2", -0.5, 0.5) +
				"<module type='Jaldefen.Fennonia.Testing.PositionRenderer' name='R'/>" + Source("S", 1) +
				"<module type='Jaldefen.Fennonia.Numerics.ScalarAbsoluteValue' name='Abs'/><connection from='S' out='Number' to='Abs' in='Arg'/>" + Look +
				"<connection from='P1' out='Position' to='R' in='pos1'/><connection from='P2' out='Position' to='R' in='pos2'/></map>");
			Bitmap seen;
			lock (FormsProbe.Seen)
				seen = FormsProbe.Seen["Position Renderer Window"];
			// Half the bitmap size, by integer division; the renderer maps a position (x, y) to
			// pixel (w * (1 + x), h * (1 - y)).
			int w = seen.Width / 2, h = seen.Height / 2;
			var blue = Find(seen, c => c.B > 200 && c.R < 50);
			var red = Find(seen, c => c.R > 200 && c.B < 50);
			// P1 at (0.5, 0) is looked for in blue at (1.5w, h), and P2 at (-0.5, 0.5) in red at
			// (0.5w, 0.5h), each within 1.5 pixels.
			Assert.InRange(blue.X - w * 1.5, -1.5, 1.5);
			Assert.InRange(blue.Y - h, -1.5, 1.5);
			Assert.InRange(red.X - w * 0.5, -1.5, 1.5);
			Assert.InRange(red.Y - h * 0.5, -1.5, 1.5);
			Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), f => f.Text == "Position Renderer Window");
		}

		/// <summary>Runs the map in RunMap.exe, whose module windows live on the thread of its forms host, with CrossThreadCheck.</summary>
		static void RunMapChecked(string map)
		{
			// A fresh directory per call, so runs of the map do not share files.
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "map.xml"), map.Replace("</map>", "<module type='Jaldefen.Fennonia.Tests.CrossThreadCheck' name='Check'/></map>"));
			// Runs the program on map.xml in that directory and returns its printed text.
			string output = Programs.RunMap("map.xml", dir);
			// The run must print "Waiting for forms" and no text containing "Exception", such as
			// one thrown by the cross-thread check.
			Assert.DoesNotContain("Exception", output);
			Assert.Contains("Waiting for forms", output);
			Directory.Delete(dir, true);
		}

		[Fact]
		public void PendulumRepaintsOnTheThreadOfItsWindowInRunMap()
		{
			// The replacement cuts the runs to 3 only if the example has exactly nruns="150" with
			// double quotes; otherwise all runs of the example take place.
			RunMapChecked(File.ReadAllText(Path.Combine(Root(), "examples", "pendulum.xml")).Replace("nruns=\"150\"", "nruns=\"3\""));
		}

		[Fact]
		public void PositionRendererRepaintsOnTheThreadOfItsWindowInRunMap()
		{
			RunMapChecked("<map nruns='3'>" + Point("P1", 0.5, 0) + Point("P2", -0.5, 0.5) + "<module type='Jaldefen.Fennonia.Testing.PositionRenderer' name='R'/>" +
				"<connection from='P1' out='Position' to='R' in='pos1'/><connection from='P2' out='Position' to='R' in='pos2'/></map>");
		}

		[Fact]
		public void RandomPoint2DGeneratorGivesPointsInTheUnitSquare()
		{
			var map = MapRunner.Run("<map><module type='Jaldefen.Fennonia.Testing.RandomPoint2DGenerator' name='R'><config><Properties><PointCount type='System.Int32'>5</PointCount></Properties></config></module></map>");
			var points = (UniformDataArray)MapRunner.Output(map, "R", "Points");
			Assert.Equal(typeof(Point2D), points.ElemType);
			Assert.Equal(5, points.Count);
			// Every point must lie in [0, 1) on both coordinates.
			Assert.All(points.Cast<IPoint>(), p => Assert.True(p[0] >= 0 && p[0] < 1 && p[1] >= 0 && p[1] < 1));
		}

		/// <summary>
		/// pos10 is the only 1; the next test expects it second in the mask's element order.
		/// </summary>
		const string Mask = "<module type='Jaldefen.Fennonia.Testing.ConvSource' name='M'>" +
			"<config pos00='0' pos01='0' pos02='0' pos10='1' pos11='0' pos12='0' pos20='0' pos21='0' pos22='0'/></module>";

		[Fact]
		public void ConvSourceGivesTheMaskOfItsConfiguration()
		{
			var mask = (UniformDataArray2D)MapRunner.Output(MapRunner.Run("<map>" + Mask + "</map>"), "M", "Mask");
			Assert.Equal(new double[] { 0, 1, 0, 0, 0, 0, 0, 0, 0 }, mask.Cast<Scalar>().Select(s => s.Value));
		}

		[Fact]
		public void ConvSourceSetupEditsTheMask()
		{
			var map = MapRunner.Load("<map><module type='Jaldefen.Fennonia.Testing.ConvSource' name='M'/></map>");
			var setup = map.GetModule("M").InvokeSetup();
			// Controls 4 and 5 are the text boxes that end in mask[1, 1] and mask[1, 2]; a
			// non-number makes OnOkClick return false, and valid numbers make it return true.
			setup.Controls[4].Text = "abc";
			Assert.False(setup.OnOkClick());
			setup.Controls[4].Text = "2.5";
			setup.Controls[5].Text = "-1";
			Assert.True(setup.OnOkClick());
			// The settings take effect only when the map runs, so one run happens before the
			// output is read.
			new Runtime { Map = map }.Execute(1);
			var mask = (UniformDataArray2D)MapRunner.Output(map, "M", "Mask");
			Assert.Equal(2.5, ((Scalar)mask[1, 1]).Value);
			Assert.Equal(-1.0, ((Scalar)mask[1, 2]).Value);
		}

		const string Image = "<module type='Jaldefen.Fennonia.Tests.ImageSource' name='I'/>" +
			"<module type='Jaldefen.Fennonia.Testing.UniformArray2RegGrid' name='G'><config><Properties><AttrName type='System.String'>ColorRGBA</AttrName></Properties></config></module>" +
			"<connection from='I' out='Image' to='G' in='Input array'/>";

		[Fact]
		public void UniformArray2RegGridMakesAGridOfTheArraySize()
		{
			var grid = (RegGrid2D)MapRunner.Output(MapRunner.Run("<map>" + Image + "</map>"), "G", "Output grid");
			Assert.Equal(4, grid.Width);
			Assert.Equal(3, grid.Height);
			Assert.Equal(255, ((ColorRGBA)grid.GetCellAttrs("ColorRGBA")[1, 1]).Red);
		}

		[Fact]
		public void ConvolutionAppliesTheMask()
		{
			// the mask takes each pixel from the one above it: the white pixel moves from (1, 1) to (1, 2)
			var result = (RegGrid2D)MapRunner.Output(MapRunner.Run("<map>" + Image + Mask + "<module type='Examples.Convolution' name='C'/>" +
				"<connection from='M' out='Mask' to='C' in='Mask'/><connection from='G' out='Output grid' to='C' in='Image'/></map>"), "C", "Result");
			var pixels = result.GetCellAttrs("ColorRGBA");
			// The result keeps the image size, 4 by 3.
			Assert.Equal(new[] { 4, 3 }, pixels.Lengths);
			Assert.Equal(255, ((ColorRGBA)pixels[1, 2]).Green);
			// Exactly one pixel stays coloured after the shift.
			Assert.Equal(1, pixels.Cast<ColorRGBA>().Count(c => c.Green > 0));
		}

		static string Stack(params Color[] colours)
		{
			// Writes one 4 x 2 bitmap per colour as slice1.bmp, slice2.bmp and so on, and returns
			// a loader module whose Prefix, Suffix and index range name exactly those files.
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			for (int i = 0; i < colours.Length; i++)
				using (var bmp = new Bitmap(4, 2))
				{
					for (int x = 0; x < 4; x++)
						for (int y = 0; y < 2; y++)
							bmp.SetPixel(x, y, Color.FromArgb(colours[i].R, colours[i].G + 10 * x, colours[i].B));
					bmp.Save(Path.Combine(dir, "slice" + (i + 1) + ".bmp"), System.Drawing.Imaging.ImageFormat.Bmp);
				}
			return "<module type='Jaldefen.Fennonia.Testing.VolumeImageLoader' name='L'><config><Properties><StartIndex type='System.Int32'>1</StartIndex>" +
				"<EndIndex type='System.Int32'>" + colours.Length + "</EndIndex><Prefix type='System.String'>" + Path.Combine(dir, "slice") + "</Prefix>" +
				"<Suffix type='System.String'>.bmp</Suffix><DataType type='System.String'>G</DataType></Properties></config></module>";
		}

		[Fact]
		public void VolumeImageLoaderStacksTheImagesAndReportsItsProgress()
		{
			var map = MapRunner.Load("<map>" + Stack(Color.FromArgb(0, 0, 0), Color.FromArgb(0, 100, 0)) + "</map>");
			var progress = new List<double>();
			map.GetModule("L").ProgressInfoChanged += (s, e) => progress.Add(e.Fraction);
			new Runtime { Map = map }.Execute(1);
			var volume = (FennoniaArray)MapRunner.Output(map, "L", "VolumeArray");
			// Lengths are columns, rows and slices: 4, 2 and 2.
			Assert.Equal(new[] { 4, 2, 2 }, volume.Lengths);
			// volume[3, 1, 1] is column 3 of the second slice, green 100 + 30 = 130, read as 130 /
			// 255.
			Assert.Equal(130 / 255.0, ((Scalar)volume[3, 1, 1]).Value, 12);
			// For two slices the progress fractions expected are 0 and 0.5.
			Assert.Equal(new[] { 0, 0.5 }, progress);
		}

		[Fact]
		public void ArrayDownsamplerAveragesAlongTheSelectedDimension()
		{
			var map = MapRunner.Run("<map>" + Stack(Color.FromArgb(0, 0, 0)) +
				"<module type='Jaldefen.Fennonia.Testing.ArrayDownsampler' name='D'><config><Properties><DownsampleFactor type='System.Int32'>2</DownsampleFactor></Properties></config></module>" +
				"<connection from='L' out='VolumeArray' to='D' in='Input array'/></map>");
			var output = (FennoniaArray)MapRunner.Output(map, "D", "Output array");
			// Only the first length is halved, 4 to 2; rows and slices keep 2 and 1.
			Assert.Equal(new[] { 2, 2, 1 }, output.Lengths);
			// green 20 and 30 at x = 2, 3
			Assert.Equal(25 / 255.0, ((Scalar)output[1, 0, 0]).Value, 6);
		}
	}
}
