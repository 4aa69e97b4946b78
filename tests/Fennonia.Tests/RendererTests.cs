/*
 * Tests the Managed DirectX rendering modules, either by running them from maps built as XML text
 * or by driving their wrapper classes directly on a bare device. VolumeSource and PickerSource are
 * test-only modules that feed a volume and a picker into maps. Helpers assemble the XML, read
 * private fields through reflection, and poll conditions with a time limit. Window tests go
 * through RunWindow, which runs the map on a worker thread, waits until the caption's form is
 * visible and renderer R is looping, and hands control to a callback. Key and mouse events are
 * then raised on the form's own thread, and the run is cancelled and joined at the end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.UnstrGridRendering;
using Jaldefen.Fennonia.UnstrGridRendering.Legend;
using Jaldefen.Fennonia.Visualization;
using Xunit;
using D3D = Microsoft.DirectX.Direct3D;
using Module = Jaldefen.Fennonia.Core.Module;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>A volume of 4 x 3 x 5 Scalars, the value at (x, y, z) 60x + 10y + z, made for the tests: no module gives a RegGridND.</summary>
	public class VolumeSource : Module
	{
		/// <summary>
		/// The single output port carries a RegGridND.
		/// </summary>
		public VolumeSource()
		{
			AddOutPort("Volume", typeof(RegGridND));
		}

		public override void Execute()
		{
			// The array is indexed [x, y, z]; for example, (1, 2, 3) holds 60 + 20 + 3 = 83.
			var values = new FennoniaArray(typeof(Scalar), 4, 3, 5);
			for (int x = 0; x < 4; x++)
				for (int y = 0; y < 3; y++)
					for (int z = 0; z < 5; z++)
						values[x, y, z] = new Scalar(60 * x + 10 * y + z);
			var volume = new RegGridND();
			volume.AddPointAttrs("Density", values);
			SetOutput("Volume", volume, IsAllDataSame());
		}
	}

	/// <summary>One picker of a 200 x 100 window, the same at each run, made for the tests: only a renderer window gives one.</summary>
	public class PickerSource : Module
	{
		/// <summary>
		/// The picker is built once per module instance, so every run puts the same object on the
		/// port.
		/// </summary>
		private readonly BasePicker picker = new BasePicker(new Size(200, 100), new Camera());

		public PickerSource()
		{
			AddOutPort("Picker", typeof(BasePicker));
		}

		public override void Execute()
		{
			SetOutput("Picker", picker, true);
		}
	}

	/// <summary>The Managed DirectX renderers, legends, volume cut, textures and mouse (002, part 2), each run from a map, and the rules they rest on.</summary>
	public class RendererTests
	{
		/// <summary>
		/// A type name without a dot is taken as a class of the UnstrGridRendering namespace, so
		/// "VolumeCutter" becomes a full name while "Jaldefen.Fennonia.Tests.VolumeSource" stays as
		/// written; the properties go inside config/Properties.
		/// </summary>
		static string Module(string type, string name, string properties = "")
		{
			return "<module type='" + (type.Contains(".") ? type : "Jaldefen.Fennonia.UnstrGridRendering." + type) + "' name='" + name + "'><config><Properties>" + properties + "</Properties></config></module>";
		}

		static string Link(string from, string outPort, string to, string inPort)
		{
			return "<connection from='" + from + "' out='" + outPort + "' to='" + to + "' in='" + inPort + "'/>";
		}

		/// <summary>The sample of every primitive as a scene with a light, into the renderer R.</summary>
		const string SceneOfPrimitives = "<module type='Jaldefen.Fennonia.UnstrGridRendering.TestModulePrimitives' name='Prim'/>" +
			"<module type='Jaldefen.Fennonia.UnstrGridRendering.SceneObjectComposer' name='Obj'><config><Properties>" +
			"<PrefferedVertexAttributes>ColorRGBA</PrefferedVertexAttributes><ShowBoundingBox>True</ShowBoundingBox></Properties></config></module>" +
			"<module type='Jaldefen.Fennonia.UnstrGridRendering.LightModule' name='L'/>" +
			"<module type='Jaldefen.Fennonia.UnstrGridRendering.SceneComposer' name='S'/>" +
			"<connection from='Prim' out='outUnstrGrid' to='Obj' in='inUnstrGrid'/><connection from='Obj' out='outSceneObject' to='S' in='inSceneObjects'/>" +
			"<connection from='L' out='outLight' to='S' in='inLights'/><connection from='S' out='outScene' to='R' in='inScene'/>";

		/// <summary>
		/// The renderer is always named R, because SceneOfPrimitives connects into R and RunWindow
		/// reads the module R; its window is 200 x 150.
		/// </summary>
		static string Renderer(string type, string caption, string properties = "")
		{
			return Module(type, "R", "<Text>" + caption + "</Text><Width>200</Width><Height>150</Height>" + properties);
		}

		/// <summary>A field of the object or of its base classes.</summary>
		static object Get(object o, string name)
		{
			// DeclaredOnly only sees fields declared on one type, so the loop walks up the base
			// types until a field of that name is found; a field on a more derived type wins, and
			// if none matches a MissingFieldException is thrown.
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
				if (f != null)
					return f.GetValue(o);
			}
			throw new MissingFieldException(o.GetType().Name, name);
		}

		static void Until(Func<bool> condition, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
		{
			// It polls up to 200 times at 50 ms, about 10 seconds, then checks once more so the
			// assertion sees the final state; the caller's line number goes into the failure
			// message.
			for (int i = 0; i < 200 && !condition(); i++)
				Thread.Sleep(50);
			Assert.True(condition(), "waited in vain at line " + line);
		}

		static Form Window(string caption)
		{
			Form window = null;
			Until(() =>
			{
				try
				{
					// OpenForms may change while the map's thread opens or closes forms; the
					// InvalidOperationException this throws is swallowed, and Until simply tries
					// again. If several visible forms share the caption, the last one found is
					// returned.
					foreach (Form f in Application.OpenForms)
						if (f.Text == caption && f.Visible)
							window = f;
				}
				catch (InvalidOperationException)
				{
				}
				return window != null;
			});
			return window;
		}

		/// <summary>An event of the window (OnKeyDown, OnMouseMove...) raised and handled on the window's thread.</summary>
		static void Raise(Form window, string method, EventArgs e)
		{
			// The protected method is looked up on Control but invoked on the form, so any
			// override runs; Invoke waits until the handler has returned on the UI thread.
			window.Invoke((MethodInvoker)(() => typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(window, new object[] { e })));
		}

		static void Press(Form window, Keys key)
		{
			Raise(window, "OnKeyDown", new KeyEventArgs(key));
		}

		/// <summary>
		/// Runs the map on a thread of its own; once the window of the caption is open and the renderer R loops,
		/// hands them to <paramref name="whileOpen"/>, then cancels the run and waits for its end.
		/// </summary>
		static ModuleMap RunWindow(string mapXml, string caption, Action<Form, object, ModuleMap> whileOpen)
		{
			ModuleMap map = MapRunner.Load(mapXml);
			var runtime = new Jaldefen.Fennonia.Core.Runtime { Map = map };
			Exception error = null;
			// Execute blocks while the renderer loops, so it runs on its own thread; an exception
			// there would not fail the test by itself, so it is kept and asserted null after the
			// join.
			var thread = new Thread(() => { try { runtime.Execute(1); } catch (Exception e) { error = e; } });
			thread.Start();
			try
			{
				Form window = Window(caption);
				object renderer = Get(map.GetModule("R"), "renderer");
				// The callback only starts once the renderer's loop flag is set.
				Until(() => (bool)Get(renderer, "_doRendering"));
				whileOpen(window, renderer, map);
			}
			finally
			{
				// Being in finally, the run is cancelled and joined even when the callback's
				// assertions fail; the join gets 10 seconds.
				runtime.CancelExecute(false);
				Assert.True(thread.Join(10000));
			}
			Assert.Null(error);
			return map;
		}

		static D3D.Device Device()
		{
			// Each call creates a new hardware device on adapter 0 with no window handle and
			// default present parameters.
			return new D3D.Device(0, D3D.DeviceType.Hardware, IntPtr.Zero, D3D.CreateFlags.SoftwareVertexProcessing, new D3D.PresentParameters());
		}

		[Fact]
		public void SceneRendererModuleDrawsSceneAndLegendGivesPickerAndSavesPictures()
		{
			// The trailing separator is needed because picture paths are built by plain
			// concatenation, as in dir + "001.png".
			string dir = Path.Combine(Path.GetTempPath(), "fennonia-shots-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
			// The Timer drives R's frameNumber at 100 frames per second, and the legend goes from
			// F through Legend and Legends into R; the picker and picture saving are switched on.
			var map = RunWindow("<map>" + SceneOfPrimitives + Module("ColorMappingFunctionModule", "F") + Module("VolumeCutLegendModule", "Legend") +
				Module("LegendArrayComposer", "Legends") + Module("Timer", "T", "<fps>100</fps><numberOfFrames>1000</numberOfFrames>") +
				Link("T", "frameNumber", "R", "frameNumber") + Renderer("SceneRendererModule", "MDX test", "<PickerEnabled>True</PickerEnabled>" +
				"<PathSaveto>" + dir + "</PathSaveto><SavetextureFPS>10</SavetextureFPS>") +
				Link("F", "ColorFunction", "Legend", "inColorMappingFunction") + Link("Legend", "outLegend", "Legends", "inLegend") +
				Link("Legends", "outLegendArray", "R", "inLegendArray") + "</map>", "MDX test", (window, renderer, m) =>
			{
				// The client size is the Width and Height set in Renderer.
				Assert.Equal(new Size(200, 150), window.ClientSize);
				// the first scene reaches the renderer after its rendering starts
				Until(() => Get(renderer, "scene") is object s && Get(s, "sceneObjectWrappers") is Array a && a.Length > 0
					&& a.GetValue(0) is object o && Get(o, "vertexBuffer") is object b && Get(b, "vertexBuffer") != null);
				var objects = (Array)Get(Get(renderer, "scene"), "sceneObjectWrappers");
				// The first scene object's vertex data holds 48 entries.
				Assert.Equal(48, ((Array)Get(Get(Get(objects.GetValue(0), "vertexBuffer"), "vertexBuffer"), "data")).Length);
				// The legend renderer's composer holds exactly one legend from the
				// LegendArrayComposer.
				Assert.Single((System.Collections.IList)Get(Get(Get(renderer, "_lRenderer"), "_composer"), "dataList"));
				Until(() => ((Scene)MapRunner.Output(m, "S", "outScene")).Frame > 2);
				var picker = (BasePicker)Get(renderer, "_picker");
				int moves = 0, ups = 0;
				picker.MouseMove += (sender, e) => moves++;
				picker.MouseUp += (sender, e) => ups++;
				// Because Raise is synchronous, the counts can be checked at once: one move and no
				// button release.
				Raise(window, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, 10, 10, 0));
				Assert.Equal(new[] { 1, 0 }, new[] { moves, ups });

				// S saves a picture of the window's size as 001.png; the short sleep gives the
				// writing time to finish before the file is opened.
				Press(window, Keys.S);
				Until(() => File.Exists(dir + "001.png"));
				Thread.Sleep(100);
				using (var picture = new Bitmap(dir + "001.png"))
					Assert.Equal(new Size(200, 150), picture.Size);
				// After R is pressed twice, 500 ms apart, the folder holds between 3 and 9 files;
				// the range allows for timing.
				Press(window, Keys.R);
				Thread.Sleep(500);
				Press(window, Keys.R);
				Assert.InRange(Directory.GetFiles(dir).Length, 3, 9);

				// The switch to full screen is polled: the first present parameters must leave
				// windowed mode with a back buffer wider than 600, and F switches back.
				Press(window, Keys.F);
				var present = (D3D.PresentParameters[])Get(Get(renderer, "_runtime"), "presentParams");
				Until(() => !present[0].Windowed);
				Assert.True(present[0].BackBufferWidth > 600);
				Press(window, Keys.F);
				Until(() => present[0].Windowed);
				// The font starts disabled, and F1 enables it.
				Assert.False(((FontWrapper)Get(renderer, "font")).Enable);
				Press(window, Keys.F1);
				Assert.True(((FontWrapper)Get(renderer, "font")).Enable);
			});
			// After the run ends, R's outPicker port still holds the picker.
			Assert.IsType<BasePicker>(MapRunner.Output(map, "R", "outPicker"));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void StereoWallRendererModuleRendersIntoTwoWindows()
		{
			// The right-hand window is awaited first; the left one must then be open at the same
			// size, with one swap chain per window.
			RunWindow("<map>" + SceneOfPrimitives + Renderer("StereoWallRendererModule", "Wall") + "</map>", "Wall right", (window, renderer, m) =>
			{
				Assert.Equal(new Size(200, 150), Window("Wall left").ClientSize);
				Assert.Equal(2, ((D3D.SwapChain[])Get(renderer, "swapChain")).Length);
			});
		}

		[Fact]
		public void StereoSceneRendererModuleRendersBothEyesThroughTheStereoEffect()
		{
			// The anaglyph mode comes from the map's StereoMode; the left-eye render target is as
			// wide as the 200-pixel window.
			RunWindow("<map>" + SceneOfPrimitives + Renderer("StereoSceneRendererModule", "Anaglyph", "<StereoMode>anaglyph</StereoMode>") + "</map>", "Anaglyph", (window, renderer, m) =>
			{
				Assert.NotNull(Get(renderer, "effect"));
				Assert.Equal(StereoSceneRendererModule.Mode.anaglyph, ((RendererParameters)Get(renderer, "_rParams")).StereoMode);
				Assert.Equal(200, ((D3D.Texture)Get(renderer, "renderLeft")).GetSurfaceLevel(0).Description.Width);
			});
		}

		[Fact]
		public void VolumeCutterMovesItsCutWithTheKeysOfTheRendererWindow()
		{
			// R's outPicker is fed back into the cutter's picker input, so the cutter reads the
			// renderer window's keys; its quad goes through Obj and S into R.
			RunWindow("<map>" + Module("Jaldefen.Fennonia.Tests.VolumeSource", "V") + Module("ColorMappingFunctionModule", "F") +
				Module("VolumeCutter", "Cut", "<color>Extern</color>") +
				"<module type='Jaldefen.Fennonia.UnstrGridRendering.SceneObjectComposer' name='Obj'/><module type='Jaldefen.Fennonia.UnstrGridRendering.SceneComposer' name='S'/>" +
				Renderer("SceneRendererModule", "Cut test", "<PickerEnabled>True</PickerEnabled>") +
				Link("V", "Volume", "Cut", "data") + Link("F", "ColorFunction", "Cut", "ColorFunction") + Link("Cut", "quad", "Obj", "inUnstrGrid") +
				Link("Obj", "outSceneObject", "S", "inSceneObjects") + Link("S", "outScene", "R", "inScene") + Link("R", "outPicker", "Cut", "picker") + "</map>",
				"Cut test", (window, renderer, m) =>
			{
				Module cut = m.GetModule("Cut");
				// The picker only reaches the cutter once the renderer has given it, so this waits
				// for it.
				Until(() => Get(cut, "picker") != null);
				Func<float> z = () => (float)((Point3D)((UnstrGrid)MapRunner.Output(m, "Cut", "quad")).Points[0]).Z;
				// The quad starts at z -0.2; one Up press moves it to 0.2, and the texture's cut
				// value to 3.
				Assert.Equal(-0.2f, z(), 5);
				Press(window, Keys.Up);
				Assert.Equal(0.2f, z(), 5);
				Assert.Equal(3, Get(Get(cut, "texture"), "_cutValue"));
				// the moved quad reaches the renderer's vertex buffer
				Until(() => ((D3D.CustomVertex.PositionOnly[])Get(Get(Get(((Array)Get(Get(renderer, "scene"), "sceneObjectWrappers")).GetValue(0),
					"vertexBuffer"), "vertexBuffer"), "data"))[0].Z > 0.19f);
			});
		}

		/// <summary>
		/// Each case is checked on the function and on its DeepCopy, and alpha is always 255.
		/// </summary>
		[Theory]
		[InlineData(FunctionEnum.Grey, 0f, 0, 0, 0)]
		[InlineData(FunctionEnum.Grey, 0.5f, 127, 127, 127)]
		[InlineData(FunctionEnum.Grey, 1f, 255, 255, 255)]
		[InlineData(FunctionEnum.GreyInverse, 0f, 255, 255, 255)]
		[InlineData(FunctionEnum.GreyInverse, 1f, 0, 0, 0)]
		[InlineData(FunctionEnum.BlueToRed, 0f, 0, 0, 0)]
		[InlineData(FunctionEnum.BlueToRed, 0.5f, 52, 180, 116)]
		[InlineData(FunctionEnum.BlueToRed, 1f, 255, 0, 0)]
		public void ColorMappingFunctionModuleGivesItsFunctionColoursAtTheEndsAndMiddle(FunctionEnum function, float value, int r, int g, int b)
		{
			var map = MapRunner.Run("<map>" + Module("ColorMappingFunctionModule", "F", "<functions>" + function + "</functions>") + "</map>");
			var f = (ColorMappingFunction)MapRunner.Output(map, "F", "ColorFunction");
			foreach (ColorMappingFunction g2 in new[] { f, (ColorMappingFunction)f.DeepCopy() })
			{
				ColorRGBA c = g2.GetColor(value);
				Assert.Equal(new[] { r, g, b, 255 }, new int[] { c.Red, c.Green, c.Blue, c.Alpha });
			}
		}

		[Fact]
		public void VolumeCutLegendModuleDrawsTheColourScaleOfItsFunction()
		{
			// The legend is 60 x 120 at x 7; the 5 in the expected rectangle is not set in the
			// map.
			var map = MapRunner.Run("<map>" + Module("ColorMappingFunctionModule", "F", "<functions>BlueToRed</functions>") +
				Module("VolumeCutLegendModule", "Legend", "<sizeX>60</sizeX><sizeY>120</sizeY><locationX>7</locationX>") +
				Link("F", "ColorFunction", "Legend", "inColorMappingFunction") + "</map>");
			var legend = (BaseLegend)MapRunner.Output(map, "Legend", "outLegend");
			Assert.Equal(new Rectangle(7, 5, 60, 120), legend.Rectangle);
			Bitmap bitmap = legend.Bitmap;
			Assert.Equal(new Size(60, 120), bitmap.Size);
			Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(0, 60).ToArgb());
			Assert.Equal(Color.White.ToArgb(), bitmap.GetPixel(45, 5).ToArgb());
			// the scale runs from the top (value 1) to the bottom (value 0)
			Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), bitmap.GetPixel(40, 10).ToArgb());
			// The middle row, y 60 of 120, has BlueToRed's colour at 0.5 from the theory above,
			// (52, 180, 116).
			Assert.Equal(Color.FromArgb(52, 180, 116).ToArgb(), bitmap.GetPixel(40, 60).ToArgb());
		}

		[Theory]
		[InlineData(AxisEnum.Z, 2, 4, 3, 1, 2, 82)]
		[InlineData(AxisEnum.X, 1, 3, 5, 2, 3, 83)]
		[InlineData(AxisEnum.Y, 1, 4, 5, 3, 4, 194)]
		public void VolumeCutTextureHoldsThePlaneOfTheVolume(AxisEnum axis, int cut, int width, int height, int u, int v, int expected)
		{
			// The bytes follow VolumeSource's formula in x, y, z order; the largest, 60*3 + 10*2 +
			// 4 = 204, fits in a byte.
			var data = new byte[4 * 3 * 5];
			for (int x = 0, i = 0; x < 4; x++)
				for (int y = 0; y < 3; y++)
					for (int z = 0; z < 5; z++)
						data[i++] = (byte)(60 * x + 10 * y + z);
			var texture = new TextureVolCut(4, 3, 5, data, cut, axis) { Rgbtable = true };
			texture.Update(Device());
			// Z cuts give x by y (4 x 3), X cuts give y by z (3 x 5), and Y cuts give x by z (4 x
			// 5). Texels are read row by row: Z at 2, (1, 2) holds 60 + 20 + 2 = 82; X at 1, (2,
			// 3) holds 60 + 20 + 3 = 83; Y at 1, (3, 4) holds 180 + 10 + 4 = 194.
			Assert.Equal(new Size(width, height), new Size(texture.Texture.GetSurfaceLevel(0).Description.Width, texture.Texture.GetSurfaceLevel(0).Description.Height));
			// The texel layout is a private nested type, so it is looked up by reflection to lock
			// the texture as an array of width * height texels.
			Array texels = texture.Texture.LockRectangle(typeof(TextureVolCut).GetNestedType("pix", BindingFlags.NonPublic), 0, D3D.LockFlags.None, width * height);
			Assert.Equal(width * height, texels.Length);
			object texel = texels.GetValue(v * width + u);
			Assert.Equal(new[] { expected, expected, expected }, new[] { "R", "G", "B" }.Select(n => (int)(byte)texel.GetType().GetField(n).GetValue(texel)));
		}

		[Fact]
		public void PickerSelectionLineGoesFromTheCameraThroughThePointClicked()
		{
			var projection = new Transform3D();
			using (var reader = new XmlTextReader(new StringReader("<p>2 0 0 0 0 4 0 0 0 0 1 0 0 0 0 1</p>")))
			{
				reader.Read();
				projection.ReadData(reader);
			}
			var camera = new Camera { Position = new Vector3D(5, 0, 0), Target = new Vector3D(0, 0, 0), UpVector = new Vector3D(0, 1, 0), ProjectionTransform = projection };
			var picker = new BasePicker(new Size(200, 100), camera);
			// Clicking (150, 75) in 200 x 100 gives screen coordinates x = 150/100 - 1 = 0.5 and y
			// = 1 - 75/50 = -0.5. The diagonal 2, 4 inverts them to 0.25 and -0.125, and with the
			// camera at (5, 0, 0) looking at the origin, depth 1 becomes -1 in x.
			picker.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 150, 75, 0));
			// (0.5, -0.5) on the screen (right of and below its middle), through the inverse projection, then out of the view:
			// ahead along -x, +z to the right, +y up
			Vector3D line = picker.SelectionLine;
			Assert.Equal(new[] { -1, -0.125, 0.25 }, new[] { line.X, line.Y, line.Z });
		}

		[Fact]
		public void SceneWrapperSkipsEmptyEntriesOfItsArrays()
		{
			var grid = (UnstrGrid)MapRunner.Output(MapRunner.Run("<map><module type='Jaldefen.Fennonia.UnstrGridRendering.TestModulePrimitives' name='P'/></map>"), "P", "outUnstrGrid");
			var so = new SceneObject { UnstructuredGrid = grid };
			var wrapper = new SceneWrapper(new Scene
			{
				SceneObjects = UniformDataArray.FromArray(new[] { null, so }),
				Lights = UniformDataArray.FromArray(new[] { null, new Light() })
			});
			wrapper.Update(Device());
			// The null entries are skipped, so the first wrapper wraps so, and there is exactly
			// one light wrapper.
			Assert.Same(so, Get(((Array)Get(wrapper, "sceneObjectWrappers")).GetValue(0), "sceneObject"));
			Assert.Single((Array)Get(wrapper, "lightWrappers"));
			Assert.Equal(0.025, wrapper.MidPoint.Y, 6);
			// A scene whose only entry is null still gives a midpoint, with X equal to 0.
			Assert.Equal(0.0, new SceneWrapper(new Scene { SceneObjects = UniformDataArray.FromArray(new SceneObject[] { null }) }).MidPoint.X);
		}

		[Fact]
		public void TextureSourceGivesTheImageFileAsTexture()
		{
			string file = Path.GetTempFileName();
			using (var image = new Bitmap(5, 3))
				image.Save(file, System.Drawing.Imaging.ImageFormat.Png);
			// The second path names no file: the path is kept, and after Update the texture stays
			// null instead of the call failing.
			foreach (string path in new[] { file, file + ".missing" })
			{
				var map = MapRunner.Run("<map>" + Module("TextureSource", "T", "<texturePath>" + path + "</texturePath>") + "</map>");
				var texture = (TextureObject)MapRunner.Output(map, "T", "outTexture");
				Assert.Equal(path, texture.Path);
				texture.Update(Device());
				if (path == file)
					Assert.Equal(5, texture.Texture.GetSurfaceLevel(0).Description.Width);
				else
					Assert.Null(texture.Texture);
			}
			File.Delete(file);
		}

		[Fact]
		public void MouseInteractorMovesTheCameraByThePointerMovement()
		{
			var map = MapRunner.Load("<map>" + Module("MouseInteractor", "M", "<outVector>True</outVector>") + Module("CameraModule", "C", "<inPosition>True</inPosition>") +
				Link("M", "outVector", "C", "inPosition") + "</map>");
			var runtime = new Jaldefen.Fennonia.Core.Runtime { Map = map };
			Point start = new Point(100, 100);
			Cursor.Position = start;
			// The cursor starts at (100, 100) and moves by (+30, -20) at step 1; after two steps
			// the camera sits at (0.3, -0.2, 0), so 30 pixels become 0.3.
			runtime.StepChanged += (sender, e) => { if (runtime.Step == 1) Cursor.Position = new Point(start.X + 30, start.Y - 20); };
			runtime.Execute(2);
			Assert.Equal(new Vector3D(0.3, -0.2, 0), ((Camera)MapRunner.Output(map, "C", "outCamera")).Position);
		}

		[Fact]
		public void RendererModulesKeepTheirSettingsInTheMapAndInCopies()
		{
			string file = Path.GetTempFileName();
			var map = MapRunner.Load("<map>" + Renderer("StereoSceneRendererModule", "Stereo", "<StereoMode>interlaced_vertical</StereoMode><PathSaveto>" +
				Path.GetTempPath() + "</PathSaveto><SavetextureFPS>5</SavetextureFPS>") + "</map>");
			// The settings go through a save and reload, then through DeepCopy, and must survive
			// both; PathSaveto and SavetextureFPS come back as Path and SaveToTextureFPS.
			map.SaveIntoXML(file);
			map.LoadFromXML(file);
			File.Delete(file);
			var module = (StereoSceneRendererModule)map.GetModule("R");
			foreach (StereoSceneRendererModule m in new[] { module, (StereoSceneRendererModule)module.DeepCopy() })
			{
				Assert.Equal(StereoSceneRendererModule.Mode.interlaced_vertical, m.StereoMode);
				Assert.Equal(Path.GetTempPath(), m.Path);
				Assert.Equal(5, m.SaveToTextureFPS);
			}
		}

		[Fact]
		public void VolumeCutterTakesAnExternalColourFunctionOnce()
		{
			var map = MapRunner.Load("<map>" + Module("VolumeCutter", "Cut", "<color>Extern</color>") + "</map>");
			var cut = (VolumeCutter)map.GetModule("Cut");
			// The loaded cutter is already Extern, and setting Extern again must not add a second
			// ColorFunction port; GreyScale removes it.
			cut.ColorMode = ColorEnum.Extern;
			Assert.Single(cut.InPorts, p => p.Name == "ColorFunction");
			cut.ColorMode = ColorEnum.GreyScale;
			Assert.DoesNotContain(cut.InPorts, p => p.Name == "ColorFunction");
		}

		[Fact]
		public void MouseInteractorGivesThePressedButtonsInItsVectorAlone()
		{
			var map = MapRunner.Load("<map>" + Module("MouseInteractor", "M", "<outVector>True</outVector>") + "</map>");
			// the buttons that Mono's forms hold for the pointer of the X display
			FieldInfo buttons = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("MouseState", BindingFlags.NonPublic | BindingFlags.Static);
			// The button state is a static field of Mono's X11 backend, so it is reset in finally
			// to keep other tests from seeing a pressed button.
			buttons.SetValue(null, MouseButtons.Left);
			try
			{
				new Jaldefen.Fennonia.Core.Runtime { Map = map }.Execute(1);
			}
			finally
			{
				buttons.SetValue(null, MouseButtons.None);
			}
			Assert.Equal(1.0, ((Vector3D)MapRunner.Output(map, "M", "outVector")).Z);
		}

		[Fact]
		public void SceneRendererModuleForAMissingSecondScreenGoesFullScreenOnTheFirst()
		{
			// The map asks for the Secondary screen, and F must still bring the window into
			// full-screen presentation.
			RunWindow("<map>" + SceneOfPrimitives + Renderer("SceneRendererModule", "Second screen", "<Screen>Secondary</Screen>") + "</map>", "Second screen", (window, renderer, m) =>
			{
				Press(window, Keys.F);
				var present = (D3D.PresentParameters[])Get(Get(renderer, "_runtime"), "presentParams");
				Until(() => !present[0].Windowed);
			});
		}

		[Fact]
		public void VolumeCutterTakesTheKeysRightAfterARestart()
		{
			var map = MapRunner.Load("<map>" + Module("Jaldefen.Fennonia.Tests.VolumeSource", "V") + Module("Jaldefen.Fennonia.Tests.PickerSource", "P") +
				Module("VolumeCutter", "Cut") + Link("V", "Volume", "Cut", "data") + Link("P", "Picker", "Cut", "picker") + "</map>");
			var runtime = new Jaldefen.Fennonia.Core.Runtime { Map = map };
			runtime.Execute(1);
			var picker = (BasePicker)MapRunner.Output(map, "P", "Picker");
			// the restart drops the cut's texture until the cut runs again
			runtime.StepChanged += (sender, e) => picker.OnKeyDown(new KeyEventArgs(Keys.Down));
			runtime.Execute(1);
			Assert.Equal(-0.2f, (float)((Point3D)((UnstrGrid)MapRunner.Output(map, "Cut", "quad")).Points[0]).Z, 5);
		}

		static SceneWrapper SceneOf(UnstrGrid grid)
		{
			return new SceneWrapper(new Scene { SceneObjects = UniformDataArray.FromArray(new[] { new SceneObject { UnstructuredGrid = grid } }) });
		}

		[Fact]
		public void InternalCameraKeepsTheFarPlaneOfTheCamera()
		{
			// UseInternalCamera is set, and a default Camera is passed in.
			var camera = new CameraWrapper(new Camera(), SceneOf(SceneTests.Primitives()), new RendererParameters { UseInternalCamera = true });
			camera.Update(new Size(200, 100));
			D3D.Device device = Device();
			camera.SetCamera(device);
			// the far plane of a perspective projection is M43 / (1 - M33): the camera's 100
			Microsoft.DirectX.Matrix projection = device.Transform.Projection;
			// The range allows for float rounding around 100.
			Assert.InRange(projection.M43 / (1 - projection.M33), 99f, 101f);
		}

		[Fact]
		public void SceneWrapperCentresOnTheTransformedGrid()
		{
			UnstrGrid grid = SceneTests.Primitives();
			// The matrix text translates by 10 along x, and the scene's midpoint follows to X 10.
			using (var reader = new XmlTextReader(new StringReader("<t>1 0 0 10 0 1 0 0 0 0 1 0 0 0 0 1</t>")))
			{
				reader.Read();
				grid.Transform.ReadData(reader);
			}
			Assert.Equal(10.0, SceneOf(grid).MidPoint.X, 6);
		}

		[Fact]
		public void LightWrapperRebuildsTheLightsMarkerOnlyWhenTheLightChanges()
		{
			D3D.Device device = Device();
			var light = new Light();
			var wrapper = new LightWrapper();
			wrapper.Update(device, light);
			var marker = (D3D.VertexBuffer)Get(wrapper, "vertexBuffer");
			// Updating with the unchanged light keeps the same marker buffer; changing Range
			// builds a new one and disposes the old.
			wrapper.Update(device, light);
			Assert.Same(marker, Get(wrapper, "vertexBuffer"));
			light.Range = 5;
			wrapper.Update(device, light);
			Assert.NotSame(marker, Get(wrapper, "vertexBuffer"));
			Assert.True(marker.Disposed);
		}

		[Fact]
		public void VertexBufferWrapperIsRebuiltForNewPointsAndNewAttributes()
		{
			UnstrGrid grid = SceneTests.Primitives();
			var so = new SceneObject { UnstructuredGrid = grid, PrefferedVertexAttributes = VertexAttributes.ColorRGBA };
			var vertices = new VertexBufferWrapper();
			vertices.Update(Device(), so);
			var colored = (D3D.VertexBuffer)Get(vertices, "vertexBuffer");
			// Writing an entry back unchanged is enough for the next Update to dispose the old
			// buffer; with no preferred attributes the data becomes position-only.
			grid.Points[0] = grid.Points[0];
			vertices.Update(Device(), so);
			Assert.True(colored.Disposed);
			so.PrefferedVertexAttributes = VertexAttributes.None;
			vertices.Update(Device(), so);
			Assert.IsType<D3D.CustomVertex.PositionOnly[]>(Get(Get(vertices, "vertexBuffer"), "data"));
		}

		[Fact]
		public void IndexBufferWrapperDisposesItsOldBuffersWhenTheCellsChange()
		{
			UnstrGrid grid = SceneTests.Primitives();
			var vertices = new VertexBufferWrapper();
			vertices.Update(Device(), new SceneObject { UnstructuredGrid = grid });
			UniformDataArray cells = grid.GetCells("Slice");
			var indices = new IndexBufferWrapper();
			indices.Update(Device(), cells, vertices);
			var old = (D3D.IndexBuffer[])Get(indices, "indexBuffer");
			// As with the vertices, writing a cell back unchanged makes the next Update dispose
			// every old index buffer.
			cells[0] = cells[0];
			indices.Update(Device(), cells, vertices);
			Assert.All(old, b => Assert.True(b.Disposed));
		}

		[Fact]
		public void MaterialWrapperFollowsItsEnableSwitch()
		{
			var material = new Jaldefen.Fennonia.UnstrGridRendering.Material { Diffuse = new ColorRGBA(10, 20, 30, 255) };
			var wrapper = new MaterialWrapper();
			D3D.Device device = Device();
			Func<bool, int> green = enable =>
			{
				wrapper.Update(material, enable);
				wrapper.SetMaterial(device);
				return device.Material.Diffuse.G;
			};
			// The diffuse green is 20 while enabled and 0 while disabled, and enabling it again
			// restores 20.
			Assert.Equal(new[] { 20, 0, 20 }, new[] { green(true), green(false), green(true) });
		}

		[Fact]
		public void LegendRendererLeavesTheDeviceWhenDisposed()
		{
			D3D.Device device = Device();
			new LegendRenderer(device).Dispose();
			// Once the legend renderer is disposed, the device can be reset without an exception.
			Assert.Null(Record.Exception(() => device.Reset(new D3D.PresentParameters())));
		}
	}
}
