/*
 * Mirrors a Scene for Direct3D drawing by keeping one D3DUT wrapper for each non-null scene object
 * and each non-null light. Update rebuilds or refreshes those wrappers only when the scene's
 * modification time differs from the last one seen. Draw binds the lights by index, draws the
 * objects and optionally the origin marker. Until Update has run, both wrapper arrays are null and
 * Draw renders no objects or lights. The bounding box is computed once, in the constructor, from
 * the visible objects in transformed coordinates.
 */
using System;
using Jaldefen.Graphics.D3DUT;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	public class D3DUTScene: IDisposable
	{
		D3DUTSceneObject[] d3dutSceneObjects;
		D3DUTLight[] d3dutLights;
		D3DUTSceneOrigin d3dutSceneOrigin;
		Scene scene; 
		/// <summary>
		/// The last scene modification time seen. It starts at 0, so the first Update rebuilds
		/// everything unless the scene's time is also 0.
		/// </summary>
		long lmtScene;
        Point3D minPoint;
		Point3D midPoint;
		Point3D maxPoint;

		public Point3D MinPoint
		{
			get
			{
				return minPoint;
			}
			set
			{
				minPoint = value;
			}
		}

		public Point3D MidPoint
		{
			get
			{
				return midPoint;
			}
			set
			{
				midPoint = value;
			}
		}

		public Point3D MaxPoint
		{
			get
			{
				return maxPoint;
			}
			set
			{
				maxPoint = value;
			}
		}

		#region public_methods
		public D3DUTScene(Scene scene)
		{
			this.scene = scene;
			lmtScene = 0;
			d3dutSceneOrigin = new D3DUTSceneOrigin();
			this.UpdateBoundingBox();
		}

		public void Update(Device device)
		{
			if (lmtScene == scene.ModificationTime) 
				return;
			lmtScene = scene.ModificationTime;
			
			if (scene.SceneObjects != null)
			{
				int count = 0;
				foreach (SceneObject i in scene.SceneObjects)
					if (i != null) count++;

				// The array is reallocated only when the non-null count changes, after the old
				// wrappers are disposed; otherwise the existing wrappers are reused and refreshed
				// in place.
				if (d3dutSceneObjects == null || count != d3dutSceneObjects.Length)
				{
					if (d3dutSceneObjects != null)
						foreach (D3DUTSceneObject o in d3dutSceneObjects)
							o.Dispose();
					d3dutSceneObjects = new D3DUTSceneObject[count];
					for (int i=0; i<count; i++)
						d3dutSceneObjects[i] = new D3DUTSceneObject();
				}

				// j compacts the list past null entries; for example, scene objects [A, null, B]
				// fill wrapper slots 0 and 1 with A and B.
				int j = 0;
				for (int i=0; i<scene.SceneObjects.Count; i++)
					if (scene.SceneObjects[i] != null) 
						d3dutSceneObjects[j++].Update(device, (SceneObject)scene.SceneObjects[i]);
			}
				
			if (scene.Lights != null)
			{
				int count = 0;
				foreach (Light i in scene.Lights)
					if (i != null) count++;

				if (d3dutLights == null || count != d3dutLights.Length)
				{
					d3dutLights = new D3DUTLight[count];
					for (int i=0; i<count; i++)
						d3dutLights[i] = new D3DUTLight();
				}

				int j = 0;
				for (int i=0; i<scene.Lights.Count; i++)
					if (scene.Lights[i] != null)
						d3dutLights[j++].Update(device, (Light)scene.Lights[i]);
			}

			if (scene.ShowSceneOrigin) d3dutSceneOrigin.Update(device, scene.SceneOriginSize);
		}

		public void Draw(Device device)
		{
			if (d3dutLights != null)
			{
				int i = 0;
				foreach (D3DUTLight l in d3dutLights)
				{
					// A light's index is its position in the compacted array, so n lights occupy
					// slots 0 through n-1.
					l.SetLight(device, i);
					i++;
				}
			}

			if (d3dutSceneObjects != null)
				foreach (D3DUTSceneObject o in d3dutSceneObjects)
					o.Draw(device);

			if (scene.ShowSceneOrigin) d3dutSceneOrigin.Draw();
		}

		private void UpdateBoundingBox()
		{
			// min starts at float.MaxValue and max at float.MinValue, so the first visible object
			// sets both. With no visible objects they keep these extremes and midPoint stays at
			// the origin.
			minPoint = new Point3D(float.MaxValue,float.MaxValue,float.MaxValue);
			midPoint = new Point3D (0, 0, 0);
			maxPoint = new Point3D(float.MinValue,float.MinValue,float.MinValue);
			int visibleSceneObjectsCount = 0;
			foreach (SceneObject so in this.scene.SceneObjects)
			{
				if (so != null && so.ShowSceneObject && so.UnstructuredGrid.Points != null)
				{
					Point3D p = new Point3D((float)so.UnstructuredGrid.BoundingBox.MinPoint[0], (float)so.UnstructuredGrid.BoundingBox.MinPoint[1], (float)so.UnstructuredGrid.BoundingBox.MinPoint[2]);
					p = so.UnstructuredGrid.Transform.Transform(p);
					if (minPoint.X > p.X) minPoint.X = p.X;
					if (minPoint.Y > p.Y) minPoint.Y = p.Y;
					if (minPoint.Z > p.Z) minPoint.Z = p.Z;
					p = new Point3D((float)so.UnstructuredGrid.BoundingBox.MaxPoint[0], (float)so.UnstructuredGrid.BoundingBox.MaxPoint[1], (float)so.UnstructuredGrid.BoundingBox.MaxPoint[2]);
					p = so.UnstructuredGrid.Transform.Transform(p);
					if (maxPoint.X < p.X) maxPoint.X = p.X;
					if (maxPoint.Y < p.Y) maxPoint.Y = p.Y;
					if (maxPoint.Z < p.Z) maxPoint.Z = p.Z;
					p = new Point3D((float)so.UnstructuredGrid.BoundingBox.MidPoint[0], (float)so.UnstructuredGrid.BoundingBox.MidPoint[1], (float)so.UnstructuredGrid.BoundingBox.MidPoint[2]);
					p = so.UnstructuredGrid.Transform.Transform(p);
					// midPoint averages the transformed midpoints; for example, (0,0,0) and
					// (2,4,0) give (1,2,0).
					midPoint += p;
					visibleSceneObjectsCount++;
				}
			}
			if (visibleSceneObjectsCount > 0) midPoint /= visibleSceneObjectsCount;
		}

		public void Dispose()
		{
			if (d3dutSceneObjects == null)
				return;
			foreach(D3DUTSceneObject o in d3dutSceneObjects)
				o.Dispose();
		}
		#endregion public_methods
	}
}
