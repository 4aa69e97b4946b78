/*
 * Drives Fennonia compression modules through XML module maps run by MapRunner and checks their
 * outputs against values worked out from known test shapes. AnimationSource builds those shapes: a
 * unit sphere of 18 points and 32 triangles, or an open 4 x 4 grid of 18 triangles, whose frames
 * are moved or waved by its settings. The helpers Module, P, Link and Source assemble the map XML,
 * and Out, Value and Points read results back from a finished map. Other tests call the codecs
 * (ArithCoder, HuffmanCoder, DirectCoder, DeflateCoder, UniformQuantizer, Edgebreaker, PCA)
 * directly on streams, encoding and then decoding in the same order. RunLines reruns a map after
 * each program line, and the PES tests read their results from the shared Globals.experimentLog
 * under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Jaldefen.Fennonia.Compression;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using Xunit;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>
	/// A small animation made for the tests: frames of a closed sphere (18 points, 32 triangles) or of an open
	/// 4 x 4 grid, each frame moved by Move * frame along (1, 0.5, 0) and waved by Wave along z.
	/// </summary>
	public class AnimationSource : Module
	{
		/// <summary>
		/// With the default of two frames, First is frame 0 and Last is frame 1; with one frame
		/// both ports carry frame 0.
		/// </summary>
		public int Frames { get; set; } = 2;
		public bool Open { get; set; }
		/// <summary>
		/// Per-frame shift: frame f is moved by (Move * f, Move * f / 2, 0), so Move 0.2 moves
		/// frame 1 by (0.2, 0.1, 0), a length of 0.2 * sqrt(1.25).
		/// </summary>
		public double Move { get; set; }
		/// <summary>
		/// Amplitude of the z wave Wave * sin(f + 3x); at 0 the frames differ only by Move.
		/// </summary>
		public double Wave { get; set; }

		/// <summary>
		/// The port names given here are the names the maps below use in their connections and in
		/// Out.
		/// </summary>
		public AnimationSource()
		{
			AddOutPort("Animation", typeof(UniformDataArray));
			AddOutPort("First", typeof(TriangleMesh));
			AddOutPort("Last", typeof(TriangleMesh));
		}

		/// <summary>The points and triangles of the sphere (octahedron split once) or of the grid.</summary>
		public static void Shape(bool open, out List<double[]> points, out List<int[]> triangles)
		{
			points = new List<double[]>();
			triangles = new List<int[]>();
			// The grid puts point i at (i % 4, i / 4, 0) and splits each of the 3 x 3 unit squares
			// into two triangles; for a = 0 these are (0, 1, 5) and (0, 5, 4).
			if (open)
			{
				for (int i = 0; i < 16; i++)
					points.Add(new double[] { i % 4, i / 4, 0 });
				for (int i = 0; i < 3; i++)
					for (int j = 0; j < 3; j++)
					{
						int a = i * 4 + j;
						triangles.Add(new[] { a, a + 1, a + 5 });
						triangles.Add(new[] { a, a + 5, a + 4 });
					}
				return;
			}
			// The six octahedron corners are the unit axis points: k = 0 and 1 are +x and -x, 2
			// and 3 are +y and -y, 4 and 5 are +z and -z.
			for (int k = 0; k < 6; k++)
				points.Add(new double[] { k == 0 ? 1 : k == 1 ? -1 : 0, k == 2 ? 1 : k == 3 ? -1 : 0, k == 4 ? 1 : k == 5 ? -1 : 0 });
			// Maps an edge key to the index of its midpoint, so that the two faces sharing an edge
			// reuse one midpoint and the mesh stays closed: 12 edges add 12 points to the 6
			// corners, 18 in all.
			var mids = new Dictionary<long, int>();
			// The lambda works on this copy of the reference because C# does not let a lambda use
			// an out parameter; both names refer to the same list.
			var pts = points;
			Func<int, int, int> mid = (a, b) =>
			{
				// The smaller index goes first, so (a, b) and (b, a) give the same key; min * 100
				// + max stays unique while indices are below 100, and this shape has at most 18.
				long key = Math.Min(a, b) * 100L + Math.Max(a, b);
				if (!mids.ContainsKey(key))
				{
					// The sum of the two corners is scaled to unit length, which puts every
					// midpoint on the unit sphere; for corners 0 and 2 it is (1, 1, 0) / sqrt(2).
					double[] m = { pts[a][0] + pts[b][0], pts[a][1] + pts[b][1], pts[a][2] + pts[b][2] };
					double l = Math.Sqrt(m.Sum(c => c * c));
					pts.Add(m.Select(c => c / l).ToArray());
					mids[key] = pts.Count - 1;
				}
				return mids[key];
			};
			// Each face lists its corners in a consistent winding; the upper four use corner 4
			// (+z) and the lower four corner 5 (-z).
			int[][] faces = { new[] { 0, 2, 4 }, new[] { 2, 1, 4 }, new[] { 1, 3, 4 }, new[] { 3, 0, 4 }, new[] { 2, 0, 5 }, new[] { 1, 2, 5 }, new[] { 3, 1, 5 }, new[] { 0, 3, 5 } };
			foreach (int[] f in faces)
			{
				// Each face becomes four: one at each corner and the middle one made of the three
				// midpoints, so 8 faces give 32 triangles.
				int ab = mid(f[0], f[1]), bc = mid(f[1], f[2]), ca = mid(f[2], f[0]);
				triangles.AddRange(new[] { new[] { f[0], ab, ca }, new[] { ab, f[1], bc }, new[] { ca, bc, f[2] }, new[] { ab, bc, ca } });
			}
		}

		public TriangleMesh Frame(int f)
		{
			List<double[]> points;
			List<int[]> triangles;
			// The shape is rebuilt for each frame, so every frame has the same point order and
			// triangles and only the positions differ.
			Shape(Open, out points, out triangles);
			var mesh = new TriangleMesh();
			// Worked example: with Move 0.2 and Wave 0, point (1, 0, 0) of frame 1 becomes (1.2,
			// 0.1, 0); a Wave only changes z, by an amount that depends on x and on the frame.
			mesh.Points = UniformDataArray.FromArray(points.Select(p => new Point3D(p[0] + Move * f, p[1] + Move * f / 2, p[2] + Wave * Math.Sin(f + 3 * p[0]))).ToArray());
			mesh.AddCells("triangles", UniformDataArray.FromArray(triangles.Select(t => new Triangle(t[0], t[1], t[2])).ToArray()));
			return mesh;
		}

		public override void Execute()
		{
			bool same = IsAllUserSettingsSame(); // the frames follow from the settings alone
			SetOutput("Animation", UniformDataArray.FromArray(Enumerable.Range(0, Frames).Select(Frame).ToArray()), same);
			SetOutput("First", Frame(0), same);
			// Frames - 1 is the index of the last frame that the Animation output holds.
			SetOutput("Last", Frame(Frames - 1), same);
		}
	}

	/// <summary>A grey palette made for the tests: 0 is black, 1 is white.</summary>
	public class GreyPalette : Module
	{
		public GreyPalette()
		{
			AddInPort("Value", typeof(Scalar));
			AddOutPort("Color", typeof(ColorRGBA));
		}

		public override void Execute()
		{
			// The input value becomes all three channels alike; the colour test below expects Red
			// 0 from value 0 and Red 255 from the second frame.
			float v = (float)((Scalar)GetInput("Value")).Value;
			SetOutput("Color", new ColorRGBA(v, v, v));
		}
	}

	/// <summary>The compression modules (006), each run from a map, and the codecs they rest on.</summary>
	public class CompressionTests
	{
		/// <summary>
		/// A type containing a dot is taken relative to Jaldefen.Fennonia, any other relative to
		/// its Compression namespace: "Tests.AnimationSource" becomes
		/// Jaldefen.Fennonia.Tests.AnimationSource and "PES" becomes
		/// Jaldefen.Fennonia.Compression.PES.
		/// </summary>
		static string Module(string type, string name, string properties = "")
		{
			string ns = type.Contains(".") ? "Jaldefen.Fennonia." : "Jaldefen.Fennonia.Compression.";
			return "<module type='" + ns + type + "' name='" + name + "'><config><Properties>" + properties + "</Properties></config></module>";
		}

		static string P(string name, object value)
		{
			// Writes the CLR type name of the value into the element, so that a bool, int, double
			// or string setting is typed as such in the map.
			string type = value is bool ? "System.Boolean" : value is int ? "System.Int32" : value is double ? "System.Double" : value is string ? "System.String" : value.GetType().FullName;
			// The invariant culture keeps 0.5 as "0.5" whatever the machine's culture is; a bool
			// is written as "True" or "False".
			return "<" + name + " type='" + type + "'>" + Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture) + "</" + name + ">";
		}

		static string Link(string from, string outPort, string to, string inPort)
		{
			return "<connection from='" + from + "' out='" + outPort + "' to='" + to + "' in='" + inPort + "'/>";
		}

		/// <summary>
		/// The module is always named "Source", so the links and reads in the tests refer to it by
		/// that name.
		/// </summary>
		static string Source(int frames, bool open = false, double move = 0, double wave = 0)
		{
			return Module("Tests.AnimationSource", "Source", P("Frames", frames) + P("Open", open) + P("Move", move) + P("Wave", wave));
		}

		/// <summary>
		/// Casts the port value to the type asked for; a value of another type makes the cast
		/// throw.
		/// </summary>
		static T Out<T>(ModuleMap map, string module, string port)
		{
			return (T)MapRunner.Output(map, module, port);
		}

		static double Value(ModuleMap map, string module, string port)
		{
			return Out<Scalar>(map, module, port).Value;
		}

		/// <summary>
		/// Each frame is read as an UnstrGrid whose point array holds Point3D values.
		/// </summary>
		static Point3D[] Points(IDataObject frame)
		{
			return (Point3D[])((UnstrGrid)frame).Points.Array;
		}

		/// <summary>
		/// Compares two animations frame by frame: the distance of each pair of points must lie
		/// within the tolerance and the triangles must match in the same order.
		/// </summary>
		static void AssertSameAnimation(UniformDataArray expected, UniformDataArray actual, double tolerance = 0)
		{
			Assert.Equal(expected.Count, actual.Count);
			for (int f = 0; f < expected.Count; f++)
			{
				// Zip pairs the points by index, so this holds only where both frames keep the
				// same point order.
				Assert.All(Points(expected[f]).Zip(Points(actual[f]), (a, b) => (a - b).Abs()), d => Assert.InRange(d, 0, tolerance));
				Func<IDataObject, IEnumerable<string>> tris = g => ((UnstrGrid)g).GetCells(typeof(Triangle))[0].Cast<Triangle>().Select(t => t.ToString());
				Assert.Equal(tris(expected[f]), tris(actual[f]));
			}
		}

		#region Files

		/// <summary>
		/// Saves the three frames of a moved and waved sphere through one saver module, loads the
		/// file in a second map, and compares the loaded animation with the source.
		/// </summary>
		void AssertSavedFileLoadsBack(string saver, string saverProperties, string loader, double tolerance)
		{
			string file = Path.GetTempFileName();
			// The saver map needs only the source and the saver; the loader runs in a separate map
			// that has no source at all.
			var saved = MapRunner.Run("<map>" + Source(3, false, 0.2, 0.1) + Module(saver, "Saver", P("FileName", file) + saverProperties) +
				Link("Source", "Animation", "Saver", "Animation") + "</map>");
			var loaded = MapRunner.Run("<map>" + Module(loader, "Loader", P("FileName", file)) + "</map>");
			AssertSameAnimation(Out<UniformDataArray>(saved, "Source", "Animation"), Out<UniformDataArray>(loaded, "Loader", "Animation"), tolerance);
			File.Delete(file);
		}

		[Fact]
		public void VrmlSavedAnimationLoadsBackEqual()
		{
			AssertSavedFileLoadsBack("AnimationVRMLSaver", P("Optimize", false), "AnimationVRMLLoader", 0);
		}

		/// <summary>
		/// One triangle over three points, written with one value per line and trailing commas.
		/// </summary>
		const string VrmlPoints = "coord Coordinate { point [\n0 0 0,\n1 0 0,\n0 1 0,\n]\n}\ncoordIndex [\n0,1,2,-1,\n]\n";
		/// <summary>
		/// Two key frames of three points each: the first three lie at z = 0 and the next three at
		/// z = 1.
		/// </summary>
		const string VrmlKeyValue = "keyValue [\n0 0 0,\n1 0 0,\n0 1 0,\n0 0 1,\n1 0 1,\n0 1 1,\n]\n}\n";

		/// <summary>
		/// The cases are arrays written on one line (a single frame), a coordinate interpolator
		/// (two frames), and a normal interpolator placed before the coordinate interpolator (also
		/// two frames).
		/// </summary>
		[Theory]
		[InlineData("coord Coordinate { point [ 0 0 0, 1 0 0, 0 1 0 ] }\ncoordIndex [ 0, 1, 2, -1 ]\n", 1)]
		[InlineData(VrmlPoints + "DEF ci CoordinateInterpolator {\nkey [ 0 1 ]\n" + VrmlKeyValue, 2)]
		[InlineData(VrmlPoints + "DEF ni NormalInterpolator {\nkey [\n0\n1\n]\nkeyValue [\n0 0 1,\n0 0 1,\n0 0 1,\n0 0 1,\n0 0 1,\n0 0 1,\n]\n}\n" +
			"DEF ci CoordinateInterpolator {\nkey [\n0\n1\n]\n" + VrmlKeyValue, 2)]
		public void VrmlLoaderReadsArraysOnOneLineAndNormalsBeforeCoordinates(string shape, int frames)
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "#VRML V2.0 utf8\nShape {\ngeometry IndexedFaceSet {\n" + shape + "}\n}\n");
			var loaded = Out<UniformDataArray>(MapRunner.Run("<map>" + Module("AnimationVRMLLoader", "Loader", P("FileName", file)) + "</map>"), "Loader", "Animation");
			File.Delete(file);
			Assert.Equal(frames, loaded.Count);
			for (int f = 0; f < frames; f++)
			{
				// Frame f is expected to be the base triangle lifted to z = f, compared as
				// strings.
				Assert.Equal(new[] { new Point3D(0, 0, f), new Point3D(1, 0, f), new Point3D(0, 1, f) }.Select(p => p.ToString()), Points(loaded[f]).Select(p => p.ToString()));
				Assert.Equal("0 1 2", string.Join(" ", ((UnstrGrid)loaded[f]).GetCells(typeof(Triangle))[0].Cast<Triangle>().Select(t => t.V1 + " " + t.V2 + " " + t.V3)));
			}
		}

		[Fact]
		public void BinarySavedAnimationLoadsBackEqualInFloats()
		{
			// A tolerance of 1e-6 lets the loaded values differ from the source by the rounding of
			// a float.
			AssertSavedFileLoadsBack("AnimationBinarySaver", P("IncludeNormals", false), "AnimationBinaryLoader", 1e-6);
		}

		#endregion

		#region CODDYAC

		[Fact]
		public void CoddyacFileDecompressesToTheCompressorsReconstruction()
		{
			string file = Path.GetTempFileName();
			// The compressor writes the file and hands its own reconstruction to the MSE module,
			// so this error is measured between the source and what the compressor rebuilt.
			var compressed = MapRunner.Run("<map>" + Source(6, false, 0.05, 0.1) +
				Module("CompressorCoddyac", "Compressor", P("FileName", file) + P("BaseSize", 6) + P("QuantizationBits", 8.0)) +
				Module("AnimationComparerMSE", "MSE") + Link("Source", "Animation", "Compressor", "AnimationIn") +
				Link("Source", "Animation", "MSE", "AnimationA") + Link("Compressor", "AnimationOut", "MSE", "AnimationB") + "</map>");
			// This map decompresses the same file and compares the result with the same source
			// passed through DummyCompressor.
			var decompressed = MapRunner.Run("<map>" + Source(6, false, 0.05, 0.1) + Module("DummyCompressor", "Renumber") +
				Module("DecompressorCoddyac", "Decompressor", P("FileName", file)) + Module("AnimationComparerMSE", "MSE") +
				Link("Source", "Animation", "Renumber", "InAnimation") + Link("Renumber", "OutAnimation", "MSE", "AnimationA") +
				Link("Decompressor", "Animation", "MSE", "AnimationB") + "</map>");
			double error = Value(compressed, "MSE", "MSE");
			Assert.InRange(error, 1e-6, 0.01);
			// The two errors agreeing to 9 digits checks that the decompressor rebuilds what the
			// compressor reconstructed.
			Assert.Equal(error, Value(decompressed, "MSE", "MSE"), 9);
			// Expected value: the file size in bits over 18 points times 6 frames; a file of 540
			// bytes would give 8 * 540 / 108 = 40.
			Assert.Equal(8.0 * new FileInfo(file).Length / (18 * 6), Value(compressed, "Compressor", "bpfv"), 9);
			File.Delete(file);
		}

		[Fact]
		public void DummyCompressorRenumbersPointsAndTrianglesTogether()
		{
			// Two frames of the open grid, moved and waved, so that the points are distinct and
			// any renumbering shows.
			var map = MapRunner.Run("<map>" + Source(2, true, 0.3, 0.2) + Module("DummyCompressor", "Renumber") +
				Link("Source", "Animation", "Renumber", "InAnimation") + "</map>");
			var input = Out<UniformDataArray>(map, "Source", "Animation");
			var output = Out<UniformDataArray>(map, "Renumber", "OutAnimation");
			for (int f = 0; f < 2; f++)
			{
				// A triangle is written as its three point coordinates sorted, and the triangles
				// are then sorted, so this matches any order of points or triangles that keeps the
				// same surface.
				Func<IDataObject, IEnumerable<string>> surface = g => ((UnstrGrid)g).GetCells(typeof(Triangle))[0].Cast<Triangle>()
					.Select(t => string.Join(" ", new[] { t.V1, t.V2, t.V3 }.Select(v => Points(g)[v].ToString()).OrderBy(s => s))).OrderBy(s => s);
				Assert.Equal(Points(input[f]).Select(p => p.ToString()).OrderBy(s => s), Points(output[f]).Select(p => p.ToString()).OrderBy(s => s));
				Assert.Equal(surface(input[f]), surface(output[f]));
			}
		}

		#endregion

		#region Distorters, curvature, length

		[Fact]
		public void AnimationDistorterAddsNoiseOfTheAmountAndLeavesItsInputAlone()
		{
			// Four still spheres with noise of amount 0.01.
			var map = MapRunner.Run("<map>" + Source(4) + Module("AnimationDistorter", "Distorter", P("Amount", 0.01)) +
				Link("Source", "Animation", "Distorter", "Input animation") + "</map>");
			var input = Out<UniformDataArray>(map, "Source", "Animation");
			var output = Out<UniformDataArray>(map, "Distorter", "Output animation");
			var source = new AnimationSource();
			var diffs = new List<double>();
			for (int f = 0; f < 4; f++)
			{
				// The distorter's input must still equal freshly built frames after it ran.
				Assert.Equal(Points(source.Frame(f)).Select(p => p.ToString()), Points(input[f]).Select(p => p.ToString()));
				foreach (var d in Points(input[f]).Zip(Points(output[f]), (a, b) => b - a))
					diffs.AddRange(new[] { d.X, d.Y, d.Z });
			}
			// The root mean square of all 216 coordinate changes (4 frames, 18 points, 3 axes)
			// must fall between 0.007 and 0.013.
			Assert.InRange(Math.Sqrt(diffs.Average(d => d * d)), 0.007, 0.013);
		}

		[Fact]
		public void MeshDistorterSineMovesEachPointByTheSineOfItsUnchangedCoordinate()
		{
			// Amount 0.1, axis 0 (x) and the sine distortion applied to the first frame.
			var map = MapRunner.Run("<map>" + Source(1) + Module("MeshDistorter", "Distorter", P("Amount", 0.1) + P("Axis", 0) +
				P("DistortionType1", "Sine")) + Link("Source", "First", "Distorter", "InMesh") + "</map>");
			Point3D[] input = Points(Out<UnstrGrid>(map, "Source", "First"));
			Point3D[] output = Points(Out<UnstrGrid>(map, "Distorter", "OutMesh"));
			for (int i = 0; i < input.Length; i++)
			{
				// Expected shift of every axis alike: 0.1 * sin(pi * x); a point at x = 0.5 moves
				// by 0.1 along x, y and z.
				double s = 0.1 * Math.Sin(input[i].X * Math.PI);
				Assert.Equal(new Point3D(input[i].X + s, input[i].Y + s, input[i].Z + s).ToString(), output[i].ToString());
			}
			// The input mesh must be unchanged, equal to a freshly built frame 0.
			Assert.Equal(Points(new AnimationSource().Frame(0)).Select(p => p.ToString()), input.Select(p => p.ToString()));
		}

		[Fact]
		public void GaussCurvatureOfAClosedMeshSumsToFourPi()
		{
			var map = MapRunner.Run("<map>" + Source(1) + Module("GaussCurvature", "Curvature", P("NormalizeArea", false)) +
				Link("Source", "First", "Curvature", "Input") + "</map>");
			var gc = Out<UnstrGrid>(map, "Curvature", "Output").GetPointAttrs("GC");
			// By Gauss-Bonnet, the curvature of a closed surface like the sphere sums to 4 pi when
			// it is not normalized by area.
			Assert.Equal(4 * Math.PI, gc.Cast<Scalar>().Sum(s => s.Value), 9);
		}

		[Fact]
		public void ArrayLengthCountsTheFrames()
		{
			var map = MapRunner.Run("<map>" + Source(5) + Module("ArrayLength", "Length") + Link("Source", "Animation", "Length", "Array") + "</map>");
			Assert.Equal(5, Out<Integer>(map, "Length", "Length").Value);
		}

		#endregion

		#region Comparers and painters of a still animation whose second frame is shifted by (a, a, a)

		/// <summary>
		/// The size of the shift: frame 1 of the still animation is moved by (A, A, A), a distance
		/// of sqrt(3) * A.
		/// </summary>
		const double A = 0.001;

		static ModuleMap Shifted(string modules, string links)
		{
			// Two still frames, with the distorter set so that, as the painter test checks, frame
			// 0 stays put and frame 1 is moved by (A, A, A).
			return MapRunner.Run("<map>" + Source(2) + Module("AnimationDistorter", "Shift", P("Amount", A) + P("Freq", 0.5) + P("Distortion", "SinTemp")) +
				modules + Link("Source", "Animation", "Shift", "Input animation") + links + "</map>");
		}

		static ModuleMap Compared(string comparer)
		{
			return Shifted(Module(comparer, "Comparer"), Link("Source", "Animation", "Comparer", "AnimationA") + Link("Shift", "Output animation", "Comparer", "AnimationB"));
		}

		/// <summary>The temporal error of a point of the shifted frame: its speed change over the speed of the still original.</summary>
		static double TemporalError()
		{
			// d is sqrt(3) * A / (2 * sqrt(3)) = A / 2 = 0.0005; with dt = 0.0003 the result is
			// (sqrt(0.00000034) - 0.0003) / 0.0003, about 0.9437.
			double dt = 3e-4, d = Math.Sqrt(3) * A / (2 * Math.Sqrt(3)); // shift over the diagonal of the box of the sphere
			return (Math.Sqrt(d * d + dt * dt) - dt) / dt;
		}

		[Fact]
		public void AnimationComparerMSEAveragesThePointDistances()
		{
			// Frame 0 has distance 0 and frame 1 has distance sqrt(3) * A, so their average is
			// sqrt(3) * A / 2, about 0.000866.
			Assert.Equal(Math.Sqrt(3) * A / 2, Value(Compared("AnimationComparerMSE"), "Comparer", "MSE"), 12);
		}

		[Fact]
		public void AnimationComparerKGRelatesTheErrorToTheSpreadAroundTheFrameMeans()
		{
			// The numerator is the error over 18 points and 3 axes of frame 1, sqrt(54) * A; the
			// unit-length sphere points spread around the frame means by sqrt(2 * 18) = 6 over
			// both frames, giving 100 * 0.0073485 / 6, about 0.1225.
			Assert.Equal(100 * Math.Sqrt(18 * 3 * A * A) / Math.Sqrt(2 * 18), Value(Compared("AnimationComparerKG"), "Comparer", "KGError"), 9);
		}

		[Fact]
		public void AnimationComparerSTEDSeesOnlyTheTemporalErrorOfAShift()
		{
			// The expected value is a fixed factor times the temporal error of about 0.9437.
			Assert.Equal(0.00009144 * TemporalError(), Value(Compared("AnimationComparerSTED"), "Comparer", "Error"), 12);
		}

		[Fact]
		public void AnimationComparerSTEDExperimentalAveragesSquaredTemporalErrorsOverFramePairs()
		{
			// As the comparer above, but with the temporal error squared.
			Assert.Equal(9.144e-5 * Math.Pow(TemporalError(), 2), Value(Compared("AnimationComparerSTED_Experimental"), "Comparer", "Error"), 12);
		}

		[Fact]
		public void PaintersAddTheSquaredAndThePlainDistances()
		{
			var map = Shifted(Module("AnimationSqrDistPainter", "Sqr") + Module("AnimationDistancePainter", "Plain"),
				Link("Source", "Animation", "Sqr", "Original") + Link("Shift", "Output animation", "Sqr", "Distorted") +
				Link("Source", "Animation", "Plain", "Original") + Link("Shift", "Output animation", "Plain", "Distorted"));
			Func<string, string, int, double[]> attr = (m, name, f) => ((UnstrGrid)Out<UniformDataArray>(map, m, "Painted")[f]).GetPointAttrs(name).Cast<Scalar>().Select(s => s.Value).ToArray();
			// Frame 0 is unmoved, so both painters give 0 at every point.
			Assert.All(attr("Sqr", "SqrError", 0).Concat(attr("Plain", "distortion", 0)), v => Assert.Equal(0, v));
			// In frame 1 every point is off by (A, A, A): squared distance 3 * A * A = 0.000003
			// and plain distance sqrt(3) * A, about 0.001732.
			Assert.All(attr("Sqr", "SqrError", 1), v => Assert.Equal(3 * A * A, v, 15));
			Assert.All(attr("Plain", "distortion", 1), v => Assert.Equal(Math.Sqrt(3) * A, v, 15));
		}

		[Fact]
		public void AnimationColorMappingTakesItsColoursFromThePalette()
		{
			// The palette closes a loop: the mapping sends each value out through OutValue, the
			// grey palette turns it into a colour, and the colour comes back through InColor.
			var map = Shifted(Module("AnimationSqrDistPainter", "Sqr") + Module("AnimationColorMapping", "Mapping", P("InputAttribute", "SqrError") +
				P("OutputAttribute", "Colour")) + Module("Tests.GreyPalette", "Palette"),
				Link("Source", "Animation", "Sqr", "Original") + Link("Shift", "Output animation", "Sqr", "Distorted") +
				Link("Sqr", "Painted", "Mapping", "InAnimation") + Link("Mapping", "OutValue", "Palette", "Value") + Link("Palette", "Color", "Mapping", "InColor"));
			var frames = Out<UniformDataArray>(map, "Mapping", "OutAnimation");
			// Frame 0 has error 0, which the palette turns black (Red 0); the error of frame 1
			// comes back as Red 255.
			Assert.All(((UnstrGrid)frames[0]).GetPointAttrs("Colour").Cast<ColorRGBA>(), c => Assert.Equal(0, c.Red));
			Assert.All(((UnstrGrid)frames[1]).GetPointAttrs("Colour").Cast<ColorRGBA>(), c => Assert.Equal(255, c.Red));
		}

		static ModuleMap MeshCompared(string comparer, string properties)
		{
			// First is frame 0 and Last is frame 1 of a sphere moved by 0.2, so every point is
			// moved by (0.2, 0.1, 0).
			return MapRunner.Run("<map>" + Source(2, false, 0.2) + Module(comparer, "Comparer", properties) +
				Link("Source", "First", "Comparer", "InMeshOriginal") + Link("Source", "Last", "Comparer", "InMeshDistorted") + "</map>");
		}

		[Fact]
		public void MeshComparerMSEOfAMovedMeshIsTheSquaredMove()
		{
			// The squared move is 0.04 + 0.01 = 0.05 = 0.2 * 0.2 * 1.25.
			Assert.Equal(0.2 * 0.2 * 1.25, Value(MeshCompared("MeshComparerMSE", P("Normalize", false)), "Comparer", "OutMSE"), 12);
		}

		[Fact]
		public void MeshComparerVisualKGOfAMovedMeshIsHalfTheMove()
		{
			// Half the move length: 0.2 * sqrt(1.25) / 2, about 0.1118.
			Assert.Equal(0.2 * Math.Sqrt(1.25) / 2, Value(MeshCompared("MeshComparerVisualKG", ""), "Comparer", "OutVisualKGError"), 12);
		}

		#endregion

		[Theory]
		[InlineData("LinearMulti")]
		[InlineData("LinearSingle")]
		[InlineData("ExpMulti")]
		[InlineData("ExpMulti2")]
		public void PESFindsTheParametersOfTheTargetRate(string algorithm)
		{
			// rate = p0 + p1, distortion = 1/p0 + 1/p1: rate 6 at equal slopes is p0 = p1 = 3
			string name = "PES" + algorithm;
			// The Algorithm element names its type as the nested enum PES+PESAlgorithm, the CLR
			// notation for a type inside PES; ScalarSource One feeds the constant 1 that D0 and D1
			// divide by the parameters.
			MapRunner.Run("<map>" + Module("PES", name, "<Algorithm type='Jaldefen.Fennonia.Compression.PES+PESAlgorithm'>" + algorithm + "</Algorithm>" +
				P("TargetValue", 6.0) + P("InitialValues", "1;2") + P("InitialSteps", "0.5;0.5") + P("MinimalValues", "0.1;0.1") + P("MaximalValues", "20;20")) +
				"<module type='Jaldefen.Fennonia.Numerics.ScalarSource' name='One'><config number='1' random='False'/></module>" +
				Module("Numerics.ScalarSum", "Rate") + Module("Numerics.ScalarDiv", "D0") + Module("Numerics.ScalarDiv", "D1") + Module("Numerics.ScalarSum", "Distortion") +
				Link(name, "OutParam0", "Rate", "A") + Link(name, "OutParam1", "Rate", "B") + Link("One", "Number", "D0", "A") + Link(name, "OutParam0", "D0", "B") +
				Link("One", "Number", "D1", "A") + Link(name, "OutParam1", "D1", "B") + Link("D0", "Result", "Distortion", "A") + Link("D1", "Result", "Distortion", "B") +
				Link("Rate", "Sum", name, "InRate") + Link("Distortion", "Sum", name, "InDistortion") + "</map>");
			// Experiments is a shared global list; the lock keeps other code that locks it from
			// touching the list while the last entry for this module is looked up.
			lock (Globals.experimentLog.Experiments)
			{
				var log = Globals.experimentLog.Experiments.Last(e => e.Items.ContainsKey(name)).Items[name];
				Assert.InRange((double)log["Bitrate"].Item, 5.9, 6.1);
				Assert.InRange((double)log["Parameter0"].Item, 2.8, 3.2);
				Assert.InRange((double)log["Parameter1"].Item, 2.8, 3.2);
			}
		}

		#region Codecs

		[Fact]
		public void ArithCoderDecodesExactlyWhatItEncodedInBothForms()
		{
			var random = new Random(7);
			// Values from 0 to 4 for the static encode.
			int[] small = Enumerable.Range(0, 3000).Select(i => random.Next(5)).ToArray();
			// Every seventh value spans the whole int range; the rest are products of two
			// uniforms, so they crowd near -100 and spread up to 99.
			int[] wide = Enumerable.Range(0, 3000).Select(i => i % 7 == 0 ? random.Next(int.MinValue, int.MaxValue) : (int)(random.NextDouble() * random.NextDouble() * 200) - 100).ToArray();
			var stream = new MemoryStream();
			ArithCoder.encode(small, stream);
			// The instance coder is built with the same arguments for decoding, and it writes
			// right after the first block.
			new ArithCoder(stream, 3, 2, 5, 3).Encode(wide);
			// An empty array and a marker byte follow, so each decode must stop exactly at the end
			// of its own block.
			ArithCoder.encode(new int[0], stream);
			stream.WriteByte(42);
			stream.Position = 0;
			// Decoding in the order of encoding: the marker byte reading back 42 shows no decode
			// read past its block.
			Assert.Equal(small, ArithCoder.decode(stream));
			Assert.Equal(wide, new ArithCoder(stream, 3, 2, 5, 3).Decode());
			Assert.Empty(ArithCoder.decode(stream));
			Assert.Equal(42, stream.ReadByte());
		}

		[Theory]
		[InlineData(1)]
		[InlineData(2)]
		public void HuffmanCoderDecodesWhatItEncoded(int contexts)
		{
			var random = new Random(5);
			// 600 values from -8 to 31, most of them near -8, so the symbols are unevenly
			// frequent.
			int[] data = Enumerable.Range(0, 600).Select(i => (int)(random.NextDouble() * random.NextDouble() * 40) - 8).ToArray();
			var stream = new MemoryStream();
			// The number of contexts is given only to the encoder; decode takes the stream alone.
			HuffmanCoder.encode(data, stream, contexts, true);
			stream.Position = 0;
			Assert.Equal(data, HuffmanCoder.decode(stream));
		}

		[Fact]
		public void QuantizerReadBackQuantizesAndRestoresLikeTheWrittenOne()
		{
			// Step 0.37; the reader is built with step 1 so that only a Deserialize that
			// overwrites it can pass.
			var written = new UniformQuantizer(0.37);
			var stream = new MemoryStream();
			written.Serialize(stream);
			stream.Position = 0;
			var read = new UniformQuantizer(1);
			read.Deserialize(stream);
			foreach (double v in new[] { -3.3, 0.1, 5.0, 123.4 })
			{
				Assert.Equal(written.Quantize(v), read.Quantize(v));
				Assert.Equal(written.Restore(written.Quantize(v)), read.Restore(read.Quantize(v)));
				// The restored value may differ from the input by at most half the step, 0.185.
				Assert.InRange(read.Restore(read.Quantize(v)) - v, -0.185, 0.185);
			}
		}

		[Theory]
		[InlineData(false, false)]
		[InlineData(true, false)]
		[InlineData(true, true)]
		public void EdgebreakerDecompressesTheTopologyItCompressed(bool open, bool loneTriangleLast)
		{
			TriangleMesh mesh = new AnimationSource { Open = open }.Frame(0);
			var triangles = mesh.GetCells(typeof(Triangle))[0];
			int points = mesh.Points.Count;
			// The added triangle uses three new vertices, so the mesh gains a separate component
			// made of one triangle after all the others.
			if (loneTriangleLast) // a last component of one triangle
			{
				triangles = UniformDataArray.FromArray(triangles.Cast<Triangle>().Concat(new[] { new Triangle(points, points + 1, points + 2) }).ToArray());
				points += 3;
			}
			var order = new List<int>();
			var stream = new MemoryStream();
			var compressor = new EdgebreakerCompressor { OutputStream = stream };
			// The compressor reports vertices in the order it meets them: three for the first
			// triangle of a component, then one for each new vertex.
			compressor.firstTriangleEventHandler += (s, e) => order.AddRange(new[] { ((TopologyEventData)e).LeftCornerVertexIndex, ((TopologyEventData)e).RightCornerVertexIndex, ((TopologyEventData)e).CornerVertexIndex });
			compressor.newVectorEventHandler += (s, e) => order.Add(((TopologyEventData)e).CornerVertexIndex);
			compressor.Run(triangles, points);

			var original = new int[points];
			int next = 0;
			stream.Position = 0;
			var decompressor = new EdgebreakerDecompressor { InputStream = stream };
			// The decompressor fires the same events in the same order with its own indices, so
			// the n-th event maps its index back to the n-th recorded original index.
			decompressor.firstTriangleEventHandler += (s, e) => { var d = (TopologyEventData)e; original[d.LeftCornerVertexIndex] = order[next++]; original[d.RightCornerVertexIndex] = order[next++]; original[d.CornerVertexIndex] = order[next++]; };
			decompressor.newVectorEventHandler += (s, e) => original[((TopologyEventData)e).CornerVertexIndex] = order[next++];
			var decoded = decompressor.Run();

			Assert.Equal(order.Count, next); // the decompressor replays the vertex events of the compressor
			// Each triangle becomes its sorted mapped vertices and the list is sorted, so the
			// comparison ignores triangle order, winding and where a triangle starts.
			Func<IEnumerable<Triangle>, Func<int, int>, IEnumerable<string>> faces = (ts, map) => ts.Select(t => string.Join(" ", new[] { map(t.V1), map(t.V2), map(t.V3) }.OrderBy(v => v))).OrderBy(f => f);
			Assert.Equal(faces(triangles.Cast<Triangle>(), v => v), faces(decoded.Cast<Triangle>(), v => original[v]));
		}

		[Fact]
		public void PcaBasisReconstructsTheData()
		{
			// 40 samples of length 6 in a plane through (3, ..., 3): two components rebuild them
			var random = new Random(3);
			double[][] data = Enumerable.Range(0, 40).Select(i =>
			{
				double a = random.NextDouble(), b = random.NextDouble();
				return Enumerable.Range(0, 6).Select(j => 3 + a * Math.Sin(j) + b * Math.Cos(2 * j)).ToArray();
			}).ToArray();
			var pca = new PCA(PCA.PCAMethod.EVD, true);
			pca.Data = data;
			pca.ComputeBasis();
			// After the mean is taken off, the samples span two directions, so the third
			// eigenvalue is near zero next to the second.
			Assert.True(pca.EigenValues[1] > 1e6 * Math.Abs(pca.EigenValues[2]));
			foreach (double[] sample in data)
				Assert.All(pca.Decode(pca.GetCoefs(sample, 2)).Zip(sample, (r, s) => r - s), d => Assert.InRange(d, -1e-9, 1e-9));
		}

		#endregion

		#region A setting or the mesh changed for the next run, and the coders' own streams

		/// <summary>Runs the map, then runs it again after each program line; the outputs of every run.</summary>
		static List<object> RunLines(string mapXml, string module, string port)
		{
			// The map is loaded once and kept, so each line of its program changes the same map
			// before the next run.
			ModuleMap map = MapRunner.Load(mapXml);
			var runtime = new Runtime { Map = map };
			var outputs = new List<object>();
			// Line -1 runs the map as loaded; after that, run k + 1 follows program line k, so
			// outputs[0] is the first run and outputs[k + 1] the run after line k.
			for (int line = -1; line < map.Program.Count; line++)
			{
				if (line >= 0)
					map.gotoLine(line);
				runtime.Execute(1);
				outputs.Add(MapRunner.Output(map, module, port));
			}
			return outputs;
		}

		/// <summary>
		/// The value is written with ToString, so a bool becomes "True" or "False".
		/// </summary>
		static string Set(string module, string setting, object value)
		{
			return "<set module='" + module + "' setting='" + setting + "' value='" + value + "'/>";
		}

		/// <summary>
		/// Compares three still frames with three frames waved by 0.1, on the open grid or the
		/// sphere, at the given width.
		/// </summary>
		static string StedMap(string comparer, bool open, int width, string program = "")
		{
			return "<map>" + Module("Tests.AnimationSource", "Still", P("Frames", 3) + P("Open", open)) +
				Module("Tests.AnimationSource", "Waved", P("Frames", 3) + P("Open", open) + P("Wave", 0.1)) + Module(comparer, "Comparer", P("Width", width)) +
				Link("Still", "Animation", "Comparer", "AnimationA") + Link("Waved", "Animation", "Comparer", "AnimationB") + program + "</map>";
		}

		[Theory]
		[InlineData("AnimationComparerSTED")]
		[InlineData("AnimationComparerSTED_Experimental")]
		public void AnimationComparerSTEDFollowsAChangedWidthAndABiggerMesh(string comparer)
		{
			var errors = RunLines(StedMap(comparer, true, 1, "<program><line>" + Set("Comparer", "Width", 2) + "</line><line>" + Set("Still", "Open", false) +
				Set("Waved", "Open", false) + "</line></program>"), "Comparer", "Error").Select(e => ((Scalar)e).Value).ToList();
			Assert.Equal(Value(MapRunner.Run(StedMap(comparer, true, 1)), "Comparer", "Error"), errors[0], 12);
			// The first two runs must differ, so that the width is seen to matter before the
			// following asserts compare them with fresh maps.
			Assert.NotEqual(errors[0], errors[1], 9);
			Assert.Equal(Value(MapRunner.Run(StedMap(comparer, true, 2)), "Comparer", "Error"), errors[1], 12);
			Assert.Equal(Value(MapRunner.Run(StedMap(comparer, false, 2)), "Comparer", "Error"), errors[2], 12);
		}

		[Fact]
		public void GaussCurvatureFollowsAChangedSetting()
		{
			Func<bool, string, string> map = (normalize, program) => "<map>" + Source(1) + Module("GaussCurvature", "Curvature", P("NormalizeArea", normalize)) +
				Link("Source", "First", "Curvature", "Input") + program + "</map>";
			Func<object, double[]> gc = g => ((UnstrGrid)g).GetPointAttrs("GC").Cast<Scalar>().Select(s => s.Value).ToArray();
			// One program line turns area normalization on, so outputs[0] is unnormalized and
			// outputs[1] normalized.
			var outputs = RunLines(map(false, "<program><line>" + Set("Curvature", "NormalizeArea", true) + "</line></program>"), "Curvature", "Output");
			Assert.Equal(4 * Math.PI, gc(outputs[0]).Sum(), 9);
			// The rerun must match a fresh map built with the setting on from the start.
			Assert.Equal(gc(Out<UnstrGrid>(MapRunner.Run(map(true, "")), "Curvature", "Output")), gc(outputs[1]));
		}

		[Fact]
		public void AnimationComparerMSEFollowsAChangedAbsolute()
		{
			var errors = RunLines("<map>" + Source(2) + Module("AnimationDistorter", "Shift", P("Amount", A) + P("Freq", 0.5) + P("Distortion", "SinTemp")) +
				Module("AnimationComparerMSE", "Comparer") + Link("Source", "Animation", "Shift", "Input animation") + Link("Source", "Animation", "Comparer", "AnimationA") +
				Link("Shift", "Output animation", "Comparer", "AnimationB") + "<program><line>" + Set("Comparer", "Absolute", false) + "</line></program></map>", "Comparer", "MSE");
			Assert.Equal(Math.Sqrt(3) * A / 2, ((Scalar)errors[0]).Value, 12);
			// With Absolute off the comparer averages squared distances: (0 + 3 * A * A) / 2 =
			// 0.0000015.
			Assert.Equal(3 * A * A / 2, ((Scalar)errors[1]).Value, 15);
		}

		[Fact]
		public void DirectCoderDecodesWhatItEncodedInBytesAndInTwoBytes()
		{
			// The small values fit in a signed byte; the wide ones, such as 3000 and -200, do not,
			// yet both are encoded with the same argument 1.
			int[] small = { -3, 7, 0, 40, -3 };
			int[] wide = { 100, -200, 3000, 5 };
			var stream = new MemoryStream();
			DirectCoder.encode(small, stream, 1);
			DirectCoder.encode(wide, stream, 1);
			stream.Position = 0;
			// decode takes no width, so whatever the encoder chose for each block is read back
			// from the stream.
			Assert.Equal(small, DirectCoder.decode(stream));
			Assert.Equal(wide, DirectCoder.decode(stream));
		}

		[Fact]
		public void DeflateCoderDecodesWhatItEncoded()
		{
			// 500 values cycling from -6 to 6, a run that repeats every 13 values.
			int[] data = Enumerable.Range(0, 500).Select(i => i % 13 - 6).ToArray();
			var stream = new MemoryStream();
			DeflateCoder.encode(data, stream, 2);
			stream.Position = 0;
			Assert.Equal(data, DeflateCoder.decode(stream));
		}

		#endregion

		#region PES at the bounds of its parameters, its modes and ports; PCA basis streams

		/// <summary>
		/// Runs PES on rate = p0 + p1 (or p0 + 1 when p1 is to leave the rate flat) and distortion = 1/p0 + 1/p1, with
		/// steps of 0.5; asserts that the run ends within a minute.
		/// </summary>
		static Task<ModuleMap> RunPES(string name, string algorithm, string properties, bool flatRate = false)
		{
			// Rate sums OutParam0 with OutParam1, or with the constant One when flatRate is set,
			// so that p1 then never changes the rate.
			string map = "<map>" + Module("PES", name, "<Algorithm type='Jaldefen.Fennonia.Compression.PES+PESAlgorithm'>" + algorithm + "</Algorithm>" +
				P("InitialSteps", "0.5;0.5") + properties) +
				"<module type='Jaldefen.Fennonia.Numerics.ScalarSource' name='One'><config number='1' random='False'/></module>" +
				Module("Numerics.ScalarSum", "Rate") + Module("Numerics.ScalarDiv", "D0") + Module("Numerics.ScalarDiv", "D1") + Module("Numerics.ScalarSum", "Distortion") +
				Link(name, "OutParam0", "Rate", "A") + (flatRate ? Link("One", "Number", "Rate", "B") : Link(name, "OutParam1", "Rate", "B")) +
				Link("One", "Number", "D0", "A") + Link(name, "OutParam0", "D0", "B") + Link("One", "Number", "D1", "A") + Link(name, "OutParam1", "D1", "B") +
				Link("D0", "Result", "Distortion", "A") + Link("D1", "Result", "Distortion", "B") + Link("Rate", "Sum", name, "InRate") + Link("Distortion", "Sum", name, "InDistortion") + "</map>";
			// The map runs on a task so that a search that does not end fails the test after a
			// minute instead of blocking it.
			var run = Task.Run(() => MapRunner.Run(map));
			// WhenAny returns the task that ended first; anything else than the run means the
			// delay ran out first.
			Assert.True(Task.WhenAny(run, Task.Delay(TimeSpan.FromMinutes(1))).Result == run, name + " did not end");
			return run;
		}

		static IDictionary<string, ExperimentItem> PESLog(string name)
		{
			// Takes the latest experiment that has an entry for this module; each test uses its
			// own module name, so no two tests read the same entry.
			lock (Globals.experimentLog.Experiments)
				return Globals.experimentLog.Experiments.Last(e => e.Items.ContainsKey(name)).Items[name];
		}

		static string Bounds(string minimal, string maximal)
		{
			return P("MinimalValues", minimal) + P("MaximalValues", maximal);
		}

		/// <summary>
		/// In the first four cases p0 starts at its minimum of 1; in the last four p1 starts at its
		/// maximum of 5.
		/// </summary>
		[Theory]
		[InlineData("LinearMulti", "1;2", "1;0.1", "20;20")]
		[InlineData("LinearSingle", "1;2", "1;0.1", "20;20")]
		[InlineData("ExpMulti", "1;2", "1;0.1", "20;20")]
		[InlineData("ExpMulti2", "1;2", "1;0.1", "20;20")]
		[InlineData("LinearMulti", "2;5", "0.1;0.1", "20;5")]
		[InlineData("LinearSingle", "2;5", "0.1;0.1", "20;5")]
		[InlineData("ExpMulti", "2;5", "0.1;0.1", "20;5")]
		[InlineData("ExpMulti2", "2;5", "0.1;0.1", "20;5")]
		public void PESStartingWithAParameterAtABoundFindsTheTargetRate(string algorithm, string initial, string minimal, string maximal)
		{
			string name = "PESAtBound" + algorithm + initial;
			RunPES(name, algorithm, P("TargetValue", 6.0) + P("InitialValues", initial) + Bounds(minimal, maximal)).Wait();
			var log = PESLog(name);
			Assert.InRange((double)log["Bitrate"].Item, 5.9, 6.1);
			Assert.InRange((double)log["Parameter0"].Item, 2.8, 3.2);
			Assert.InRange((double)log["Parameter1"].Item, 2.8, 3.2);
		}

		[Theory]
		[InlineData("LinearMulti")]
		[InlineData("LinearSingle")]
		[InlineData("ExpMulti")]
		[InlineData("ExpMulti2")]
		public void PESStopsWithAnErrorWhenAParameterDoesNotChangeTheRate(string algorithm)
		{
			// With Rate B wired to One, rate = p0 + 1, so parameter 1 has no effect on the rate.
			var run = RunPES("PESFlat" + algorithm, algorithm, P("TargetValue", 6.0) + P("InitialValues", "3;3") + Bounds("0.1;0.1", "20;20"), true);
			// An exception thrown inside the task reaches Wait wrapped in an AggregateException;
			// the inner one is checked.
			var error = Assert.Throws<AggregateException>(() => run.Wait()).InnerException;
			Assert.IsType<FennoniaException>(error);
			Assert.Contains("parameter 1", error.Message);
		}

		[Fact]
		public void PESHoldingTheFirstParameterLogsTheBestPoint()
		{
			// Parameter mode, target index 0: p0 stays 2, p1 moves to the equal slope, p1 = 2
			RunPES("PESParameter0", "LinearSingle", "<TargetQuantity type='Jaldefen.Fennonia.Compression.PES+PESMode'>Parameter</TargetQuantity>" +
				P("TargetValue", 0.0) + P("InitialValues", "2;4") + Bounds("0.1;0.1", "20;20")).Wait();
			var log = PESLog("PESParameter0");
			Assert.Equal(2.0, (double)log["Parameter0"].Item);
			Assert.InRange((double)log["Parameter1"].Item, 1.8, 2.2);
			Assert.InRange((double)log["Bitrate"].Item, 3.8, 4.2);
		}

		[Fact]
		public void PESAtTheTargetRateGoesOnToEqualSlopes()
		{
			// rate 6 from the start, but the slopes -1 and -1/25 differ: p0 = p1 = 3 has them equal
			RunPES("PESUnequalSlopes", "ExpMulti2", P("TargetValue", 6.0) + P("InitialValues", "1;5") + Bounds("0.1;0.1", "20;20")).Wait();
			var log = PESLog("PESUnequalSlopes");
			Assert.InRange((double)log["Parameter0"].Item, 2.8, 3.2);
			Assert.InRange((double)log["Parameter1"].Item, 2.8, 3.2);
		}

		[Fact]
		public void PESRetypesTheKeptPortsWhenParametersAreRemoved()
		{
			// Three parameters, all with step 0.5.
			var pes = new PES { InitialValues = "1;2;3", InitialSteps = "0.5;0.5;0.5", MinimalValues = "0;0;0", MaximalValues = "9;9;9" };
			pes.OnSetupDialogClosed(false);
			Assert.Equal(typeof(Scalar), pes.GetOutPort("OutParam0").PortType);
			pes.InitialValues = "1;2";
			// A step of 1 for the first parameter is what this test expects to turn OutParam0 into
			// an Integer port.
			pes.InitialSteps = "1;0.5";
			pes.MinimalValues = "0;0";
			pes.MaximalValues = "9;9";
			pes.OnSetupDialogClosed(false);
			// With steps 1 and 0.5, OutParam0 must become Integer, OutParam1 must stay Scalar, and
			// OutParam2 must be gone.
			Assert.Equal(typeof(Integer), pes.GetOutPort("OutParam0").PortType);
			Assert.Equal(typeof(Scalar), pes.GetOutPort("OutParam1").PortType);
			Assert.Null(pes.GetOutPort("OutParam2"));
		}

		/// <summary>A PCA of 40 trajectories of 5 points (length 15), its basis computed.</summary>
		static PCA TrajectoryPca(bool subtractMean = true)
		{
			// The fixed seed makes every call build the same data and basis.
			var random = new Random(11);
			var pca = new PCA(PCA.PCAMethod.EVD, subtractMean);
			pca.Data = Enumerable.Range(0, 40).Select(i =>
			{
				double a = random.NextDouble(), b = random.NextDouble(), c = random.NextDouble();
				// Each sample is 2 plus a mix of three curves with random weights, so after the
				// mean is taken off it spans at most three directions.
				return Enumerable.Range(0, 15).Select(j => 2 + a * Math.Sin(0.3 * j) + b * Math.Cos(0.2 * j) + c * j * j / 50.0).ToArray();
			}).ToArray();
			pca.ComputeBasis();
			return pca;
		}

		static void AssertSameBasis(PCA expected, PCA actual, int count, int length)
		{
			// Compares the first count basis vectors over their first length entries to 9 digits.
			for (int k = 0; k < count; k++)
				for (int j = 0; j < length; j++)
					Assert.Equal(expected.Basis[k][j], actual.Basis[k][j], 9);
		}

		[Fact]
		public void PcaCoefWithoutMeanIsTheProjection()
		{
			var pca = TrajectoryPca(false);
			double[] sample = pca.Data[3];
			// Without mean subtraction, GetCoef for index 1 must equal the second coefficient that
			// GetCoefs returns.
			Assert.Equal(pca.GetCoefs(sample, 2)[1], pca.GetCoef(sample, 1), 12);
			Assert.NotEqual(0, pca.GetCoef(sample, 1));
		}

		[Fact]
		public void PcaStreamConstructorReadsTheBasisOfEncodeBasisCobra()
		{
			var pca = TrajectoryPca();
			var stream = new MemoryStream();
			// Writes 6 basis vectors with 0.001; the stream constructor must read back both the
			// vectors and the means.
			pca.EncodeBasisCobra(stream, 6, 0.001);
			stream.Position = 0;
			var read = new PCA(stream);
			AssertSameBasis(pca, read, 6, 15);
			Assert.Equal(pca.Means, read.Means);
		}

		[Fact]
		public void PcaBasisEncodedWith1DPredictionDecodesWithIt()
		{
			var pca = TrajectoryPca();
			pca.Use1DPrediction = true;
			var stream = new MemoryStream();
			pca.EncodeBasisCobra(stream, 4, 0.001);
			stream.Position = 0;
			// The reader must be set to 1D prediction as well, as nothing is passed to
			// DecodeBasisCobra about it.
			var read = new PCA { Use1DPrediction = true };
			read.DecodeBasisCobra(stream, false);
			AssertSameBasis(pca, read, 4, 15);
			Assert.Equal(pca.Means, read.Means);
		}

		[Fact]
		public void PcaBasisWith1DPredictionTakesTheQuadraticPredictor()
		{
			var pca = TrajectoryPca();
			pca.Use1DPrediction = true;
			double[] sums = Enumerable.Range(0, 4).Select(i => 1.0 / (i + 1)).ToArray();
			// With a null stream, the call is checked only for a return value between 1 and 1e6.
			Assert.InRange(pca.EncodeBasisCobra(4, 3, 0.001, null, sums, 5, 2, false), 1, 1e6);
		}

		[Fact]
		public void PcaDeltasOfTheUniformPredictorAreTheOnesWritten()
		{
			// predictor 3 quantizes every basis vector with one delta; the first order * 3 values are stored as they are
			var pca = TrajectoryPca();
			double[] sums = Enumerable.Range(0, 8).Select(i => 1.0 / (i + 1)).ToArray();
			var stream = new MemoryStream();
			// Encodes 8 vectors; the decoder reads them back given the same last flag.
			pca.EncodeBasisCobra(8, 3, 0.001, stream, sums, 5, 3, true);
			stream.Position = 0;
			var read = new PCA();
			read.DecodeBasisCobra(stream, true);
			// Only the first 9 entries of each of the 8 vectors are compared.
			AssertSameBasis(pca, read, 8, 9);
		}

		[Fact]
		public void PcaApproximatedDeltasAreLimitedInTheDecoderAsInTheEncoder()
		{
			// deltas growing as (i + 1)^4: the encoder limits those past 10000 times the first
			var pca = TrajectoryPca();
			// The weights fall as (i + 1)^-4: 1, 1/16, 1/81 and on to 1/20736 for the twelfth.
			double[] sums = Enumerable.Range(0, 12).Select(i => Math.Pow(i + 1, -4)).ToArray();
			var stream = new MemoryStream();
			pca.EncodeBasisCobra(12, 3, 1e-6, stream, sums, 5, 1, true);
			stream.Position = 0;
			// The stream constructor with true must decode all 12 vectors over all 15 entries
			// equal to 9 digits.
			var read = new PCA(stream, true);
			AssertSameBasis(pca, read, 12, 15);
		}

		#endregion
	}
}
