/*
 * Builds small maps as XML strings with Module, Link and ObjectOfPrimitives, runs them through
 * MapRunner or a Core.Runtime, and checks the grids, lights, cameras, materials, scene objects and
 * scenes the rendering modules give. Other tests build the D3DUT renderer's helpers directly:
 * vertex and index buffers, bounding box, camera, material, scene and keyboard timer. They reach
 * the arrays those helpers pass to the device through private fields, read by reflection in Field
 * and Data. RoundTrip writes a data object with WriteData and reads it back into a new instance to
 * check what survives XML.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.UnstrGridRendering;
using Jaldefen.Fennonia.Visualization;
using Xunit;
using D3DUT = Jaldefen.Graphics.D3DUT;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>The scene modules and the D3DUT renderer (002, part 1), each run from a map, and the rules they rest on.</summary>
	public class SceneTests
	{
		/// <summary>
		/// Namespace prefix put before each short type name, so that the map's type attribute holds
		/// the full type name.
		/// </summary>
		const string Ugr = "Jaldefen.Fennonia.UnstrGridRendering.";

		/// <summary>
		/// The properties text goes verbatim inside config/Properties, and with the default empty
		/// string that element is empty. Values are joined in without escaping, so type and name
		/// must not contain a single quote.
		/// </summary>
		static string Module(string type, string name, string properties = "")
		{
			return "<module type='" + Ugr + type + "' name='" + name + "'><config><Properties>" + properties + "</Properties></config></module>";
		}

		/// <summary>
		/// Joins the out port of one module to the in port of another. The names are put into
		/// single-quoted attributes without escaping.
		/// </summary>
		static string Link(string from, string outPort, string to, string inPort)
		{
			return "<connection from='" + from + "' out='" + outPort + "' to='" + to + "' in='" + inPort + "'/>";
		}

		/// <summary>
		/// A map fragment rather than a whole map, which tests wrap in &lt;map&gt; along with more
		/// modules and links. The primitives grid feeds a composer named Obj that asks for
		/// ColorRGBA vertices, shows its bounding box and names its object Prims.
		/// </summary>
		const string ObjectOfPrimitives = "<module type='" + Ugr + "TestModulePrimitives' name='Prim'/>" +
			"<module type='" + Ugr + "SceneObjectComposer' name='Obj'><config><Properties>" +
			"<PrefferedVertexAttributes>ColorRGBA</PrefferedVertexAttributes><ShowBoundingBox>True</ShowBoundingBox>" +
			"<SceneObjectName>Prims</SceneObjectName></Properties></config></module>" +
			"<connection from='Prim' out='outUnstrGrid' to='Obj' in='inUnstrGrid'/>";

		/// <summary>
		/// GetField gives null for an unknown name. A renamed field therefore ends the test with a
		/// NullReferenceException here rather than a failed assert.
		/// </summary>
		static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>The array a D3DUT vertex or index buffer holds (kept by the Microsoft.DirectX stand-in it derives from).</summary>
		static Array Data(object d3dutBuffer)
		{
			// The field is looked up on the base type, because GetField on the derived type does
			// not find private fields declared in a base class.
			return (Array)d3dutBuffer.GetType().BaseType.GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(d3dutBuffer);
		}

		/// <summary>
		/// Runs a map holding only TestModulePrimitives and gives its grid. Many tests below use it
		/// as their sample of 48 points and seven cell kinds.
		/// </summary>
		internal static UnstrGrid Primitives()
		{
			return (UnstrGrid)MapRunner.Output(MapRunner.Run("<map><module type='" + Ugr + "TestModulePrimitives' name='Prim'/></map>"), "Prim", "outUnstrGrid");
		}

		[Fact]
		public void TestModulePrimitivesGivesAGridWithEveryCellType()
		{
			UnstrGrid grid = Primitives();
			Assert.Equal(48, grid.Points.Count);
			// Compared as a sequence, so the order of the cell kinds matters as well as their
			// names.
			Assert.Equal(new[] { "TriangleStrip", "Triangle", "TriangleFan", "Tetrahedron", "Line", "PolyLine", "Slice" }, grid.GetCellIds());
			Assert.Equal(48, grid.GetPointAttrs("ColorRGBA").Count);
			Assert.Equal(48, grid.GetPointAttrs("TextureUV").Count);
		}

		[Fact]
		public void TestModuleFunnyFunctionGivesItsWaveMeshOnTheFirstRun()
		{
			// GridSize 6 gives 6 × 6 = 36 points. Its 5 × 5 squares split into two triangles each,
			// which makes 50 triangles.
			var map = MapRunner.Run("<map>" + Module("TestModuleFunnyFunction", "Wave", "<GridSize>6</GridSize>") + "</map>");
			var mesh = (TriangleMesh)MapRunner.Output(map, "Wave", "outTriangleMesh");
			Assert.Equal(36, mesh.Points.Count);
			Assert.Equal(36, mesh.GetPointAttrs("ColorRGBA").Count);
			Assert.Equal(50, mesh.GetCells("Triangle").Count);
			var first = (Triangle)mesh.GetCells("Triangle")[0];
			// With rows of six points, 6 and 7 are the first two points of the second row. The
			// first triangle therefore cuts the first square along its diagonal from 0 to 7.
			Assert.Equal(new[] { 0, 7, 6 }, new[] { first.V1, first.V2, first.V3 });
			Assert.Equal(-1.0, ((Point3D)mesh.Points[0]).X, 6);
		}

		[Fact]
		public void LightModuleGivesTheLightOfItsSettings()
		{
			// Colours are four space-separated numbers and vectors three. The check on Green
			// reading 128 shows that the second of the four numbers is green.
			var map = MapRunner.Run("<map>" + Module("LightModule", "L", "<Type>Spot</Type><Diffuse>255 128 0 255</Diffuse>" +
				"<Direction>0 -1 1</Direction><Range>20</Range><ShowLight>True</ShowLight>") + "</map>");
			var light = (Light)MapRunner.Output(map, "L", "outLight");
			Assert.Equal(D3DUT.LightType.Spot, light.Type);
			Assert.Equal(128, light.Diffuse.Green);
			Assert.Equal(new Vector3D(0, -1, 1), light.Direction);
			Assert.Equal(20f, light.Range);
			Assert.True(light.ShowLight);
		}

		[Theory]
		[InlineData("CameraModule")]
		[InlineData("CameraSource")]
		public void CameraModulesGiveTheCameraOfTheirSettings(string type)
		{
			// Both module types get the same settings and must give the same camera.
			var map = MapRunner.Run("<map>" + Module(type, "C", "<Position>1 2 -5</Position><Target>0 1 0</Target>" +
				"<ProjectionType>Orthogonal</ProjectionType><Scale>3</Scale>") + "</map>");
			var camera = (Camera)MapRunner.Output(map, "C", "outCamera");
			Assert.Equal(new Vector3D(1, 2, -5), camera.Position);
			Assert.Equal(new Vector3D(0, 1, 0), camera.Target);
			Assert.Equal(ProjectionType.Orthogonal, camera.ProjectionType);
			Assert.Equal(3f, camera.Scale);
		}

		[Theory]
		[InlineData("MaterialModule")]
		[InlineData("MaterialSource")]
		public void MaterialModulesGiveTheMaterialOfTheirSettings(string type)
		{
			// As with the cameras, both material types must give the same result from the same
			// settings.
			var map = MapRunner.Run("<map>" + Module(type, "M", "<Diffuse>10 20 30 255</Diffuse><SpecularSharpness>8</SpecularSharpness>" +
				"<SpecularEnable>False</SpecularEnable>") + "</map>");
			var material = (Jaldefen.Fennonia.UnstrGridRendering.Material)MapRunner.Output(map, "M", "outMaterial");
			Assert.Equal(20, material.Diffuse.Green);
			Assert.Equal(8f, material.SpecularSharpness);
			Assert.False(material.SpecularEnable);
		}

		[Fact]
		public void SceneObjectComposerJoinsGridMaterialAndSettings()
		{
			// The material arrives through its own link into Obj's inMaterial, alongside the grid
			// already linked in ObjectOfPrimitives.
			var map = MapRunner.Run("<map>" + ObjectOfPrimitives + Module("MaterialModule", "M", "<Diffuse>10 20 30 255</Diffuse>") +
				Link("M", "outMaterial", "Obj", "inMaterial") + "</map>");
			var so = (SceneObject)MapRunner.Output(map, "Obj", "outSceneObject");
			// Assert.Same requires the very grid and material objects that came out of Prim and M,
			// not copies of them.
			Assert.Same(MapRunner.Output(map, "Prim", "outUnstrGrid"), so.UnstructuredGrid);
			Assert.Same(MapRunner.Output(map, "M", "outMaterial"), so.Material);
			Assert.Equal(VertexAttributes.ColorRGBA, so.PrefferedVertexAttributes);
			Assert.True(so.ShowBoundingBox);
			Assert.Equal("Prims", so.Name);
		}

		[Fact]
		public void SceneComposerPutsTheObjectAndTheLightIntoTheScene()
		{
			var map = MapRunner.Run("<map>" + ObjectOfPrimitives + Module("LightModule", "L") + Module("SceneComposer", "S", "<ShowSceneOrigin>True</ShowSceneOrigin>") +
				Link("Obj", "outSceneObject", "S", "inSceneObjects") + Link("L", "outLight", "S", "inLights") + "</map>");
			var scene = (Scene)MapRunner.Output(map, "S", "outScene");
			Assert.Same(MapRunner.Output(map, "Obj", "outSceneObject"), scene.SceneObjects[0]);
			// The count check makes sure that nothing besides the linked object reached the scene.
			Assert.Equal(1, scene.SceneObjects.Count);
			Assert.Same(MapRunner.Output(map, "L", "outLight"), scene.Lights[0]);
			Assert.True(scene.ShowSceneOrigin);
		}

		[Fact]
		public void AnimationComposerCollectsItsFramesIntoTheScene()
		{
			// meshCount 3 asks for three frames, and all of them reach S through the single link
			// from Anim.
			var map = MapRunner.Run("<map>" + ObjectOfPrimitives + Module("AnimationComposer", "Anim", "<meshCount>3</meshCount>") + Module("SceneComposer", "S") +
				Link("Obj", "outSceneObject", "Anim", "sceneObject") + Link("Anim", "sceneObejcArray", "S", "inSceneObjects") + "</map>");
			var frames = ((Scene)MapRunner.Output(map, "S", "outScene")).SceneObjects;
			Assert.Equal(3, frames.Count);
			for (int i = 0; i < 3; i++)
			{
				// Each frame is a separate object marked with its index 0, 1 or 2, and meshIndex
				// is left at the last index, 2.
				Assert.Equal(i, ((SceneObject)frames[i]).frame);
				Assert.NotSame(MapRunner.Output(map, "Obj", "outSceneObject"), frames[i]);
			}
			Assert.Equal(2, ((Integer)MapRunner.Output(map, "Anim", "meshIndex")).Value);
		}

		[Theory]
		[InlineData(1000000, 150, 5000)]
		[InlineData(7, 0, 6)]
		public void TimerCountsFramesAtItsRateAndWraps(int numberOfFrames, int min, int max)
		{
			// Load builds the map without running it. The test can then run it twice through its
			// own Runtime and read frameNumber between the runs.
			var map = MapRunner.Load("<map>" + Module("Timer", "T", "<fps>1000</fps><numberOfFrames>" + numberOfFrames + "</numberOfFrames>") + "</map>");
			var runtime = new Jaldefen.Fennonia.Core.Runtime { Map = map };
			runtime.Execute(1);
			Assert.Equal(1, ((Integer)MapRunner.Output(map, "T", "frameNumber")).Value);
			Thread.Sleep(200);
			runtime.Execute(1);
			// About 200 ms at 1000 fps is some 200 frames, and 150 to 5000 leaves room for timing
			// slack. With only 7 frames the count wraps, so it must stay within 0 to 6.
			Assert.InRange(((Integer)MapRunner.Output(map, "T", "frameNumber")).Value, min, max);
		}

		[Fact]
		public void SceneRendererOpensItsWindowAndRendersTheSceneUntilTheRunIsCancelled()
		{
			// UseInternalCamera is False and camera C is linked to inCamera, so the view is meant
			// to come from C.
			var map = MapRunner.Load("<map>" + ObjectOfPrimitives + Module("LightModule", "L", "<ShowLight>True</ShowLight>") + Module("SceneComposer", "S") +
				Module("CameraModule", "C") + Module("SceneRenderer", "R", "<Text>Scene test</Text><Width>200</Width><Height>150</Height>" +
				"<UseInternalCamera>False</UseInternalCamera><inCamera>True</inCamera>") +
				Link("Obj", "outSceneObject", "S", "inSceneObjects") + Link("L", "outLight", "S", "inLights") +
				Link("S", "outScene", "R", "inScene") + Link("C", "outCamera", "R", "inCamera") + "</map>");
			var runtime = new Jaldefen.Fennonia.Core.Runtime { Map = map };
			Exception error = null;
			// The run blocks while the window is open, so it runs on its own thread. Any exception
			// it throws is kept in error and checked after Join.
			var thread = new Thread(() => { try { runtime.Execute(1); } catch (Exception e) { error = e; } });
			thread.Start();
			Form window = null;
			// Polls up to 200 times at 50 ms, about ten seconds, for the form titled with the Text
			// setting. It stops early if the run thread has already ended.
			for (int i = 0; i < 200 && window == null && thread.IsAlive; i++)
			{
				Thread.Sleep(50);
				try
				{
					foreach (Form f in Application.OpenForms)
						if (f.Text == "Scene test")
							window = f;
				}
				catch (InvalidOperationException)
				{
				}
			}
			Assert.NotNull(window);
			Assert.Equal(new System.Drawing.Size(200, 150), window.ClientSize);
			Thread.Sleep(300);
			// The run must still be going well after the window opened, because it keeps rendering
			// until CancelExecute ends it.
			Assert.True(thread.IsAlive);
			runtime.CancelExecute(false);
			// A run that ignores the cancel fails here after 10 seconds instead of hanging the
			// test run.
			Assert.True(thread.Join(10000));
			Assert.Null(error);

			// Follows renderer, then scene, then d3dutSceneObjects to reach the buffers of the one
			// scene object.
			var objects = (Array)Field(Field(Field(map.GetModule("R"), "renderer"), "scene"), "d3dutSceneObjects");
			var vertexBuffer = (D3DUTVertexBuffer)Field(objects.GetValue(0), "vertexBuffer");
			var vertices = (D3DUT.CustomVertex.PositionColored[])Data(Field(vertexBuffer, "vertexBuffer"));
			// One PositionColored vertex per grid point, the kind that ColorRGBA asks for. Vertex
			// 1 must carry point 1's position and its colour as GetInt packs it.
			Assert.Equal(48, vertices.Length);
			Assert.Equal(-0.8f, vertices[1].X);
			Assert.Equal(0.5f, vertices[1].Y);
			Assert.Equal(((ColorRGBA)Primitives().GetPointAttrs("ColorRGBA")[1]).GetInt(), vertices[1].Color);
			// Seven entries, matching the seven cell kinds of the grid.
			Assert.Equal(7, ((Array)Field(objects.GetValue(0), "indexBuffer")).Length);
		}

		[Fact]
		public void CameraGivesViewAndProjectionFromPositionTargetAndUp()
		{
			// The camera sits at x = 3 looking at the origin, with y up, a 90° field of view and
			// planes at 1 and 101. With these values every expected matrix entry can be worked out
			// by hand.
			var camera = new Camera { Position = new Vector3D(3, 0, 0), Target = new Vector3D(0, 0, 0), UpVector = new Vector3D(0, 1, 0),
				Fov = (float)(Math.PI / 2), ZNearPlane = 1, ZFarPlane = 101 };
			var parameters = new D3DUTRendererParameters { UseInternalCamera = false, UseInternalVirtualTrackball = false };
			// A 200 × 100 window gives an aspect ratio of 2, which shows up in projection M11.
			var runtime = new D3DUT.Runtime(200, 100, "camera");
			D3DUT.Device device = null;
			// The device is obtained only through the DeviceCreated handler, so the handler is
			// added before CreateDevice.
			runtime.DeviceCreated += (sender, d) => device = d;
			runtime.CreateDevice();
			// There is no scene and the internal camera is off, so the matrices come from camera
			// alone.
			var d3dutCamera = new D3DUTCamera(camera, null, parameters);
			d3dutCamera.Update(runtime);
			d3dutCamera.SetCamera(device);
			runtime.Dispose();

			D3DUT.Matrix view = device.Transform.View;
			// the target lies ahead at the distance, world +z turns to the right, up stays up
			Assert.Equal(new[] { 0f, 0f, 3f }, new[] { view.M41, view.M42, view.M43 });
			Assert.Equal(new[] { 1f, 0f, 0f }, new[] { view.M31, view.M32, view.M33 });
			Assert.Equal(1f, view.M22);
			D3DUT.Matrix projection = device.Transform.Projection;
			// For 90°, cot(fov/2) = 1, so M22 = 1 and M11 = 1 / 2 = 0.5. M33 = far / (far − near)
			// = 101 / 100 = 1.01, M43 = −near × M33 = −1.01, and M34 = 1 gives the perspective
			// divide.
			Assert.Equal(0.5f, projection.M11, 5);
			Assert.Equal(1f, projection.M22, 5);
			Assert.Equal(1.01f, projection.M33, 5);
			Assert.Equal(-1.01f, projection.M43, 5);
			Assert.Equal(1f, projection.M34);
		}

		static SceneObject ObjectOf(UnstrGrid grid, VertexAttributes attributes)
		{
			// Every setting other than the grid and the vertex kind keeps its default.
			return new SceneObject { UnstructuredGrid = grid, PrefferedVertexAttributes = attributes };
		}

		[Fact]
		public void VertexDataComesFromThePointsNormalsAndColoursOfTheGrid()
		{
			var grid = new UnstrGrid();
			// Two points with a normal and a colour each, so Normal3DColorRGBA can take all three
			// from the grid.
			grid.Points = UniformDataArray.FromArray(new[] { new Point3D(1, 2, 3), new Point3D(-1, 0, 0.5) });
			grid.AddPointAttrs("Normal3D", UniformDataArray.FromArray(new[] { new Normal3D(0, 0, 1), new Normal3D(0, 1, 0) }));
			grid.AddPointAttrs("ColorRGBA", UniformDataArray.FromArray(new[] { new ColorRGBA(255, 0, 0, 255), new ColorRGBA(0, 0, 255, 128) }));
			var buffer = new D3DUTVertexBuffer();
			buffer.Update(null, ObjectOf(grid, VertexAttributes.Normal3DColorRGBA));
			var v = (D3DUT.CustomVertex.PositionNormalColored[])Data(Field(buffer, "vertexBuffer"));
			Assert.Equal(new[] { 1f, 2f, 3f, 0f, 0f, 1f }, new[] { v[0].X, v[0].Y, v[0].Z, v[0].Nx, v[0].Ny, v[0].Nz });
			Assert.Equal(new[] { -1f, 0f, 0.5f, 0f, 1f, 0f }, new[] { v[1].X, v[1].Y, v[1].Z, v[1].Nx, v[1].Ny, v[1].Nz });
			// Colour (0, 0, 255, 128) packs as ARGB, with alpha 0x80 in the top byte and blue 0xFF
			// in the lowest, giving 0x800000FF.
			Assert.Equal(unchecked((int)0x800000FF), v[1].Color);

			// without colours only positions and normals are given
			var normalsOnly = new D3DUTVertexBuffer();
			// ColorAttributeName names a point attribute the grid lacks, so the buffer drops
			// colour and builds PositionNormal vertices.
			normalsOnly.Update(null, new SceneObject { UnstructuredGrid = grid, PrefferedVertexAttributes = VertexAttributes.Normal3DColorRGBA, ColorAttributeName = "none" });
			Assert.IsType<D3DUT.CustomVertex.PositionNormal[]>(Data(Field(normalsOnly, "vertexBuffer")));
		}

		[Theory]
		[InlineData("Triangle", D3DUT.PrimitiveType.TriangleList, "6 8 7")]
		[InlineData("TriangleStrip", D3DUT.PrimitiveType.TriangleStrip, "0 1 2 3 4 5|0 9 2 10 4 11")]
		[InlineData("TriangleFan", D3DUT.PrimitiveType.TriangleFan, "12 13 14 15 16 17")]
		[InlineData("Tetrahedron", D3DUT.PrimitiveType.TriangleStrip, "18 19 20 21 18 19")]
		[InlineData("Line", D3DUT.PrimitiveType.LineList, "22 23 23 24 24 25 25 26")]
		[InlineData("PolyLine", D3DUT.PrimitiveType.LineStrip, "27 28 29 30 31")]
		[InlineData("Slice", D3DUT.PrimitiveType.LineStrip, "32 33 34 35 32|36 37 38 39 36|40 41 42 43 40|44 45 46 47 44")]
		public void IndexDataFollowsTheCellType(string cells, D3DUT.PrimitiveType primitive, string expected)
		{
			UnstrGrid grid = Primitives();
			var vertices = new D3DUTVertexBuffer();
			// The index buffer is built from this vertex buffer, which is filled beforehand.
			vertices.Update(null, ObjectOf(grid, VertexAttributes.None));
			var indices = new D3DUTIndexBuffer();
			indices.Update(null, grid.GetCells(cells), vertices);
			Assert.Equal(primitive, Field(indices, "primitiveType"));
			var buffers = (Array)Field(indices, "indexBuffer");
			string[] parts = expected.Split('|');
			// The number of buffers must match before each ushort array is compared.
			Assert.Equal(parts.Length, buffers.Length);
			for (int i = 0; i < parts.Length; i++)
				Assert.Equal(Array.ConvertAll(parts[i].Split(' '), ushort.Parse), (ushort[])Data(buffers.GetValue(i)));
		}

		[Fact]
		public void BoundingBoxIsDrawnAsTheTwelveEdgesOfTheGridsBox()
		{
			var box = new D3DUTBoundingBox();
			box.Update(null, Primitives());
			var v = (D3DUT.CustomVertex.PositionColored[])Data(Field(box, "vertexBuffer"));
			Assert.Equal(24, v.Length);
			// Twelve edges of two vertices make 24 vertices. Each pair must lie on corners of the
			// box x −1…1, y −0.9…0.95, z 0…1 and differ in exactly one coordinate, which makes it
			// an edge rather than a diagonal.
			for (int e = 0; e < 12; e++)
			{
				float[] a = { v[2 * e].X, v[2 * e].Y, v[2 * e].Z }, b = { v[2 * e + 1].X, v[2 * e + 1].Y, v[2 * e + 1].Z };
				Assert.All(new[] { a[0], b[0] }, x => Assert.Contains(x, new[] { -1f, 1f }));
				Assert.All(new[] { a[1], b[1] }, y => Assert.Contains(y, new[] { -0.9f, 0.95f }));
				Assert.All(new[] { a[2], b[2] }, z => Assert.Contains(z, new[] { 0f, 1f }));
				Assert.Equal(2, (a[0] == b[0] ? 1 : 0) + (a[1] == b[1] ? 1 : 0) + (a[2] == b[2] ? 1 : 0));
			}
		}

		[Fact]
		public void SceneSkipsEmptyEntriesOfItsArrays()
		{
			// The null entries in both arrays are skipped, so only the one object and the one
			// light reach the D3DUT arrays.
			var so = ObjectOf(Primitives(), VertexAttributes.ColorRGBA);
			var scene = new Scene
			{
				SceneObjects = UniformDataArray.FromArray(new[] { null, so }),
				Lights = UniformDataArray.FromArray(new[] { null, new Light() })
			};
			var d3dutScene = new D3DUTScene(scene);
			d3dutScene.Update(null);
			Assert.Equal(1, ((Array)Field(d3dutScene, "d3dutSceneObjects")).Length);
			Assert.Same(so, Field(((Array)Field(d3dutScene, "d3dutSceneObjects")).GetValue(0), "sceneObject"));
			Assert.Equal(1, ((Array)Field(d3dutScene, "d3dutLights")).Length);
			// The mid point is the centre of the only object's box: x = (−1 + 1) / 2 = 0 and y =
			// (−0.9 + 0.95) / 2 = 0.025.
			Assert.Equal(0.0, d3dutScene.MidPoint.X, 6);
			Assert.Equal(0.025, d3dutScene.MidPoint.Y, 6);
		}

		[Fact]
		public void SceneWithoutVisibleObjectsHasItsMidPointAtTheOrigin()
		{
			var so = ObjectOf(Primitives(), VertexAttributes.None);
			// Its only object is hidden, so the scene has no box to take a mid point from.
			// MidPoint is read straight after the constructor, with no Update.
			so.ShowSceneObject = false;
			var d3dutScene = new D3DUTScene(new Scene { SceneObjects = UniformDataArray.FromArray(new[] { so }) });
			Assert.Equal(new[] { 0.0, 0.0, 0.0 }, new[] { d3dutScene.MidPoint.X, d3dutScene.MidPoint.Y, d3dutScene.MidPoint.Z });
		}

		[Fact]
		public void KeyboardTimerRepeatsEveryHeldKey()
		{
			// Left and Up are held, and 20 ms pass before each Update. Both keys must be repeated
			// at first, then only Up once Left is released.
			var timer = new D3DUTKeyboardTimer(10000);
			var pressed = new System.Collections.Generic.List<D3DUT.Key>();
			timer.KeyPress += key => pressed.Add(key);
			timer.KeyDown(D3DUT.Key.Left);
			timer.KeyDown(D3DUT.Key.Up);
			Thread.Sleep(20);
			timer.Update();
			Assert.Contains(D3DUT.Key.Left, pressed);
			Assert.Contains(D3DUT.Key.Up, pressed);
			timer.KeyUp(D3DUT.Key.Left);
			// Cleared so that the second check sees only the presses of the second Update.
			pressed.Clear();
			Thread.Sleep(20);
			timer.Update();
			Assert.DoesNotContain(D3DUT.Key.Left, pressed);
			Assert.Contains(D3DUT.Key.Up, pressed);
		}

		/// <summary>
		/// Wraps the written XML in a root element so the reader gets a single document, then reads
		/// it into a new T with ReadData.
		/// </summary>
		static T RoundTrip<T>(T data) where T : Jaldefen.Fennonia.Core.IDataObject, new()
		{
			var text = new StringWriter();
			// Disposing the writer before text is used flushes everything it wrote into the
			// StringWriter.
			using (var writer = new XmlTextWriter(text))
				data.WriteData(writer);
			T copy = new T();
			using (var reader = new XmlTextReader(new StringReader("<root>" + text + "</root>")))
				copy.ReadData(reader);
			return copy;
		}

		[Fact]
		public void SceneAndCameraSurviveAnXmlRoundTrip()
		{
			// The object carries a grid, a material and a name, and the light carries a type,
			// position and range. The round trip therefore covers nested data objects, not only
			// the scene's own fields.
			var so = ObjectOf(Primitives(), VertexAttributes.ColorRGBA);
			so.Name = "Prims";
			so.Material = new Jaldefen.Fennonia.UnstrGridRendering.Material { Diffuse = new ColorRGBA(10, 20, 30, 40), SpecularSharpness = 8, SpecularEnable = false };
			so.MaterialEnable = true;
			var light = new Light { Type = D3DUT.LightType.Point, Position = new Vector3D(1, 2, 3), Range = 7 };
			var scene = RoundTrip(new Scene
			{
				SceneObjects = UniformDataArray.FromArray(new[] { so }),
				Lights = UniformDataArray.FromArray(new[] { light }),
				ShowSceneOrigin = true,
				SceneOriginSize = 2.5f
			});
			var so2 = (SceneObject)scene.SceneObjects[0];
			Assert.Equal("Prims", so2.Name);
			Assert.Equal(VertexAttributes.ColorRGBA, so2.PrefferedVertexAttributes);
			Assert.Equal(48, so2.UnstructuredGrid.Points.Count);
			Assert.Equal(7, so2.UnstructuredGrid.GetCellIds().Count);
			Assert.True(so2.MaterialEnable);
			Assert.Equal(new byte[] { 10, 20, 30, 40 }, new[] { so2.Material.Diffuse.Red, so2.Material.Diffuse.Green, so2.Material.Diffuse.Blue, so2.Material.Diffuse.Alpha });
			Assert.Equal(8f, so2.Material.SpecularSharpness);
			Assert.False(so2.Material.SpecularEnable);
			var light2 = (Light)scene.Lights[0];
			Assert.Equal(D3DUT.LightType.Point, light2.Type);
			Assert.Equal(new Vector3D(1, 2, 3), light2.Position);
			Assert.Equal(7f, light2.Range);
			Assert.True(scene.ShowSceneOrigin);
			Assert.Equal(2.5f, scene.SceneOriginSize);

			// The camera goes through the same round trip on its own.
			var camera = RoundTrip(new Camera { Position = new Vector3D(1, 2, 3), Target = new Vector3D(0, 1, 0), ProjectionType = ProjectionType.Orthogonal, Scale = 4, ZFarPlane = 50 });
			Assert.Equal(new Vector3D(1, 2, 3), camera.Position);
			Assert.Equal(new Vector3D(0, 1, 0), camera.Target);
			Assert.Equal(ProjectionType.Orthogonal, camera.ProjectionType);
			Assert.Equal(4f, camera.Scale);
			Assert.Equal(50f, camera.ZFarPlane);
		}

		[Fact]
		public void InternalCameraKeepsTheFarPlaneOfTheCamera()
		{
			// Only ZFarPlane is set. With UseInternalCamera, the projection must still end near a
			// far plane of 1000.
			var camera = new Camera { ZFarPlane = 1000 };
			var scene = new D3DUTScene(new Scene { SceneObjects = UniformDataArray.FromArray(new[] { ObjectOf(Primitives(), VertexAttributes.None) }) });
			var runtime = new D3DUT.Runtime(200, 100, "far plane");
			D3DUT.Device device = null;
			runtime.DeviceCreated += (sender, d) => device = d;
			runtime.CreateDevice();
			var d3dutCamera = new D3DUTCamera(camera, scene, new D3DUTRendererParameters { UseInternalCamera = true });
			d3dutCamera.Update(runtime);
			d3dutCamera.SetCamera(device);
			runtime.Dispose();
			// the far plane of a perspective projection is M43 / (1 - M33)
			D3DUT.Matrix projection = device.Transform.Projection;
			// With M33 = f / (f − n) and M43 = −n·f / (f − n), we get 1 − M33 = −n / (f − n), so
			// the quotient is f whatever the near plane. The range allows for float rounding.
			Assert.InRange(projection.M43 / (1 - projection.M33), 990f, 1010f);
		}

		[Fact]
		public void CameraCopyHasAProjectionOfItsOwn()
		{
			var camera = new Camera();
			// A matrix with 2 in its first place is read into the copy. The original must still
			// show 1, so the copy has a projection of its own rather than a shared one.
			var copy = (Camera)camera.DeepCopy();
			using (var reader = new XmlTextReader(new StringReader("<p>2 0 0 0 0 2 0 0 0 0 1 0 0 0 0 1</p>")))
			{
				// Read puts the reader on the <p> element before ReadData reads its numbers.
				reader.Read();
				copy.ProjectionTransform.ReadData(reader);
			}
			Assert.Equal(new[] { 1f, 2f }, new[] { camera.ProjectionTransform[0, 0], copy.ProjectionTransform[0, 0] });
		}

		[Fact]
		public void VertexBufferIsRebuiltForNewPointsAndNewAttributes()
		{
			UnstrGrid grid = Primitives();
			var so = ObjectOf(grid, VertexAttributes.ColorRGBA);
			var buffer = new D3DUTVertexBuffer();
			buffer.Update(null, so);
			var colored = (D3DUT.VertexBuffer)Field(buffer, "vertexBuffer");
			// Assigning a point to itself counts as a change, so the next Update must rebuild the
			// buffer and dispose the old one.
			grid.Points[0] = grid.Points[0];
			buffer.Update(null, so);
			Assert.True(colored.Disposed);
			// A change of vertex kind also rebuilds, now with PositionOnly vertices.
			so.PrefferedVertexAttributes = VertexAttributes.None;
			buffer.Update(null, so);
			Assert.IsType<D3DUT.CustomVertex.PositionOnly[]>(Data(Field(buffer, "vertexBuffer")));
		}

		[Fact]
		public void IndexBufferDisposesItsOldBuffersWhenTheCellsChange()
		{
			UnstrGrid grid = Primitives();
			var vertices = new D3DUTVertexBuffer();
			vertices.Update(null, ObjectOf(grid, VertexAttributes.None));
			UniformDataArray cells = grid.GetCells("Slice");
			var indices = new D3DUTIndexBuffer();
			indices.Update(null, cells, vertices);
			var old = (D3DUT.IndexBuffer[])Field(indices, "indexBuffer");
			// The same self-assignment on the cells means every old index buffer must be disposed
			// by the next Update.
			cells[0] = cells[0];
			indices.Update(null, cells, vertices);
			Assert.All(old, b => Assert.True(b.Disposed));
		}

		[Fact]
		public void MaterialFollowsItsEnableSwitch()
		{
			var material = new Jaldefen.Fennonia.UnstrGridRendering.Material { Diffuse = new ColorRGBA(10, 20, 30, 255) };
			var d3dutMaterial = new D3DUTMaterial();
			// Updates with the switch and reads back the diffuse green. The sequence true, false,
			// true must give 20, 0, 20, so the switch takes effect on every Update.
			Func<bool, int> green = enable =>
			{
				d3dutMaterial.Update(material, enable);
				return ((D3DUT.Material)Field(d3dutMaterial, "d3dutMaterial")).Diffuse.G;
			};
			Assert.Equal(new[] { 20, 0, 20 }, new[] { green(true), green(false), green(true) });
		}

		[Fact]
		public void SceneObjectCopyKeepsItsFrame()
		{
			var so = ObjectOf(Primitives(), VertexAttributes.None);
			// DeepCopy must carry over the frame set here.
			so.SetFrame(2);
			Assert.Equal(2, ((SceneObject)so.DeepCopy()).frame);
		}

		[Fact]
		public void SceneCopyKeepsTheFrameItShows()
		{
			var scene = new Scene { SceneObjects = UniformDataArray.FromArray(new[] { ObjectOf(Primitives(), VertexAttributes.None) }), Frame = 3 };
			Assert.Equal(3, ((Scene)scene.DeepCopy()).Frame);
		}

		[Fact]
		public void SceneWithoutObjectsCanBeCopiedAndWritten()
		{
			// A null SceneObjects must stay null through DeepCopy and through a write and read,
			// and neither may throw.
			Assert.Null(((Scene)new Scene().DeepCopy()).SceneObjects);
			Assert.Null(RoundTrip(new Scene()).SceneObjects);
		}

		[Fact]
		public void SceneMidPointIsMovedByTheGridsTransformLikeItsCorners()
		{
			var grid = Primitives();
			// A row-major 4 × 4 matrix with 2 as the fourth entry of the first row. MoveToContent
			// puts the reader on <transform>.
			using (var reader = new XmlTextReader(new StringReader("<transform>1 0 0 2 0 1 0 0 0 0 1 0 0 0 0 1</transform>")))
			{
				reader.MoveToContent();
				grid.Transform.ReadData(reader);
			}
			var d3dutScene = new D3DUTScene(new Scene { SceneObjects = UniformDataArray.FromArray(new[] { ObjectOf(grid, VertexAttributes.None) }) });
			// The box x −1…1 moved by 2 gives MaxPoint.X = 3 and MidPoint.X = 0 + 2 = 2, so the
			// mid point moves like the corners.
			Assert.Equal(3.0, d3dutScene.MaxPoint.X, 6);
			Assert.Equal(2.0, d3dutScene.MidPoint.X, 6);
		}
	}
}
