/*
 * Holds one Camera and publishes it on the outCamera port, with its settings editable as
 * properties or overridden by optional input ports. Each property setter and each port input that
 * changes a value sets dataChanged, and Execute uses that flag to mark the output as changed or
 * unchanged, then clears it. The show-port properties add or remove the matching input port, and
 * Execute reads only the ports whose flags are set. WriteConfig saves every camera setting and
 * port flag under a Properties element, and ReadConfig restores them from the same element names.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;
using System.ComponentModel;
using System.Xml;
using System.Diagnostics;
using System.Xml.XPath;
using System.Globalization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /*! Source of Camera object.*/
    [ModuleInfo("Pat Example", "Source of Camera object.", IconName="CameraSource.ico")]
    //Description of ports
    [PortInfo("outCamera", "Resulting Camera.")]
    public class CameraSource : Module
    {
        /// <summary>
        /// The one Camera this module edits and publishes; the output port receives this same
        /// object on every Execute.
        /// </summary>
        private Camera camera;

        /// <summary>
        /// Each flag records whether the matching optional input port exists now, so the show-port
        /// setters never add a port twice or remove one that is absent, and Execute never reads a
        /// missing port.
        /// </summary>
        private bool showInProjectionTransform, showInPosition, showInTarget, showInUpVector;

        [Category("Camera"), Description("Camera position.")]
        public Vector3D Position
        {
            get { return camera.Position; }
            set
            {
                camera.Position = value;
                // The new value is not published here; setting the flag makes the next Execute
                // send the camera as changed.
                dataChanged = true;
            }
        }

        [Category("Camera"), Description("Camera target, point where Camera is looking to.")]
        public Vector3D Target
        {
            get { return camera.Target; }
            set
            {
                camera.Target = value;
                dataChanged = true;
            }
        }

        [Category("Camera"), Description("Camera up direction vector. Defines the up direction of the current world, usually [0, 1, 0].")]
        public Vector3D UpVector
        {
            get { return camera.UpVector; }
            set
            {
                camera.UpVector = value;
                dataChanged = true;
            }
        }

        [Category("Projection"), Description("Z-value of the near view plane. Objects that are closer will be clipped out."), DefaultValue(1.0f)]
        public float ZNearPlane
        {
            get { return camera.ZNearPlane; }
            set
            {
                camera.ZNearPlane = value;
                dataChanged = true;
            }
        }

        [Category("Projection"), Description("Z-value of the far view plane. Objects that are beyond will be clipped out."), DefaultValue(100.0f)]
        public float ZFarPlane
        {
            get { return camera.ZFarPlane; }
            set
            {
                camera.ZFarPlane = value;
                dataChanged = true;
            }
        }

        [Category("Projection"), Description("Selection of what type of projection transform will be used. There is internal perspective and orthogonal projection. When User projection transform is selected, user defined projection transform matrix is used."), DefaultValue(ProjectionType.Perspective)]
        public ProjectionType ProjectionType
        {
            get { return camera.ProjectionType; }
            set
            {
                // Choosing User also creates the projection transform input if it is missing, but
                // switching to any other type leaves that port in place.
                if (value == ProjectionType.User)
                {
                    if (!showInProjectionTransform)
                    {
                        AddInPort("inProjectionTransform", typeof(Transform3D), true);
                        // The flag is set along with the port so the inProjectionTransform
                        // property reports the port as shown and will remove it when set to false.
                        showInProjectionTransform = true;
                    }
                }
                camera.ProjectionType = value;
                dataChanged = true;
            }
        }

        [Category("Perspective projection"), Description("Field of view in the y direction, in radians."), DefaultValue((float)Math.PI / 4f)]
        public float Fov
        {
            get { return camera.Fov; }
            set
            {
                camera.Fov = value;
                dataChanged = true;
            }
        }

        [Category("Orthogonal projection"), Description("Scale of orthogonally projected scene."), DefaultValue(1.0f)]
        public float Scale
        {
            get { return camera.Scale; }
            set
            {
                camera.Scale = value;
                dataChanged = true;
            }
        }

        [Category("Show input port"), Description("Show input port for projection transform matrix. It is used when User projection is selected."), DefaultValue(false)]
        public bool inProjectionTransform
        {
            get { return showInProjectionTransform; }
            set
            {
                // The flag is compared before it is overwritten, so setting true twice adds the
                // port once and setting false on an absent port does nothing.
                if (value)
                {
                    if (!showInProjectionTransform)
                        AddInPort("inProjectionTransform", typeof(Transform3D), true);
                }
                else
                {
                    if (showInProjectionTransform)
                        RemoveInPort("inProjectionTransform");
                }
                // Changing port visibility also counts as a data change, so the camera is
                // republished as changed on the next Execute.
                showInProjectionTransform = value;
                dataChanged = true;
            }
        }
        [Category("Show input port"), Description("Show input port for camera position vector. When port is shown internal module settings of this property are ignored."), DefaultValue(false)]
        public bool inPosition
        {
            get { return showInPosition; }
            set
            {
                if (value)
                {
                    if (!showInPosition)
                        AddInPort("inPosition", typeof(Vector3D), true);
                }
                else
                {
                    if (showInPosition)
                        RemoveInPort("inPosition");
                }
                showInPosition = value;
                dataChanged = true;
            }
        }
        [Category("Show input port"), Description("Show input port for camera target vector. When port is shown internal module settings of this property are ignored."), DefaultValue(false)]
        public bool inTarget
        {
            get { return showInTarget; }
            set
            {
                if (value)
                {
                    if (!showInTarget)
                        AddInPort("inTarget", typeof(Vector3D), true);
                }
                else
                {
                    if (showInTarget)
                        RemoveInPort("inTarget");
                }
                showInTarget = value;
                dataChanged = true;
            }
        }
        [Category("Show input port"), Description("Show input port for camera up vector. When port is shown internal module settings of this property are ignored."), DefaultValue(false)]
        public bool inUpVector
        {
            get { return showInUpVector; }
            set
            {
                if (value)
                {
                    if (!showInUpVector)
                        AddInPort("inUpVector", typeof(Vector3D), true);
                }
                else
                {
                    if (showInUpVector)
                        RemoveInPort("inUpVector");
                }
                showInUpVector = value;
                dataChanged = true;
            }
        }

        /// <summary>
        /// Starts true so the first Execute after construction publishes the camera as changed.
        /// </summary>
        bool dataChanged = true;

        //Constructor
        public CameraSource() 
        {
            showInPosition = false;
            showInTarget = false;
            showInUpVector = false;
            showInProjectionTransform = false;

            // Only the output port exists at first; all four input ports are absent until a
            // show-port property or ProjectionType.User adds them.
            AddOutPort("outCamera", typeof(Camera));

            camera = new Camera();
        }

        //Execute function
        public override void Execute()
        {
            // A shown port overrides the property value of the same name: the port value is copied
            // into the camera, replacing whatever the setter stored. The copy happens only when
            // IsDataSame returns false for that port, so an unchanged input does not mark the
            // output changed.
            if (showInProjectionTransform)
            {
                if (!IsDataSame("inProjectionTransform"))
                {
                    camera.ProjectionTransform = (Transform3D)GetInput("inProjectionTransform");
                    dataChanged = true;
                }
            }

            if (showInPosition)
            {
                if (!IsDataSame("inPosition"))
                {
                    camera.Position = (Vector3D)GetInput("inPosition");
                    dataChanged = true;
                }
            }

            if (showInTarget)
            {
                if (!IsDataSame("inTarget"))
                {
                    camera.Target = (Vector3D)GetInput("inTarget");
                    dataChanged = true;
                }
            }

            if (showInUpVector)
            {
                if (!IsDataSame("inUpVector"))
                {
                    camera.UpVector = (Vector3D)GetInput("inUpVector");
                    dataChanged = true;
                }
            }

            // The third argument is false when any setter or input changed the camera since the
            // last publish and true otherwise; the flag is cleared here so the next run reports
            // unchanged unless something new arrives.
            if (dataChanged)
            {
                SetOutput("outCamera", camera, false);
                dataChanged = false;
            }
            else
            {
                SetOutput("outCamera", camera, true);
            }
        }

        /// <summary>
        /// Each property is written as one child of a new Properties element, with a type attribute
        /// holding the runtime type's full name and invariant-culture text, so the saved file reads
        /// the same under any locale.
        /// </summary>
        public override void WriteConfig(XmlElement config)
        {
            XmlElement name = config.OwnerDocument.CreateElement("Properties");

            //Names
            XmlElement position = config.OwnerDocument.CreateElement("Position");
            position.SetAttribute("type", (camera.Position).GetType().FullName);
            // Vectors are stored as three numbers separated by single spaces; a position of (1.5,
            // 0, -2) becomes "1.5 0 -2".
            position.InnerText = camera.Position.X.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + camera.Position.Y.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + camera.Position.Z.ToString(CultureInfo.InvariantCulture.NumberFormat);
            name.AppendChild(position);

            XmlElement target = config.OwnerDocument.CreateElement("Target");
            target.SetAttribute("type", (camera.Target).GetType().FullName);
            target.InnerText = camera.Target.X.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + camera.Target.Y.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + camera.Target.Z.ToString(CultureInfo.InvariantCulture.NumberFormat);
            name.AppendChild(target);

            XmlElement upVector = config.OwnerDocument.CreateElement("UpVector");
            upVector.SetAttribute("type", (camera.UpVector).GetType().FullName);
            upVector.InnerText = camera.UpVector.X.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + camera.UpVector.Y.ToString(CultureInfo.InvariantCulture.NumberFormat) + " " + camera.UpVector.Z.ToString(CultureInfo.InvariantCulture.NumberFormat);
            name.AppendChild(upVector);

            XmlElement zNearPlane = config.OwnerDocument.CreateElement("ZNearPlane");
            zNearPlane.SetAttribute("type", (camera.ZNearPlane).GetType().FullName);
            zNearPlane.InnerText = (camera.ZNearPlane).ToString(CultureInfo.InvariantCulture.NumberFormat);
            name.AppendChild(zNearPlane);

            XmlElement zFarPlane = config.OwnerDocument.CreateElement("ZFarPlane");
            zFarPlane.SetAttribute("type", (camera.ZFarPlane).GetType().FullName);
            zFarPlane.InnerText = (camera.ZFarPlane).ToString(CultureInfo.InvariantCulture.NumberFormat);
            name.AppendChild(zFarPlane);

            XmlElement projectionType = config.OwnerDocument.CreateElement("ProjectionType");
            projectionType.SetAttribute("type", (camera.ProjectionType).GetType().FullName);
            // The enum is stored by its member name, for example "Perspective", and ReadConfig
            // parses that text back.
            projectionType.InnerText = (camera.ProjectionType).ToString();
            name.AppendChild(projectionType);

            XmlElement fov = config.OwnerDocument.CreateElement("Fov");
            fov.SetAttribute("type", (camera.Fov).GetType().FullName);
            fov.InnerText = (camera.Fov).ToString(CultureInfo.InvariantCulture.NumberFormat);
            name.AppendChild(fov);

            XmlElement scale = config.OwnerDocument.CreateElement("Scale");
            scale.SetAttribute("type", (camera.Scale).GetType().FullName);
            scale.InnerText = (camera.Scale).ToString(CultureInfo.InvariantCulture.NumberFormat);
            name.AppendChild(scale);

            // The port flags are read through their public properties, so the saved text is the
            // bool's ToString, "True" or "False".
            XmlElement inProjectionTransformElement = config.OwnerDocument.CreateElement("inProjectionTransform");
            inProjectionTransformElement.SetAttribute("type", (inProjectionTransform).GetType().FullName);
            inProjectionTransformElement.InnerText = (inProjectionTransform).ToString();
            name.AppendChild(inProjectionTransformElement);

            XmlElement inPositionElement = config.OwnerDocument.CreateElement("inPosition");
            inPositionElement.SetAttribute("type", (inPosition).GetType().FullName);
            inPositionElement.InnerText = (inPosition).ToString();
            name.AppendChild(inPositionElement);

            XmlElement inTargetElement = config.OwnerDocument.CreateElement("inTarget");
            inTargetElement.SetAttribute("type", (inTarget).GetType().FullName);
            inTargetElement.InnerText = (inTarget).ToString();
            name.AppendChild(inTargetElement);

            XmlElement inUpVectorElement = config.OwnerDocument.CreateElement("inUpVector");
            inUpVectorElement.SetAttribute("type", (inUpVector).GetType().FullName);
            inUpVectorElement.InnerText = (inUpVector).ToString();
            name.AppendChild(inUpVectorElement);

            // The Properties element is appended to config only after all children are built.
            config.AppendChild(name);
        }

        //Passes properties saved in configuration to the module
        public override void ReadConfig(XmlElement config)
        {
            // Only children named Properties are scanned, and within them each element is matched
            // by name; order does not matter and a later duplicate overwrites an earlier one.
            foreach (XmlElement node in config.ChildNodes)
            {
                if (node.Name == "Properties")
                {
                    foreach (XmlElement element in node.ChildNodes)
                    {
                        //Convert strings to the objects
                        switch (element.Name)
                        {
                            case "Position":
                                // Camera values are assigned to camera directly, not through the
                                // module's properties, so reading ProjectionType as User does not
                                // by itself add the projection transform port; that port comes
                                // from the inProjectionTransform entry.
                                camera.Position = FromString.GetVector3D(element.InnerText);
                                break;
                            case "Target":
                                camera.Target = FromString.GetVector3D(element.InnerText);
                                break;
                            case "UpVector":
                                camera.UpVector = FromString.GetVector3D(element.InnerText);
                                break;
                            case "ZNearPlane":
                                // The fallback passed to each FromString call equals the
                                // DefaultValue declared on the matching property, 1.0 here.
                                camera.ZNearPlane = FromString.GetFloat(element.InnerText, 1.0f);
                                break;
                            case "ZFarPlane":
                                camera.ZFarPlane = FromString.GetFloat(element.InnerText, 100.0f);
                                break;
                            case "ProjectionType":
                                camera.ProjectionType = FromString.GetProjectionType(element.InnerText, ProjectionType.Perspective);
                                break;
                            case "Fov":
                                camera.Fov = FromString.GetFloat(element.InnerText, (float)Math.PI / 4f);
                                break;
                            case "Scale":
                                camera.Scale = FromString.GetFloat(element.InnerText, 1.0f);
                                break;
                            case "inProjectionTransform":
                                // The port flags go through the property setters, so reading True
                                // adds the input port and reading False removes it if present.
                                inProjectionTransform = FromString.GetBool(element.InnerText, false);
                                break;
                            case "inPosition":
                                inPosition = FromString.GetBool(element.InnerText, false);
                                break;
                            case "inTarget":
                                inTarget = FromString.GetBool(element.InnerText, false);
                                break;
                            case "inUpVector":
                                inUpVector = FromString.GetBool(element.InnerText, false);
                                break;
                            default:
                                // Element names the switch does not know are only written to debug
                                // output and otherwise ignored.
                                Debug.WriteLine("Unreaded value:" + element.Name + " - " + element.InnerText);
                                break;
                        }
                    }
                }
            }
        }

        public override Module DeepCopy()
        {
            // base.DeepCopy produces the new module, and the copy is then assigned the Camera
            // returned by camera.DeepCopy() rather than this module's own instance.
            CameraSource module = (CameraSource)base.DeepCopy();
            module.camera = (Camera)camera.DeepCopy();

            return module;
        }
    }
}
