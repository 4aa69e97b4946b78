/*
 * Publishes a single Camera object on the outCamera port of a module graph and exposes its view
 * and projection settings as editable properties. Four boolean properties add or remove optional
 * input ports; while a port is shown, Execute copies each newly arrived input into the camera,
 * overriding the edited value. A shared dataChanged flag, raised by every setter and every new
 * input, tells Execute whether to mark the output as changed. WriteConfig and ReadConfig store the
 * settings as XML, and DeepCopy gives each copy its own Camera.
 */
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// Module that provides Camera.
    /// </summary>
    [PortInfo("outCamera", "Resulting Camera.")]
    [ModuleInfo("Alex Turner", "Source of Camera object.", IconName = "CameraModule.ico")]
    public class CameraModule: Module
    {
        #region Properties

        /// <summary>
        /// The one Camera that every property reads and writes and that Execute sends; the same
        /// instance goes out on each Execute.
        /// </summary>
        private Camera camera;

        /// <summary>
        /// Camera position point in 3D space
        /// </summary>
        [Category("Camera")]
        [Description("Camera position.")]
        public Vector3D Position
        {
            get { return camera.Position; }
            set 
            { 
              // Writes straight into the camera and raises the flag so the next Execute reports
              // the output as changed; the other setters follow the same pattern.
              camera.Position = value;
              dataChanged = true; 
            }
        }

        /// <summary>
        /// Point in 3D space, point where camera is looking to.
        /// </summary>
        [Category("Camera")]
        [Description("Camera target, point where Camera is looking to.")]
        public Vector3D Target
        {
            get { return camera.Target; }
            set
            {
                camera.Target = value;
                dataChanged = true; 
            }
        }

        /// <summary>
        /// Vector in 3D space, defines the up direction of the current world, usually [0, 1, 0].
        /// </summary>
        [Category("Camera")]
        [Description("Camera up direction vector. Defines the up direction of the current world, usually [0, 1, 0].")]
        public Vector3D UpVector
        {
            get { return camera.UpVector; }
            set 
            {
                camera.UpVector = value;
                dataChanged = true; 
            }
        }

        /// <summary>
        /// Z-value of the near view plane. Objects that are closer will be clipped out.
        /// </summary>
        [Category("Projection")]
        [DefaultValue(1.0f)]
        [Description("Z-value of the near view plane. Objects that are closer will be clipped out.")]
        public float ZNearPlane
        {
            get { return camera.ZNearPlane; }
            set 
            { 
              camera.ZNearPlane = value; 
              dataChanged = true;
            }
        }

        /// <summary>
        /// Z-value of the far view plane. Objects that are beyond will be clipped out.
        /// </summary>
        [Category("Projection")]
        [DefaultValue(100.0f)]
        [Description("Z-value of the far view plane. Objects that are beyond will be clipped out.")]        
        public float ZFarPlane
        {
            get { return camera.ZFarPlane; }
            set 
            { 
              camera.ZFarPlane = value; 
              dataChanged = true;
            }
        }

        /// <summary>
        /// Type of projection, there is defined two ways how projection is done. First is perspective projection.
        /// Item closer to camera is bigger. Second is orthogonal where perceived size of item is independent on distance from camera.
        /// </summary>
        [Category("Projection")]
        [DefaultValue(ProjectionType.Perspective)]
        [Description("Selection of what type of projection transform will be used. There is internal perspective and orthogonal projection. When User projection transform is selected, user defined projection transform matrix is used.")]
        public ProjectionType ProjectionType
        {
          get{ return camera.ProjectionType; }
          set
          {
              // Choosing User projection adds the inProjectionTransform port if it is not already
              // shown, so the user matrix has somewhere to arrive; switching later to another type
              // leaves the port in place.
              if (value == ProjectionType.User && !showInProjectionTransform)
              {
                  AddInPort("inProjectionTransform", typeof(Transform3D), true);
                  showInProjectionTransform = true;
              }
              camera.ProjectionType = value; 
              dataChanged = true;
          }
        }

        /// <summary>
        /// In perspective projection items nearer to camera are bigger. Fov defines how big would be an object near to camera.
        /// </summary>
        [Category("Perspective projection")]
        [Description("Field of view in the y direction, in radians.")]
        [DefaultValue(0.7853982f)]
        public float Fov
        {
            get { return camera.Fov; }
            set
            {
                camera.Fov = value;
                dataChanged = true;
            }
        }

        /// <summary>
        /// In orthogonal projection items size is independent on distance from camera. Scale defines size of item
        /// independent on camera position and camera settings.
        /// </summary>
        [Category("Orthogonal projection")]
        [Description("Scale of orthogonally projected scene.")]
        [DefaultValue(1.0f)]
        public float Scale
        {
          get { return camera.Scale; }
          set
          {
              camera.Scale = value;
              dataChanged = true;
          }
        }

        /// <summary>
        /// Whether the inProjectionTransform port currently exists; kept in step with the AddInPort
        /// and RemoveInPort calls.
        /// </summary>
        private bool showInProjectionTransform;

        [Category("Show input port")]
        [Description("Show input port for projection transform matrix. It is used when User projection is selected.")]
        [DefaultValue(false)]
        public bool inProjectionTransform
        {
            get { return showInProjectionTransform; }
            set
            {
                // Adds the port only on a false-to-true change and removes it only on
                // true-to-false, so setting the same value twice neither duplicates nor removes a
                // port.
                if (value && !showInProjectionTransform) //insert port
                    AddInPort("inProjectionTransform", typeof(Transform3D), true);

                else if(!value && showInProjectionTransform) //remove port
                    RemoveInPort("inProjectionTransform");

                showInProjectionTransform = value;
                dataChanged = true;
            }
        }

        /// <summary>
        /// Whether the inPosition port exists; while true, Execute takes the position from that
        /// port whenever new data arrives.
        /// </summary>
        private bool showInPosition;

        [Category("Show input port")]
        [Description("Show input port for camera position vector. When port is shown internal module settings of this property are ignored.")]
        [DefaultValue(false)]
        public bool inPosition
        {
            get { return showInPosition; }
            set
            {
                // Same transition rule as inProjectionTransform: a port is added or removed only
                // when the flag actually changes.
                if (value && !showInPosition) //insert port
                    AddInPort("inPosition", typeof(Vector3D), true);

                else if (!value && showInPosition) //remove port
                    RemoveInPort("inPosition");

                showInPosition = value;
                dataChanged = true;
            }
        }

        private bool showInTarget;

        [Category("Show input port")]
        [Description("Show input port for camera target vector. When port is shown internal module settings of this property are ignored.")]
        [DefaultValue(false)]
        public bool inTarget
        {
            get { return showInTarget; }
            set
            {
                if (value && !showInTarget) //insert port
                    AddInPort("inTarget", typeof(Vector3D), true);

                else if (!value && showInTarget) //remove port
                    RemoveInPort("inTarget");

                showInTarget = value;
                dataChanged = true;
            }
        }

        private bool showInUpVector;

        [Category("Show input port")]
        [Description("Show input port for camera up vector. When port is shown internal module settings of this property are ignored.")]
        [DefaultValue(false)]
        public bool inUpVector
        {
            get { return showInUpVector; }
            set
            {
                if (value && !showInUpVector) //insert port
                    AddInPort("inUpVector", typeof(Vector3D), true);

                else if (!value && showInUpVector) //remove port
                    RemoveInPort("inUpVector");

                showInUpVector = value;
                dataChanged = true;
            }
        }

        #endregion Properties

        /// <summary>
        /// Starts true so the first Execute publishes the camera as changed; cleared after each
        /// publication that reports a change.
        /// </summary>
        private bool dataChanged = true;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public CameraModule()
          :base()
        {
            // No input ports exist yet, so all four flags start false and only the output port is
            // created.
            showInPosition = false;
            showInTarget = false;
            showInUpVector = false;
            showInProjectionTransform = false;

            AddOutPort("outCamera", typeof(Camera));
            camera = new Camera();
        }

        /// <summary>
        /// Execute. Set Camera to the output port.
        /// </summary>
        public override void Execute()
        {
            // Each optional input is read only when its port is shown and IsDataSame reports new
            // data; unchanged inputs leave both the camera and the flag alone. Because inputs are
            // applied at execution, a connected port overrides the value edited in the property.
            if (showInProjectionTransform && !IsDataSame("inProjectionTransform"))
            {
                camera.ProjectionTransform = (Transform3D)GetInput("inProjectionTransform");
                dataChanged = true;
            }
            if (showInPosition && !IsDataSame("inPosition"))
            {
                camera.Position = (Vector3D)GetInput("inPosition");
                dataChanged = true;
            }
            if (showInTarget && !IsDataSame("inTarget"))
            {
                camera.Target = (Vector3D)GetInput("inTarget");
                dataChanged = true;
            }
            if (showInUpVector && !IsDataSame("inUpVector"))
            {
                camera.UpVector = (Vector3D)GetInput("inUpVector");
                dataChanged = true;
            }
            //Set to output.
            if (dataChanged)
            {
                // The third argument is false after any change and true when nothing changed since
                // the last publication.
                SetOutput("outCamera", camera, false);
                dataChanged = false;
            }
            else
                SetOutput("outCamera", camera, true);
        }

        /// <summary>
        /// Saves module configuration to XmlElement.
        /// </summary>
        /// <param name="config">Config element.</param>
        public override void WriteConfig(XmlElement config)
        {

            //Properties node
            XmlElement properties = config.OwnerDocument.CreateElement("Properties");

            //position
            XmlElement position = config.OwnerDocument.CreateElement("Position");
            // Vectors are written as X, Y and Z separated by spaces with invariant formatting; for
            // example position (1.5, 0, -2) becomes "1.5 0 -2", and the text stays the same under
            // any locale.
            position.SetAttribute("type", camera.Position.GetType().FullName);
            position.InnerText = camera.Position.X.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + camera.Position.Y.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + camera.Position.Z.ToString(CultureInfo.InvariantCulture.NumberFormat);
            properties.AppendChild(position);

            //target
            XmlElement target = config.OwnerDocument.CreateElement("Target");
            target.SetAttribute("type", camera.Target.GetType().FullName);
            target.InnerText = camera.Target.X.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + camera.Target.Y.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + camera.Target.Z.ToString(CultureInfo.InvariantCulture.NumberFormat);
            properties.AppendChild(target);

            //upVector
            XmlElement upVector = config.OwnerDocument.CreateElement("UpVector");
            upVector.SetAttribute("type", camera.UpVector.GetType().FullName);
            upVector.InnerText = camera.UpVector.X.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + camera.UpVector.Y.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + camera.UpVector.Z.ToString(CultureInfo.InvariantCulture.NumberFormat);
            properties.AppendChild(upVector);

            //ZNear
            XmlElement zNear = config.OwnerDocument.CreateElement("ZNearPlane");
            zNear.SetAttribute("type", camera.ZNearPlane.GetType().FullName);
            // Floats use invariant formatting too, so 0.5 is written as "0.5" and never as "0,5".
            zNear.InnerText = camera.ZNearPlane.ToString(CultureInfo.InvariantCulture.NumberFormat);
            properties.AppendChild(zNear);

            //ZFar
            XmlElement zFar = config.OwnerDocument.CreateElement("ZFarPlane");
            zFar.SetAttribute("type", camera.ZFarPlane.GetType().FullName);
            zFar.InnerText = camera.ZFarPlane.ToString(CultureInfo.InvariantCulture.NumberFormat);
            properties.AppendChild(zFar);

            //ProjType
            XmlElement projType = config.OwnerDocument.CreateElement("ProjectionType");
            projType.SetAttribute("type", camera.ProjectionType.GetType().FullName);
            // The enum is stored by name, for example Perspective.
            projType.InnerText = camera.ProjectionType.ToString();
            properties.AppendChild(projType);

            //Fov
            XmlElement fov = config.OwnerDocument.CreateElement("Fov");
            fov.SetAttribute("type", camera.Fov.GetType().FullName);
            fov.InnerText = camera.Fov.ToString(CultureInfo.InvariantCulture.NumberFormat);
            properties.AppendChild(fov);

            //Scale
            XmlElement scale = config.OwnerDocument.CreateElement("Scale");
            scale.SetAttribute("type", camera.Scale.GetType().FullName);
            scale.InnerText = camera.Scale.ToString(CultureInfo.InvariantCulture.NumberFormat);
            properties.AppendChild(scale);

            //inProjectionTransform
            XmlElement inProjection = config.OwnerDocument.CreateElement("inProjectionTransform");
            // Port flags are stored as bool text, True or False, so ReadConfig can re-create the
            // same ports.
            inProjection.SetAttribute("type", inProjectionTransform.GetType().FullName);
            inProjection.InnerText = inProjectionTransform.ToString();
            properties.AppendChild(inProjection);

            //inPosition
            XmlElement inPos = config.OwnerDocument.CreateElement("inPosition");
            inPos.SetAttribute("type", inPosition.GetType().FullName);
            inPos.InnerText = inPosition.ToString();
            properties.AppendChild(inPos);

            //inTarget
            XmlElement inTarg = config.OwnerDocument.CreateElement("inTarget");
            inTarg.SetAttribute("type", inTarget.GetType().FullName);
            inTarg.InnerText = inTarget.ToString();
            properties.AppendChild(inTarg);

            //inUpVector
            XmlElement inUpV = config.OwnerDocument.CreateElement("inUpVector");
            inUpV.SetAttribute("type", inUpVector.GetType().FullName);
            inUpV.InnerText = inUpVector.ToString();
            properties.AppendChild(inUpV);

            // All settings sit under one Properties child of the config element.
            config.AppendChild(properties);
        }

        /// <summary>
        /// Reads module configuration from XmlElement.
        /// </summary>
        /// <param name="config">Config element.</param>
        public override void ReadConfig(XmlElement config)
        {
            // Only children named Properties are read; entries with unknown names are ignored and
            // missing ones keep their current values.
            foreach (XmlElement node in config.ChildNodes)
            {
                if (node.Name == "Properties") //Read Camera's properties from the node.
                {
                    foreach (XmlElement property in node.ChildNodes)
                    {
                        switch (property.Name)
                        {
                            case "Position":
                                // Vectors are parsed from the space-separated text that
                                // WriteConfig produces.
                                camera.Position = FromString.GetVector3D(property.InnerText);
                                break;
                            case "Target":
                                camera.Target = FromString.GetVector3D(property.InnerText);
                                break;
                            case "UpVector":
                                camera.UpVector = FromString.GetVector3D(property.InnerText);
                                break;
                            case "ZNearPlane":
                                // Each float is read with the property's declared default as the
                                // second argument: 1 for the near plane, 100 for the far plane and
                                // 1 for scale.
                                camera.ZNearPlane = FromString.GetFloat(property.InnerText, 1.0f);
                                break;
                            case "ZFarPlane":
                                camera.ZFarPlane = FromString.GetFloat(property.InnerText, 100.0f);
                                break;
                            case "ProjectionType":
                                // Sets the type on the camera directly, bypassing the
                                // ProjectionType property, so no port is added here; the
                                // inProjectionTransform entry decides whether that port comes
                                // back.
                                camera.ProjectionType = FromString.GetProjectionType(property.InnerText, ProjectionType.Perspective);
                                break;
                            case "Fov":
                                // PI / 4 is the same 0.7853982 radians declared as the Fov
                                // default.
                                camera.Fov = FromString.GetFloat(property.InnerText, (float)(System.Math.PI / 4.0f));
                                break;
                            case "Scale":
                                camera.Scale = FromString.GetFloat(property.InnerText, 1.0f);
                                break;
                            case "inProjectionTransform":
                                // Assigned through the properties rather than the fields, so the
                                // matching input ports are actually added or removed.
                                inProjectionTransform = FromString.GetBool(property.InnerText, false);
                                break;
                            case "inPosition":
                                inPosition = FromString.GetBool(property.InnerText, false);
                                break;
                            case "inTarget":
                                inTarget = FromString.GetBool(property.InnerText, false);
                                break;
                            case "inUpVector":
                                inUpVector = FromString.GetBool(property.InnerText, false);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns deep copy of this module.
        /// </summary>
        /// <returns></returns>
        public override Core.Module DeepCopy()
        {
          // The base copy is completed by giving the copy its own deep-copied Camera, so editing
          // one module's camera does not change the other's.
          CameraModule kopie = (CameraModule)base.DeepCopy();

          kopie.camera = (Camera)camera.DeepCopy();

          return kopie;
        }
    }
}
