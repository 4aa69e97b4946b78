/*
 * Turns a Visualization camera and the scene's bounds into D3DUT projection and view matrices,
 * then applies them to a device. Update stores the runtime, whose size gives the aspect ratio.
 * When the internal camera or trackball is on, it also recomputes the trackball distance and far
 * plane. It then copies the user projection and rebuilds the view. Update must run before
 * SetCamera, which reads runtime, zFarPlane and viewMatrix. UpdatePosition feeds mouse angles and
 * a zoom coefficient into the same trackball state and rebuilds only the view; the projection is
 * chosen at SetCamera time.
 */
using System;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using d3dut = Jaldefen.Graphics.D3DUT;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Class that adapts Visualization.Camera to Jaldefen.Graphics.D3DUT.Matrix.
	/// </summary>
	public class D3DUTCamera
	{
		#region Class Fields
		private Camera camera;
		private d3dut.Runtime runtime;
		private D3DUTScene scene;
		private D3DUTRendererParameters rendererParameters;
		/// <summary>
		/// Copy of camera.ProjectionTransform, applied only for ProjectionType.User.
		/// </summary>
		private d3dut.Matrix projectionMatrix;
		private d3dut.Matrix viewMatrix;

		/// <summary>
		/// Scene midpoint set by computeCameraParameters; the trackball view moves it to the
		/// origin.
		/// </summary>
		private d3dut.Vector3 target;
		/// <summary>
		/// Distance from the target to the perspective trackball eye.
		/// </summary>
		private float traverse;
		/// <summary>
		/// Far plane for the internal camera, never smaller than camera.ZFarPlane.
		/// </summary>
		private float zFarPlane;

		/// <summary>
		/// Trackball angles in degrees: mouseX becomes yaw, mouseY becomes pitch.
		/// </summary>
		private int mouseX;
		private int mouseY;
		/// <summary>
		/// Scales the trackball eye distance and, for the orthogonal trackball, the view volume;
		/// 1.0 means the fitted size.
		/// </summary>
		private float traverseCoefficient;
		#endregion

		/// <summary>
		/// Create insance of Jaldefen.Fennonia.UnstrGridRendering.D3DUTCamera class.
		/// </summary>
		/// <param name="camera">Camera with position, rotation etc.</param>
		/// <param name="scene">Scene with minimum, maximum and middle points to compute MVP for.</param>
		/// <param name="rendererParameters">Parameters with settings on non-visualization features (camera).</param>
		public D3DUTCamera(Camera camera, D3DUTScene scene, D3DUTRendererParameters rendererParameters)
		{
			this.camera = camera;
			this.scene = scene;
			this.rendererParameters = rendererParameters;
			mouseX = 0;
			mouseY = 0;
			traverseCoefficient = 1.0f;
		}

		/// <summary>
		/// Method for updating internal matrices and equations. Called for change in runtime size or new settings.
		/// </summary>
		/// <param name="runtime">D3DUT.Runtime with size of area for rendering.</param>
		public void Update(d3dut.Runtime runtime)
		{
			this.runtime = runtime;
			// Skipped otherwise, since target, traverse and zFarPlane are read only in these
			// modes.
			if (rendererParameters.UseInternalCamera || rendererParameters.UseInternalVirtualTrackball)
				computeCameraParameters();
			updateProjectionMatrix();
			updateViewMatrix();
		}

		/// <summary>
		/// Method for updating camera position. Has to be called only when internal virtual trackball is used.
		/// </summary>
		/// <param name="mouseX">X mouse pointer offset.</param>
		/// <param name="mouseY">Y mouse pointer offset.</param>
		/// <param name="traverseCoefficient">Camera position distance coefficient.</param>
		public void UpdatePosition(int mouseX, int mouseY, float traverseCoefficient)
		{
			this.mouseX = mouseX;
			this.mouseY = mouseY;
			this.traverseCoefficient = traverseCoefficient;
			computeCameraParameters();
			updateViewMatrix();
		}

		/// <summary>
		/// Set Camera properties to d3dut.Device.
		/// </summary>
		/// <param name="device">D3DUT.Device where to set the properties.</param>
		public void SetCamera(d3dut.Device device)
		{
			if (rendererParameters.UseInternalCamera)
			{
				// The internal camera uses a fixed quarter-pi field of view and a near plane of
				// 0.1, with the far plane from computeCameraParameters.
				device.Transform.Projection = d3dut.Matrix.PerspectiveFovLH((float)Math.PI / 4.0f,
					(float)runtime.Size.Width / runtime.Size.Height, 0.1f, zFarPlane);
			}
			else
			{
				switch (camera.ProjectionType)
				{
					case ProjectionType.Orthogonal:
						if (rendererParameters.UseInternalVirtualTrackball)
						{
							// Zoom happens here because the eye distance has no effect on
							// orthographic size; Scale 2, coefficient 0.5 and 800x600 give height
							// 1 and width 1.333.
							device.Transform.Projection = d3dut.Matrix.OrthoLH(
								camera.Scale * traverseCoefficient * runtime.Size.Width / runtime.Size.Height,
								camera.Scale * traverseCoefficient, camera.ZNearPlane, camera.ZFarPlane);
						}
						else
						{
							device.Transform.Projection = d3dut.Matrix.OrthoLH(
								camera.Scale * runtime.Size.Width / runtime.Size.Height, camera.Scale,
								camera.ZNearPlane, camera.ZFarPlane);
						}
						break;
					case ProjectionType.Perspective:
						device.Transform.Projection = d3dut.Matrix.PerspectiveFovLH(camera.Fov,
							(float)runtime.Size.Width / runtime.Size.Height, camera.ZNearPlane, camera.ZFarPlane);
						break;
					case ProjectionType.User:
						device.Transform.Projection = projectionMatrix;
						break;
				}
			}

			// The view is applied in every mode.
			device.Transform.View = viewMatrix;
		}

		private void updateProjectionMatrix()
		{
			projectionMatrix = new d3dut.Matrix();
			projectionMatrix.M11 = camera.ProjectionTransform[0, 0];
			projectionMatrix.M12 = camera.ProjectionTransform[0, 1];
			projectionMatrix.M13 = camera.ProjectionTransform[0, 2];
			projectionMatrix.M14 = camera.ProjectionTransform[0, 3];
			projectionMatrix.M21 = camera.ProjectionTransform[1, 0];
			projectionMatrix.M22 = camera.ProjectionTransform[1, 1];
			projectionMatrix.M23 = camera.ProjectionTransform[1, 2];
			projectionMatrix.M24 = camera.ProjectionTransform[1, 3];
			projectionMatrix.M31 = camera.ProjectionTransform[2, 0];
			projectionMatrix.M32 = camera.ProjectionTransform[2, 1];
			projectionMatrix.M33 = camera.ProjectionTransform[2, 2];
			projectionMatrix.M34 = camera.ProjectionTransform[2, 3];
			projectionMatrix.M41 = camera.ProjectionTransform[3, 0];
			projectionMatrix.M42 = camera.ProjectionTransform[3, 1];
			projectionMatrix.M43 = camera.ProjectionTransform[3, 2];
			projectionMatrix.M44 = camera.ProjectionTransform[3, 3];
		}
		private void updateViewMatrix()
		{
			if (!rendererParameters.UseInternalVirtualTrackball)
			{
				// Without the trackball, the view comes straight from the camera; this local
				// target hides the field.
				d3dut.Vector3 position = new d3dut.Vector3((float)camera.Position.X, (float)camera.Position.Y, (float)camera.Position.Z);
				d3dut.Vector3 target = new d3dut.Vector3((float)camera.Target.X, (float)camera.Target.Y, (float)camera.Target.Z);
				d3dut.Vector3 upVector = new d3dut.Vector3((float)camera.UpVector.X, (float)camera.UpVector.Y, (float)camera.UpVector.Z);
				viewMatrix = d3dut.Matrix.LookAtLH(position, target, upVector);
			}
			else
			{
				d3dut.Vector3 direction;
				d3dut.Vector3 upVector;
				// Degrees to radians: mouseX 90 gives yaw pi/2.
				float pitch = mouseY * (float)Math.PI / 180;
				float yaw = mouseX * (float)Math.PI / 180;

				// normalize angles to 0..2pi
				while (pitch > Math.PI * 2.0) pitch-=(float)(Math.PI * 2.0);
                while (pitch < 0.0) pitch += (float)(Math.PI * 2.0);
                while (yaw > Math.PI * 2.0) yaw -= (float)(Math.PI * 2.0);
                while (yaw < 0.0) yaw += (float)(Math.PI * 2.0);

				// Unit vector on a sphere: yaw 0, pitch 0 gives (0, 0, -1); yaw pi/2, pitch 0
				// gives (1, 0, 0).
				direction.X = (float)Math.Sin(yaw) * (float)Math.Cos(pitch);
				direction.Z = (float)(-Math.Cos(yaw)) * (float)Math.Cos(pitch);
				direction.Y = (float)Math.Sin(pitch);
				
				// The up vector is the step toward pitch + 0.2 minus the direction, so it stays
				// tangent to the sphere even past pitch pi/2; yaw 0, pitch 0 gives about (0,
				// 0.199, 0.020).
				upVector.X = (float)Math.Sin(yaw) * (float)Math.Cos(pitch + 0.2f) - direction.X;
				upVector.Z = (float)(-Math.Cos(yaw)) * (float)Math.Cos(pitch + 0.2f) - direction.Z;
				upVector.Y = (float)(Math.Sin(pitch + 0.2f) - direction.Y);

				// Translation comes first in the product, so the midpoint moves to the origin
				// before the eye on the sphere looks at it.
				viewMatrix = d3dut.Matrix.Translation(-target.X, -target.Y, -target.Z);
				if (camera.ProjectionType == ProjectionType.Orthogonal)
				{
					// A unit-distance eye is enough because the orthographic size comes from
					// OrthoLH.
					viewMatrix *= d3dut.Matrix.LookAtLH(direction, new d3dut.Vector3(0, 0, 0), upVector);
				}
				else
				{
					viewMatrix *= d3dut.Matrix.LookAtLH(traverse * direction, new d3dut.Vector3(0, 0, 0), upVector);
				}
			}
		}

		private void computeCameraParameters()
		{
			target = new d3dut.Vector3((float)scene.MidPoint.X, (float)scene.MidPoint.Y, (float)scene.MidPoint.Z);
			// Depth extent plus the distance at which half the height fills half the field of
			// view: Z 0..2, maxY 3, midY 1, Fov pi/2 and coefficient 1 give 2 + 2/1 = 4.
			traverse = (float)(traverseCoefficient * (Math.Abs(scene.MaxPoint.Z - scene.MinPoint.Z) + Math.Abs(scene.MaxPoint.Y - scene.MidPoint.Y) / Math.Tan(camera.Fov / 2.0)));
			// Twice the eye distance plus depth: 2 * (4 + 2) = 12 in that example, unless
			// camera.ZFarPlane is larger.
			float minZFarPlane = (float)(2 * (traverse + Math.Abs(scene.MaxPoint.Z - scene.MinPoint.Z)));
			if (minZFarPlane > camera.ZFarPlane)
				zFarPlane = minZFarPlane;
			else
				zFarPlane = camera.ZFarPlane;
		}

	}
}
