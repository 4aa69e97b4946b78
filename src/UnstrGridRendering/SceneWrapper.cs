/*
 * Mirrors a Scene into Direct3D wrapper objects and draws them. The constructor computes a
 * bounding box over the visible grids once. Update rebuilds or refreshes the object and light
 * wrappers only when the scene's ModificationTime differs from the last value seen. Draw then sets
 * the lights in array order and draws each object wrapper at the scene's current frame. Update
 * must run on a device before Draw has anything to show, and Dispose releases the object wrappers.
 */
using System;
using Microsoft.DirectX.Direct3D;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Wrapps the c# scene class into directx scene
	/// </summary>
	public class SceneWrapper : IDisposable
	{
		private SceneObjectWrapper[] sceneObjectWrappers;
		private LightWrapper[] lightWrappers;
		private SceneOrigin sceneOrigin;

		private Scene scene;

		/// <summary>
		/// Scene modification time seen by the last Update; it starts at 0.
		/// </summary>
		private long lmtScene;

		/// <summary>
		/// Axis-aligned box of the visible grids after each grid's Transform, plus the average of
		/// their transformed centres; only the constructor fills these, and Update does not
		/// recompute them.
		/// </summary>
		private Point3D minPoint;
		private Point3D midPoint;
		private Point3D maxPoint;

		public Point3D MinPoint
		{
			get { return minPoint; }
			set { minPoint = value; }
		}
		public Point3D MidPoint
		{
			get { return midPoint; }
			set { midPoint = value; }
		}
		public Point3D MaxPoint
		{
			get { return maxPoint; }
			set { maxPoint = value; }
		}

		/// <summary>
		/// Creates aa warapper for c# scene
		/// </summary>
		/// <param name="scene">Scene to wrap</param>
		public SceneWrapper(Scene scene)
		{
			this.scene = scene;
			lmtScene = 0;

			sceneOrigin = new SceneOrigin();
			UpdateBoundingBox();
		}

		/// <summary>
		/// Updates the wrapper and load all required textures and services
		/// </summary>
		public void Update(Device device)
		{

			// Nothing has changed since the last call, so the existing wrappers stay valid.
			if (lmtScene == scene.ModificationTime) { return; }
			lmtScene = scene.ModificationTime;

			int i;

			//loads scenee objects
			if (scene.SceneObjects != null)
			{
				// Null entries are skipped, so the wrappers are compacted: with SceneObjects [a,
				// null, b] there are two wrappers, wrapper 0 updated from a and wrapper 1 from b.
				i = 0;
				foreach (SceneObject so in scene.SceneObjects)
				{
					if (so != null)
					{
						i++;
					}
				}
				// The array is reallocated only when the non-null count changes; otherwise the
				// existing wrappers are reused and refreshed in place.
				if (sceneObjectWrappers == null || i != sceneObjectWrappers.Length)
				{
					sceneObjectWrappers = new SceneObjectWrapper[i];
					for (int j = 0; j < i; j++)
					{
						sceneObjectWrappers[j] = new SceneObjectWrapper();
					}
				}
				i = 0;
				for (int j = 0; j < scene.SceneObjects.Count; j++)
				{
					if (scene.SceneObjects[j] != null)
					{
						sceneObjectWrappers[i++].Update(device, (SceneObject)scene.SceneObjects[j]);
					}
				}
			}

			//loads light
			if (scene.Lights != null)
			{
				i = 0;
				foreach (Light li in scene.Lights)
				{
					if (li != null)
					{
						i++;
					}
				}
				// Lights follow the same compaction and reuse rule as scene objects.
				if (lightWrappers == null || i != lightWrappers.Length)
				{
					lightWrappers = new LightWrapper[i];
					for (int j = 0; j < i; j++)
					{
						lightWrappers[j] = new LightWrapper();
					}
				}
				i = 0;
				for (int j = 0; j < scene.Lights.Count; j++)
				{
					if (scene.Lights[j] != null)
					{
						lightWrappers[i++].Update(device, (Light)scene.Lights[j]);
					}
				}
			}
			if (scene.ShowSceneOrigin)
			{
				sceneOrigin.Update(device, scene.SceneOriginSize);
			}
		}

		/// <summary>
		/// Draw the scene.
		/// </summary>
		/// <param name="device">Device to draw the scene to.</param>
		public void Draw(Device device)
		{
			//set light
			if (lightWrappers != null)
			{
				// Light slot i is the position in the compacted array, so a null light in the
				// scene leaves no gap in the device light indices.
				int i = 0;
				foreach (LightWrapper w in lightWrappers)
				{
					w.SetLight(device, i);
					i++;
				}
			}

			//draws the scene
			if (sceneObjectWrappers != null)
			{
				foreach (SceneObjectWrapper w in sceneObjectWrappers)
				{
					w.Draw(device, scene.Frame);
				}
			}
			if (scene.ShowSceneOrigin)
			{
				sceneOrigin.Draw();
			}
		}
		/// <summary>
		/// calculates scene bounding box for camera settings
		/// </summary>
		private void UpdateBoundingBox()
		{
			// Min starts at the largest float and max at the smallest so that the first grid's
			// corners replace them; with no visible grid they keep these values and midPoint stays
			// at the origin.
			minPoint = new Point3D(Single.MaxValue, Single.MaxValue, Single.MaxValue);
			midPoint = new Point3D(0.0D, 0.0D, 0.0D);
			maxPoint = new Point3D(Single.MinValue, Single.MinValue, Single.MinValue);
			Point3D tempPoint;
			int k = 0;
			foreach (SceneObject so in scene.SceneObjects)
			{
				if (so != null && so.ShowSceneObject)
				{
					if (so.UnstructuredGrid != null && so.UnstructuredGrid.Points!=null)
					{
						// Each of the grid's own box points is converted to a float point and
						// moved by the grid's Transform before it is merged.
						tempPoint=new Point3D((float)so.UnstructuredGrid.BoundingBox.MinPoint[0], (float)so.UnstructuredGrid.BoundingBox.MinPoint[1], (float)so.UnstructuredGrid.BoundingBox.MinPoint[2]);
						tempPoint = so.UnstructuredGrid.Transform.Transform(tempPoint);
						if (minPoint.X > tempPoint.X)
						{
							minPoint.X = tempPoint.X;
						}
						if (minPoint.Y > tempPoint.Y)
						{
							minPoint.Y = tempPoint.Y;
						}
						if (minPoint.Z > tempPoint.Z)
						{
							minPoint.Z = tempPoint.Z;
						}
						tempPoint = new Point3D((float)so.UnstructuredGrid.BoundingBox.MaxPoint[0], (float)so.UnstructuredGrid.BoundingBox.MaxPoint[1], (float)so.UnstructuredGrid.BoundingBox.MaxPoint[2]);
						tempPoint = so.UnstructuredGrid.Transform.Transform(tempPoint);
						if (maxPoint.X < tempPoint.X)
						{
							maxPoint.X = tempPoint.X;
						}
						if (maxPoint.Y < tempPoint.Y)
						{
							maxPoint.Y = tempPoint.Y;
						}
						if (maxPoint.Z < tempPoint.Z)
						{
							maxPoint.Z = tempPoint.Z;
						}
						//compute center
						tempPoint = new Point3D((float)so.UnstructuredGrid.BoundingBox.MidPoint[0], (float)so.UnstructuredGrid.BoundingBox.MidPoint[1], (float)so.UnstructuredGrid.BoundingBox.MidPoint[2]);
						tempPoint = so.UnstructuredGrid.Transform.Transform(tempPoint);
						// k counts the grids that contribute a centre to the average.
						midPoint = midPoint + tempPoint; k++;
					}
				}
			}
			// Example: two visible grids with transformed centres (0,0,0) and (2,4,6) give
			// midPoint (1,2,3).
			if (k > 0) midPoint = midPoint / k;
		}

		#region IDisposable implementation

		public void Dispose()
		{
			// Without a prior Update no wrappers exist, so there is nothing to release.
			if (sceneObjectWrappers == null)
			{
				return;
			}
			foreach (SceneObjectWrapper w in sceneObjectWrappers)
			{
				w.Dispose();
			}
		}

		#endregion

	}
}
