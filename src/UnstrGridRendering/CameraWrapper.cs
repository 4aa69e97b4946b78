/*
 * Turns a visualization camera and a scene's bounds into Direct3D view and projection matrices.
 * Update stores the window size and, when the internal camera or internal virtual trackball is on,
 * recomputes the orbit target, distance and clip planes. It then copies the camera's projection
 * transform and rebuilds the view matrix. UpdatePosition does the same for mouse-driven rotation
 * angles and a zoom coefficient. SetCamera writes the projection chosen by the parameters and
 * projection type, plus the stored view matrix, to the device, so it relies on Update having
 * stored the current window size.
 */
using System;
using System.Drawing;
using Jaldefen.Fennonia.Visualization;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    public class CameraWrapper
    {
        private Camera camera;
        private SceneWrapper scene;
        private RendererParameters rendererParameters;

        Matrix projectionMatrix;
        private Matrix viewMatrix;
        private Size wndSize;
        /// <summary>
        /// Distance from the orbit target along the view direction; used by perspective trackball
        /// views.
        /// </summary>
        private float traverse;
        /// <summary>
        /// Clip planes used only by the internal camera; near is always far times 0.0001.
        /// </summary>
        private float zFarPlane;
        private float zNearPlane;
        private Vector3 target;
        /// <summary>
        /// Rotation angles in degrees; updateViewMatrix converts them to radians.
        /// </summary>
        private int mouseX, mouseY;
        /// <summary>
        /// Zoom multiplier on the orbit distance and the orthographic extent; 1 means no zoom.
        /// </summary>
        private float traverseCoefficient;

        public Matrix ViewMatrix
        {
            get { return viewMatrix; }
            set { viewMatrix = value; }
        }
        
        public Matrix ProjectionMatrix
        {
            get { return projectionMatrix; }
        }

        public CameraWrapper(Camera camera, SceneWrapper scene ,RendererParameters rendererParameters)
        {
            this.camera = camera;
            this.scene = scene;
            this.rendererParameters = rendererParameters;
            this.mouseX = 0;
            this.mouseY = 0;
            this.traverseCoefficient = 1.0f;

            // Replaced by the copy made in updateProjectionMatrix on the first Update.
            projectionMatrix = Matrix.PerspectiveFovLH((float)(Math.PI / 4), (float)wndSize.Width / (float)wndSize.Height, 0.1f, 100.0f);
        }

        public void Update(Size wndSize)
        {
            this.wndSize = wndSize;
            if (rendererParameters.UseInternalCamera || rendererParameters.UseInternalVirtualTrackball)
            {
                computeCameraParameters();
            }
            updateProjectionMatrix();
            updateViewMatrix();
        }

        /// <summary>
        /// Called from the mouse handlers. Unlike Update, it recomputes camera parameters whatever
        /// the parameter flags say, and it leaves the projection matrix unchanged.
        /// </summary>
        public void UpdatePosition(int mouseX, int mouseY, float traverseCoefficient)
        {
            this.mouseX = mouseX;
            this.mouseY = mouseY;
            this.traverseCoefficient = traverseCoefficient;

            computeCameraParameters();
            updateViewMatrix();
        }

        public void SetCamera(Device device)
        {

            if (rendererParameters.UseInternalCamera)
            {
                // The internal camera ignores the projection type and uses a 45-degree perspective
                // with the computed clip planes.
                device.Transform.Projection = Matrix.PerspectiveFovLH((float)(Math.PI / 4), (float)wndSize.Width / wndSize.Height, zNearPlane, zFarPlane);
            }
            else
            {
                switch (camera.ProjectionType)
                {
                    case ProjectionType.Orthogonal:
                        {
                            // Trackball zoom scales the orthographic volume: with Scale 2,
                            // coefficient 0.5 and an 800x400 window, the volume is 2 by 1 units.
                            if (rendererParameters.UseInternalVirtualTrackball)
                                device.Transform.Projection = Matrix.OrthoLH(camera.Scale * traverseCoefficient * wndSize.Width / wndSize.Height, camera.Scale * traverseCoefficient, camera.ZNearPlane, camera.ZFarPlane);
                            else
                                device.Transform.Projection = Matrix.OrthoLH(camera.Scale * wndSize.Width / wndSize.Height, camera.Scale, camera.ZNearPlane, camera.ZFarPlane);
                        }
                        break;
                    case ProjectionType.Perspective:
                        {
                            device.Transform.Projection = Matrix.PerspectiveFovLH(camera.Fov, (float)wndSize.Width / (float)wndSize.Height, camera.ZNearPlane, camera.ZFarPlane);
                        }
                        break;
                    case ProjectionType.User:
                        {
                            // Uses the matrix copied from the camera's projection transform.
                            device.Transform.Projection = projectionMatrix;
                        }
                        break;
                    // Any other projection type leaves the device projection as it was; only the
                    // view gets set.
                    default:
                        break;
                }
            }
            device.Transform.View = viewMatrix;
        }

        /// <summary>
        /// Copies the 4x4 camera projection entry by entry, so M(i+1)(j+1) equals
        /// ProjectionTransform[i, j].
        /// </summary>
        private void updateProjectionMatrix()
        {
            projectionMatrix = new Matrix();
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

            // Without the trackball, the view is a left-handed look-at built from the camera's
            // position, target and up vector, each narrowed to float.
            if (!rendererParameters.UseInternalVirtualTrackball)
            {
                Vector3D cameraPos = camera.Position;
                Vector3 pos = new Vector3((float)cameraPos.X, (float)camera.Position.Y, (float)camera.Position.Z);
                Vector3D targetPos = camera.Target;
                Vector3 tar = new Vector3((float)targetPos.X, (float)camera.Target.Y, (float)camera.Target.Z);
                Vector3D upPos = camera.UpVector;
                Vector3 up = new Vector3((float)upPos.X, (float)camera.UpVector.Y, (float)camera.UpVector.Z);

                viewMatrix = Matrix.LookAtLH(pos, tar, up);
            }
            else
            {
                float pitch;
                float yaw;

                // Degrees become radians wrapped into [0, 2π]; a mouseX of -90 gives yaw -π/2,
                // which one addition turns into 3π/2.
                pitch = (float)((mouseY * Math.PI) / 180);
                yaw = (float)((mouseX * Math.PI) / 180);

                while (pitch > 2 * Math.PI)
                    pitch -= (float)(2 * Math.PI);
                while (pitch < 0)
                    pitch += (float)(2 * Math.PI);
                while (yaw > 2 * Math.PI)
                    yaw -= (float)(2 * Math.PI);
                while (yaw < 0)
                    yaw += (float)(2 * Math.PI);

                Vector3 positionL = new Vector3(0, 0, 0);
                Vector3 newLookAt= new Vector3(0, 0, 0);
                Vector3 relativeUp= new Vector3(0,0,0);
                // Unit orbit direction on a sphere: yaw 0 and pitch 0 give (0, 0, -1).
                positionL.X = (float)(Math.Sin(yaw) * Math.Cos(pitch));
                positionL.Z = (float)((-Math.Cos(yaw)) * Math.Cos(pitch));
                positionL.Y = (float)(Math.Sin(pitch));

                // The up vector points toward a spot 0.2 radians further in pitch, so it turns
                // with the camera over the poles instead of staying fixed to +Y.
                relativeUp.X = (float)(Math.Sin(yaw) * Math.Cos(pitch + 0.2f)) - positionL.X;
                relativeUp.Z = (float)((-Math.Cos(yaw)) * Math.Cos(pitch + 0.2f)) - positionL.Z;
                relativeUp.Y = (float)(Math.Sin(pitch + 0.2f)) - positionL.Y;

                // Moving the scene midpoint to the origin first makes the look-at orbit around it.
                // Orthographic views stay at unit distance, since distance does not change their
                // size, while perspective views step back by traverse.
                viewMatrix = Matrix.Translation(-target.X, -target.Y, -target.Z);
                if (camera.ProjectionType == ProjectionType.Orthogonal)
                    viewMatrix *=  Matrix.LookAtLH(positionL, newLookAt, relativeUp);
                else
                    viewMatrix *= Matrix.LookAtLH(traverse * positionL, newLookAt, relativeUp);
            }

        }

        /// <summary>
        /// The orbit target is the scene midpoint. Traverse is the Z extent plus the Y half-height
        /// over tan(Fov/2), times the zoom coefficient. With a Z extent of 10, a half-height of 5,
        /// a Fov of π/2 and coefficient 1, traverse is 15, distance 50, and a camera far plane of
        /// 100 keeps far at 100 and near at 0.01.
        /// </summary>
        private void computeCameraParameters()
        {
            this.target = new Vector3((float)scene.MidPoint.X, (float)scene.MidPoint.Y, (float)scene.MidPoint.Z);
            this.traverse = traverseCoefficient * (float)(Math.Abs(scene.MaxPoint.Z - scene.MinPoint.Z) + Math.Abs(scene.MaxPoint.Y - scene.MidPoint.Y) / Math.Tan(camera.Fov / 2.0f));
            float distance = (float)(2.0 * (traverse + Math.Abs(scene.MaxPoint.Z - scene.MinPoint.Z)));
            // The far plane is only extended past the camera's own far plane, never shrunk.
            if (distance > camera.ZFarPlane)
            {
               
                this.zFarPlane = distance;
            }
            else
            {
                zFarPlane = camera.ZFarPlane;
            }
            zNearPlane = zFarPlane * 0.0001f;
        }
    }
}
