/*
 * Builds an animation by pulling the same scene input once per frame. On the first Execute after a
 * simulation start it loops MeshCount times: it publishes each index on meshIndex, refreshes the
 * sceneObject input, deep-copies the result into a UniformDataArray and tags the copy with its
 * frame number. The filled array is cached and sent on sceneObejcArray, and later Execute calls
 * resend it until SimulationStarted clears the cache. MeshCount is saved to and restored from the
 * module's XML configuration.
 */
using System;

using System.Xml;
using System.ComponentModel;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;


namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// This module transforms single object to sequence of meshes according
	/// to set configuration
	/// </summary>
	[PortInfo("sceneObject", "Sigle frame to render.")]
	[PortInfo("sceneObejcArray", "Array containig all frames.")]
	[PortInfo("meshIndex", "Frame index to load.")]
	class AnimationComposer:Module
	{
		private int meshCount;
		/// <summary>
		/// Cache of deep-copied frames; null means the frames must be rebuilt on the next Execute,
		/// which is the state after construction and after each simulation start.
		/// </summary>
		private UniformDataArray dataArray;
		[Category("Animation")]
		[Description("number of meshes in animation")]
		public int MeshCount
		{
			get { return meshCount; }
			set { meshCount = value; }
		}

		public AnimationComposer()
			: base()
		{
			meshCount = 5;
			AddOutPort("sceneObejcArray", typeof(UniformDataArray), true);
			// meshIndex is set from inside Execute so upstream modules know which frame to produce
			// before the input is pulled.
			AddOutPort("meshIndex", typeof(Integer), false);

			AddInPort("sceneObject", typeof(SceneObject),true,false); 
			
			dataArray = null;
			SimulationStarted+=new SimulationStartedEventHandler(AnimationComposer_SimulationStarted);
		}

		/// <summary>
		/// Dropping the cache forces the next Execute to regenerate every frame for the new run.
		/// </summary>
		void AnimationComposer_SimulationStarted(object source)
		{
			dataArray=null;
		}

		public override void Execute()
		{
			if (dataArray == null)
			{
				dataArray = new UniformDataArray(typeof(SceneObject), meshCount);
				// Example: with MeshCount 5 the input is refreshed five times with meshIndex 0 to
				// 4, and array slot k holds the copy made for index k, stamped with SetFrame(k).
				for (Integer i = 0; i < meshCount; i++)
				{
					//set index
					this.SetOutput("meshIndex", i);
					//get new data
					this.UpdateInput("sceneObject");
					//make it persistent
					dataArray[(int)i] = GetInput("sceneObject").DeepCopy();
					//set the frame
					((SceneObject)dataArray[(int)i]).SetFrame(i);
				}
				SetOutput("sceneObejcArray", dataArray,false);
			}
			else
			{
				// Later calls resend the cached array without pulling the input again.
				SetOutput("sceneObejcArray", dataArray, true);
			}
		}

		/// <summary>
		/// Produces a Properties child holding one meshCount element, with the CLR type name as an
		/// attribute and the value as text, in the form ReadConfig parses back.
		/// </summary>
		public override void WriteConfig(XmlElement config)
		{
			XmlElement properties = config.OwnerDocument.CreateElement("Properties");
			XmlElement newP;
	
			newP = config.OwnerDocument.CreateElement("meshCount");
			newP.SetAttribute("type", meshCount.GetType().FullName);
			newP.InnerText = meshCount.ToString();
			properties.AppendChild(newP);
			config.AppendChild(properties);
			
		}

		public override void ReadConfig(XmlElement config)
		{
			foreach (XmlElement xEl in config.ChildNodes)
			{
				if (xEl.Name == "Properties")
				{
					foreach (XmlElement xTmp in xEl.ChildNodes)
					{
						switch (xTmp.Name)
						{
							case "meshCount":
								meshCount=FromString.GetInt(xTmp.InnerText,-1);
								break;
						}
					}
				}                
			}

		}
	}
}
