/*
 * Holds the parameters of a scene camera: position, target, up vector, clipping planes, projection
 * type, field of view, orthographic scale and a projection transform. Every property setter calls
 * UpdateModificationTime, so anything that compares modification times sees each change. The
 * constructor fills in working defaults, and DeepCopy gives the copy its own vector and transform
 * instances. WriteData emits a "camera" element with one child per field, each tagged with a
 * "type" attribute. ReadData walks those children until the closing "camera" tag, creating vector
 * and transform objects from the type names it finds.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Text;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	[DataObject("Represents camera. Camera captures the Scene. Important settings are position, direction and projection type.")]
	public class Camera : DataObject
	{
		#region private_members
		private Vector3D   position;
		private Vector3D   target;
		private Vector3D   upVector;
		private float      zNearPlane;
		private float      zFarPlane;
		private ProjectionType projectionType;
		/// <summary>
		/// Stored in radians; the default π/4 is about 0.785 rad, or 45 degrees.
		/// </summary>
		private float      fov;
		private float      scale;
		private Transform3D projectionTransform;
		#endregion private_members

		#region public_properties

		///<summary>
		///Position of Camera in world coordinates.
		///</summary>
		public Vector3D Position
		{
			get
			{
				return position;
			}
			set
			{
				position = value;
				UpdateModificationTime();
			}
		}

		/// <summary>
		///Where is Camera looking at.
		///</summary>
		public Vector3D Target
		{
			get
			{
				return target;
			}
			set
			{
                target = value;
				UpdateModificationTime();
			}
		}

	
		/// <summary>
		///Up direction of Camera.
		///</summary>
		public Vector3D UpVector
		{
			get
			{
				return upVector;
			}
			set
			{
				upVector = value;
				UpdateModificationTime();
			}
		}
		
		/// <summary>
		/// Z-axis position of near clipping plane. 
		/// </summary>
		public float ZNearPlane
		{
			get
			{
				return zNearPlane;
			}
			set
			{
				zNearPlane = value;
				UpdateModificationTime();
			}
		}

		/// <summary>
		/// Z-axis position of far clipping plane. 
		/// </summary>
		public float ZFarPlane
		{
			get
			{
				return zFarPlane;
			}
			set
			{
				zFarPlane = value;
				UpdateModificationTime();
			}
		}

		/// <summary>
		/// Projection type.
		/// </summary>
		public ProjectionType ProjectionType
		{
			get
			{
				return projectionType;
			}
			set
			{
				projectionType = value;
				UpdateModificationTime();
			}
		}

		/// <summary>
		///	Field of view. Used in perspective projection type.
		/// </summary>
		public float Fov
		{
			get
			{
				return fov;
			}
			set
			{
				fov = value;
				UpdateModificationTime();
			}
		}

		/// <summary>
		/// Scale factor of orthogonal projection.
		/// </summary>
		public float Scale
		{
			get
			{
				return scale;
			}
			set
			{
				scale = value;
				UpdateModificationTime();
			}
		}

		/// <summary>
		/// Projection Transform.
		/// </summary>
		public Transform3D ProjectionTransform
		{
			get
			{
				return this.projectionTransform;
			}
			set
			{
				this.projectionTransform = value;
				UpdateModificationTime();
			}
		}
		#endregion public_properties

		#region public_methods
		/// <summary>
		/// Initialize instance.
		/// </summary>
		public Camera()
		{
			// Defaults place the camera one unit out along +Z, looking at the origin with +Y as
			// up.
			position = new Vector3D(0,0,1.0);
			target   = new Vector3D(0,0,0);
			upVector = new Vector3D(0,1,0);
			zNearPlane = 0.01f;
			zFarPlane = 100.0f;
			projectionType = ProjectionType.Perspective;
			// π/4 is computed in double and then cast to float; the division by 4.0f then runs in
			// float.
			fov = (float)Math.PI/4.0f;
			scale = 1f;
			projectionTransform = new Transform3D ();

			// The fields above were assigned directly rather than through the setters, so a single
			// stamp here covers the whole initialization.
			UpdateModificationTime();
		}

		/// <summary>
		/// Return string representing object state for debug reason.
		/// </summary>
		/// <returns>String representing state of the Camera.</returns>
		public override string ToString()
		{
			// The concatenations below format floats in the current culture, so the decimal
			// separator can differ from the invariant output of WriteData; the text is for
			// debugging only.
			StringBuilder sb = new StringBuilder(GetType().FullName+":\r\n");
			sb.Append("Position: "+this.Position+"\r\n");
			sb.Append("Target: "+this.Target+"\r\n");
			sb.Append("UpVector: "+this.UpVector+"\r\n");
			sb.Append("ZNearPlane: "+this.ZNearPlane+"\r\n");
			sb.Append("ZFarPlane: "+this.ZFarPlane+"\r\n");
			sb.Append("ProjectionType: "+this.ProjectionType+"\r\n");
			sb.Append("FOV: "+this.Fov+"\r\n");
			sb.Append("Scale: "+this.Scale+"\r\n");
			sb.Append("ProjectionTransform: "+this.ProjectionTransform+"\r\n");
			sb.Append("\r\n");
			return sb.ToString();
		}

		#region DataObjectMemberImplementation
		/// <summary>
		/// `&amp;=` does not short-circuit, so every member's check runs even after one has failed;
		/// the scalar fields are not checked.
		/// </summary>
		public override bool CheckConsistence()
		{
			bool ret = true;
			ret &= position.CheckConsistence();
			ret &= target.CheckConsistence();
			ret &= upVector.CheckConsistence();
			ret &= projectionTransform.CheckConsistence();
			return ret;
		}

		/// <summary>
		/// Starts from a fresh Camera and overwrites all of its fields directly, so the copy's
		/// modification time comes from its own constructor rather than from this instance.
		/// </summary>
		public override IDataObject DeepCopy()
		{
			Camera newCamera = new Camera();
			newCamera.position = (Vector3D)this.position.DeepCopy ();
			newCamera.target = (Vector3D)this.target.DeepCopy ();
			newCamera.upVector = (Vector3D)this.upVector.DeepCopy ();
			newCamera.zNearPlane = this.zNearPlane;
			newCamera.zFarPlane = this.zFarPlane;
			newCamera.projectionType = this.projectionType;
			newCamera.fov = this.fov;
			newCamera.scale = this.scale;
			newCamera.projectionTransform = (Transform3D)this.projectionTransform.DeepCopy();
			return newCamera;
		}

		/// <summary>
		/// Registers this type and the types of its members each time the property is read, then
		/// returns the list kept by the base class.
		/// </summary>
		public override string[] LibNames
		{
			get
			{
				AddLibName(GetType());
				AddLibName(typeof(Vector3D));
				AddLibName(typeof(ProjectionType));
				AddLibName(typeof(Transform3D));
				return base.LibNames;
			}
		}

		/// <summary>
		/// Only elements whose names match a case are assigned, so any field missing from the XML
		/// keeps its current value; names are compared case-sensitively.
		/// </summary>
		public override void ReadData(XmlTextReader xmlTextReader)
		{
			while (xmlTextReader.Read())
			{
				if(xmlTextReader.NodeType == XmlNodeType.Element)
				{
					switch(xmlTextReader.Name)
					{
						case "position":
							// The element must carry a "type" attribute; its trimmed value is
							// resolved through Globals.FindType, an instance is created with the
							// parameterless constructor, and that instance then reads its own
							// content from the same reader.
							this.position =	(Vector3D)Activator.CreateInstance(Globals.FindType(xmlTextReader.GetAttribute("type").Trim()));
							this.position.ReadData(xmlTextReader);
							break;
					
						// The target is stored under the element name "lookat", matching what
						// WriteData emits.
						case "lookat":
							this.target = (Vector3D)Activator.CreateInstance(Globals.FindType(xmlTextReader.GetAttribute("type").Trim()));
							this.target.ReadData(xmlTextReader);
							break;

						case "upvector":
							this.upVector = (Vector3D)Activator.CreateInstance(Globals.FindType(xmlTextReader.GetAttribute("type").Trim()));
							this.upVector.ReadData(xmlTextReader);
							break;

						case "znearplane":
							this.zNearPlane = FromString.GetFloat(xmlTextReader.ReadString(),1);
							break;

						case "zfarplane":
							this.zFarPlane = FromString.GetFloat(xmlTextReader.ReadString(),100);
							break;

						case "projectiontype":
							this.projectionType = FromString.GetProjectionType(xmlTextReader.ReadString(),ProjectionType.Perspective);
							break;

						case "fov":
							this.fov = FromString.GetFloat(xmlTextReader.ReadString(),(float)(Math.PI/4));
							break;

						case "scale":
							this.scale = FromString.GetFloat(xmlTextReader.ReadString(),1);
							break;

						// Both spellings are accepted; WriteData writes the all-lowercase form.
						case "projectionTransform":
						case "projectiontransform":
							this.projectionTransform = (Transform3D)Activator.CreateInstance(Globals.FindType(xmlTextReader.GetAttribute("type").Trim()));
							this.projectionTransform.ReadData(xmlTextReader);
							break;
					}
				}
				// This check runs after the element switch, so closing tags of child elements are
				// skipped and the loop stops only at the camera's own closing tag, or when the
				// stream ends.
				if (xmlTextReader.NodeType == XmlNodeType.EndElement && xmlTextReader.Name == "camera")
					break;
			}
			// Fields were set directly, so one stamp here marks the whole read as a single
			// modification.
			UpdateModificationTime();
		}
		
		/// <summary>
		/// The child element names here must match the cases in ReadData. Scalars also receive a
		/// "type" attribute, but ReadData never reads it for them.
		/// </summary>
		public override void WriteData(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("camera");
			
			xmlTextWriter.WriteStartElement("position");
			xmlTextWriter.WriteAttributeString("type",position.GetType().FullName);
			position.WriteData(xmlTextWriter);
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("lookat");
			xmlTextWriter.WriteAttributeString("type",target.GetType().FullName);
			target.WriteData(xmlTextWriter);
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("upvector");
			xmlTextWriter.WriteAttributeString("type",upVector.GetType().FullName);
			upVector.WriteData(xmlTextWriter);
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("znearplane");
			xmlTextWriter.WriteAttributeString("type",zNearPlane.GetType().FullName);
			// Invariant formatting always writes "." as the decimal separator, whatever the
			// machine's locale.
			xmlTextWriter.WriteString(zNearPlane.ToString(CultureInfo.InvariantCulture.NumberFormat));
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("zfarplane");
			xmlTextWriter.WriteAttributeString("type",zFarPlane.GetType().FullName);
			xmlTextWriter.WriteString(zFarPlane.ToString(CultureInfo.InvariantCulture.NumberFormat));
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("projectiontype");
			xmlTextWriter.WriteAttributeString("type",projectionType.GetType().FullName);
			// The enum is written as its member name, for example "Perspective".
			xmlTextWriter.WriteString(projectionType.ToString());
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("fov");
			xmlTextWriter.WriteAttributeString("type",fov.GetType().FullName);
			xmlTextWriter.WriteString(fov.ToString(CultureInfo.InvariantCulture.NumberFormat));
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("scale");
			xmlTextWriter.WriteAttributeString("type",scale.GetType().FullName);
			xmlTextWriter.WriteString(scale.ToString(CultureInfo.InvariantCulture.NumberFormat));
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteStartElement("projectiontransform");
			xmlTextWriter.WriteAttributeString("type",projectionTransform.GetType().FullName);
			projectionTransform.WriteData(xmlTextWriter);
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteEndElement();
		}
		#endregion DataObjectMemberImplementation
		#endregion public_methods
    }
}
