using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Module that composes Scene from SceneObjects and a Light.
	/// </summary>
	[ModuleInfo("Fennonia", "Composes Scene from scene objects and a light.")]
	[PortInfo("inSceneObjects", "SceneObject, or UniformDataArray of SceneObjects (e.g. the frames of AnimationComposer).")]
	[PortInfo("inLights", "Light of the scene.")]
	[PortInfo("outScene", "Scene that is supposed to be rendered.")]
	public class SceneComposer : Module
	{
		/// <summary>
		/// One Scene lives as long as the module. Every run hands out this same instance, so
		/// ShowSceneOrigin and SceneOriginSize write straight into what the renderer holds.
		/// </summary>
		Scene scene;

		/// <summary>
		/// Show or hide the axes of the scene's origin.
		/// </summary>
		[Category("Scene"), DefaultValue(false)]
		[Description("Show/hide the axes of the scene's origin.")]
		public bool ShowSceneOrigin
		{
			get
			{
				return scene.ShowSceneOrigin;
			}
			set
			{
				scene.ShowSceneOrigin = value;
			}
		}

		/// <summary>
		/// Length of the axes of the scene's origin.
		/// </summary>
		[Category("Scene"), DefaultValue(1.0f)]
		[Description("Length of the axes of the scene's origin.")]
		public float SceneOriginSize
		{
			get
			{
				return scene.SceneOriginSize;
			}
			set
			{
				scene.SceneOriginSize = value;
			}
		}

		/// <summary>
		/// Default constructor.
		/// </summary>
		public SceneComposer()
			: base()
		{
			AddInPort("inSceneObjects", typeof(DataObject), true);
			AddInPort("inLights", typeof(Light), false);
			AddOutPort("outScene", typeof(Scene));

			scene = new Scene();
		}

		/// <summary>
		/// Puts the scene objects and the light into the Scene; the renderer keeps the same Scene and
		/// sees the changes by its modification time.
		/// </summary>
		public override void Execute()
		{
			// This is taken before either input is applied, so the flag passed to SetOutput tells
			// whether any input changed on this run.
			bool same = IsAllDataSame();
			if (!IsDataSame("inSceneObjects"))
			{
				// A null input clears SceneObjects. A single SceneObject becomes an array of one.
				scene.SceneObjects = ToArray(GetInput("inSceneObjects"), typeof(SceneObject));
			}
			if (!IsDataSame("inLights"))
			{
				scene.Lights = ToArray(GetInput("inLights"), typeof(Light));
			}
			SetOutput("outScene", scene, same);
		}

		/// <summary>
		/// An array as it comes, a single object in an array of one; null for null.
		/// </summary>
		static UniformDataArray ToArray(IDataObject data, System.Type elemType)
		{
			// Null and existing arrays pass through unchanged. Casting null gives null, so no
			// array is created for an empty port.
			if (data == null || data is UniformDataArray)
			{
				return (UniformDataArray)data;
			}
			// For example, one Light on inLights becomes a UniformDataArray of element type Light
			// with length 1.
			UniformDataArray array = new UniformDataArray(elemType, 1);
			array[0] = data;
			return array;
		}
	}
}
