/*
 * Shows one axis-aligned slice of a volume. The first point attribute of a regular grid input is
 * flattened to bytes and wrapped in a TextureVolCut. That texture is paired with a two-triangle
 * quad placed at the slice position. Execute builds both after each simulation start, because the
 * start handler clears the texture; later calls only resend the quad. Key presses from the picker
 * move the slice, update the texture in place and rebuild the quad. The ColorMode setter adds or
 * removes the ColorFunction in-port, and WriteConfig and ReadConfig store the four user settings
 * as XML.
 */
using System;
using System.Collections;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;
using System.Windows.Forms;
using System.Xml;
using System.ComponentModel;


namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Describes the port that the ColorMode setter creates only while ColorMode is Extern.
	/// </summary>
	[Jaldefen.Fennonia.Core.PortInfo("ColorFunction", "module which encapsulates color mapping function")]
	class VolumeCutter : Jaldefen.Fennonia.Core.Module
	{
		/// <summary>
		/// Slice index along the current axis; the key handler keeps it between 1 and size - 2, and
		/// VolumeLoad resets it to the middle.
		/// </summary>
		int cutLocation;
		/// <summary>
		/// Voxel count along the cut axis, set only in VolumeLoad; InitUNSTRGrid uses it to
		/// normalize cutLocation.
		/// </summary>
		int size;
		int sizeX;
		int sizeY;
		int sizeZ;
		BasePicker picker;
		Jaldefen.Fennonia.Visualization.Mesh mesh;
		byte[] data;
		TextureVolCut texture;
		AxisEnum axis;
		/// <summary>
		/// change is set by a key press and cleared by the next Execute. changeDone false means the
		/// next Execute must send the quad again with true as the third SetOutput argument.
		/// </summary>
		bool change;
		bool changeDone;
		Keys moveUp;
		Keys moveDown;
		ColorEnum colorMode;
		/// <summary>
		/// Tracks whether the ColorFunction in-port exists, so the setter adds it or removes it
		/// only once per switch.
		/// </summary>
		bool exterColorFce;
		Jaldefen.Fennonia.Visualization.RegGridND grid;

		[Description("color mapping function")]
		[Category("color")]
		public ColorEnum ColorMode 
		{
			get {return colorMode;}

			set 
			{
				colorMode = value;

				if (colorMode == ColorEnum.Extern)
				{
					if (!exterColorFce) AddInPort("ColorFunction", typeof(ColorMappingFunction));
					exterColorFce = true;
				}
				else
				{
					if (exterColorFce == true)
					{
						RemoveInPort("ColorFunction");
						exterColorFce = false;
					}
				}
			}
		}

		[Category("control")]
		[Description("key to move cutting plane up")]
		public Keys MoveUp
		{
			get {return moveUp;}
			set {moveUp = value;}
		}

		[Category("control")]
		[Description("key to move cutting plane down")]
		public Keys MoveDown
		{
			get {return moveDown;}
			set {moveDown = value;}
		}

		[Description("cutting plane direction")]
		[Category("control")]
		public AxisEnum Axis
		{
			get {return axis;}
			set {axis = value;}
		}

		public VolumeCutter()
			: base()
		{
			AddOutPort("quad", typeof(Jaldefen.Fennonia.Visualization.Mesh));
			AddOutPort("texture", typeof(TextureVolCut));
			AddInPort( "picker", typeof( BasePicker));
			AddInPort("data", typeof(Jaldefen.Fennonia.Visualization.RegGridND));

			// Only the picker port is acted on when data arrives; the grid is read later, in
			// Execute.
			DataReady += new Module.DataReadyEventHandler(VolumeCutter_DataReady);

			change = false;

			changeDone = true;

			exterColorFce = false;

			// VolumeLoad overwrites this with the middle slice before any quad is built.
			cutLocation = 5;
			axis = AxisEnum.Z;
			moveUp = Keys.Up;
			moveDown = Keys.Down;

			colorMode = ColorEnum.BlueToRed;
			SimulationStarted += new Module.SimulationStartedEventHandler(VolumeCutter_SimulationStarted);
		}

		private void VolumeCutter_SimulationStarted(object source)
		{
			// A null texture makes the next Execute reload the grid and rebuild everything.
			texture = null;
		}

		public override void Execute()
		{
			// On the Execute after a build, the quad is sent once more with true.
			if (texture != null && changeDone == false)
			{
				SetOutput("quad", mesh, true);
				changeDone = true;
			}

			if (texture == null)
			{
				// Loading must come first, because it sets the sizes and cutLocation that
				// InitUNSTRGrid and the texture constructor read.
				grid = (Jaldefen.Fennonia.Visualization.RegGridND)GetInput("data");

				data = VolumeLoad();
				InitUNSTRGrid();

				texture = new TextureVolCut(sizeX, sizeY, sizeZ, data, cutLocation, axis);

				if(exterColorFce)
				{
					texture.MapFce = (ColorMappingFunction)GetInput("ColorFunction");
				}

				// Only GreyScale sets Rgbtable; BlueToRed and Extern both leave it false.
				if(colorMode == ColorEnum.GreyScale)
				{
					texture.Rgbtable = true;
				}
				else
				{
					texture.Rgbtable = false;
				}
				
				SetOutput("texture", texture, false);
				SetOutput("quad", mesh, false);
				changeDone = false;
				return;
			}

			// ReloadData already sent the quad with false. It is sent with false again here and
			// changeDone is cleared, so the following Execute sends it with true.
			if (change)
			{
				SetOutput("quad", mesh, !change);
				change = false;
				changeDone = false;
			}
		}

		void VolumeCutter_DataReady(object source, Jaldefen.Fennonia.Core.InPort inPort)
		{
			if (inPort.Name == "picker" )
			{
				picker = ( BasePicker) GetInput( "picker");
				picker.KeyDown += new KeyEventHandler( picker_KeyDown);
			}
		}

		void picker_KeyDown(object sender, KeyEventArgs e)
		{
			// Keys are ignored until the first build, because data, size and texture are not set
			// yet.
			if (texture == null) return;
			if (e.KeyCode == moveUp)
			{
				// Upper bound is size - 2: with size 64 the slice stops at 62; the lower bound
				// below stops it at 1.
				if (cutLocation < size - 2)
				{
					cutLocation++;
					ReloadData();
					change = true;
				}
			}

			if (e.KeyCode == moveDown)
			{
				if (cutLocation > 1)
				{
					cutLocation--;
					change = true;
					ReloadData();
				}
			}
		}

		void InitUNSTRGrid()
		{
			UniformDataArray cells = new UniformDataArray(typeof(Jaldefen.Fennonia.Visualization.Triangle), 2);
			UniformDataArray vertices = new UniformDataArray(typeof(Jaldefen.Fennonia.Visualization.Point3D), 6);
			UniformDataArray texCoords = new UniformDataArray(typeof(Jaldefen.Fennonia.Visualization.TextureCoord), 6);

			// Maps the slice index into the -1..1 cube: with size 64, cutLocation 32 gives 0 and
			// cutLocation 1 gives -0.96875.
			float v = 2*((float)cutLocation / (float)size) -1 ;

			// Each axis branch spans the other two coordinates over -1..1. Vertices 1 and 4 share
			// a position, as do 2 and 5, so the two triangles cover the square without sharing
			// indices.
			if (axis == AxisEnum.X)
			{
				vertices[0] = new Point3D(v, -1, 1);
				vertices[1] = new Point3D(v, 1, 1);
				vertices[2] = new Point3D(v, -1, -1);
				vertices[3] = new Point3D(v, 1, -1);
				vertices[4] = new Point3D(v, 1, 1);
				vertices[5] = new Point3D(v, -1, -1);
			}

			if (axis == AxisEnum.Y)
			{
				vertices[0] = new Point3D(1, v, 1);
				vertices[1] = new Point3D(-1, v, 1);
				vertices[2] = new Point3D(1, v, -1);
				vertices[3] = new Point3D(-1, v, -1);
				vertices[4] = new Point3D(-1, v, 1);
				vertices[5] = new Point3D(1, v, -1);
			}

			if (axis == AxisEnum.Z)
			{
				vertices[0] = new Point3D(1, -1, v);
				vertices[1] = new Point3D(-1, -1, v);
				vertices[2] = new Point3D(1, 1, v);
				vertices[3] = new Point3D(-1, 1, v);
				vertices[4] = new Point3D(-1, -1, v);
				vertices[5] = new Point3D(1, 1, v);
			}

			// The same corner coordinates are used for all three axes, with the third component 0;
			// entries 1 and 4, and 2 and 5, match like their vertices.
			texCoords[0] = new TextureCoord(1, 1, 0);
			texCoords[1] = new TextureCoord(0, 1, 0);
			texCoords[2] = new TextureCoord(1, 0, 0);
			texCoords[3] = new TextureCoord(0, 0, 0);
			texCoords[4] = new TextureCoord(0, 1, 0);
			texCoords[5] = new TextureCoord(1, 0, 0);

			cells[0] = new Jaldefen.Fennonia.Visualization.Triangle(0, 1, 2);
			cells[1] = new Jaldefen.Fennonia.Visualization.Triangle(3, 4, 5);

			// A new mesh is built on every call, so the previously sent quad object is not
			// modified.
			mesh = new Mesh();
			mesh.AddCells(typeof(Jaldefen.Fennonia.Visualization.Triangle).Name, cells);
			mesh.Points = vertices;
			mesh.AddPointAttrs(typeof(TextureCoord).Name, texCoords);
		}

		void ReloadData()
		{
			// Updates the texture first, then builds a fresh quad and sends it with false from
			// within the key handler.
			texture.UpdateData(data, cutLocation, axis);
			InitUNSTRGrid();
			SetOutput("quad", mesh, false);
		}

		byte[] VolumeLoad()
		{
			// Only the first attribute id the enumerator yields is read.
			ICollection collection = grid.GetPointAttrIds();
			IEnumerator enumer = collection.GetEnumerator();
			enumer.MoveNext();
			string indice = (string)enumer.Current;
			FennoniaArray pointAttrVal = grid.GetPointAttrs(indice);
			int x = 0;
			// Flattened with X outermost and Z innermost, so voxel (i, j, k) lands at (i * sizeY +
			// j) * sizeZ + k; each Scalar value is cast to byte.
			byte[] res = new byte[pointAttrVal.Lengths[0] * pointAttrVal.Lengths[1] * pointAttrVal.Lengths[2]];

			for (int i = 0; i < pointAttrVal.Lengths[0]; i++)
			{
				for (int j = 0; j < pointAttrVal.Lengths[1]; j++)
				{
					for (int k = 0; k < pointAttrVal.Lengths[2];k++)
					{
						Scalar s = (Scalar)pointAttrVal[i,j,k];
						res[x] = (byte)s.Value;
						x++;
					}
				}
			}

			sizeX = pointAttrVal.Lengths[0];
			sizeY = pointAttrVal.Lengths[1];
			sizeZ = pointAttrVal.Lengths[2];

			// size is derived from the axis only here, so changing Axis after a build keeps the
			// old size until the next load.
			switch(axis)
			{
				case AxisEnum.X:
					size = sizeX;
					break;
				case AxisEnum.Y:
					size = sizeY;
					break;
				case AxisEnum.Z:
					size = sizeZ;
					break;
			}

			// Starts at the middle slice: size 64 gives 32, and size 7 gives 3.
			cutLocation = size /  2;

			return res;
		}

		public override void WriteConfig(XmlElement config)
		{
			// Writes one Properties element holding axis, up, down and color, each with its enum
			// type name as an attribute and the value's name as text, the form ReadConfig parses
			// back.
			XmlElement top = config.OwnerDocument.CreateElement("Properties");
			XmlElement axisElement = config.OwnerDocument.CreateElement("axis");
			axisElement.SetAttribute("type", axis.GetType().FullName);
			axisElement.InnerText = axis.ToString();
			top.AppendChild(axisElement);
			XmlElement upElement = config.OwnerDocument.CreateElement("up");
			upElement.SetAttribute("type", moveUp.GetType().FullName);
			upElement.InnerText = moveUp.ToString();
			top.AppendChild(upElement);
			XmlElement downElement = config.OwnerDocument.CreateElement("down");
			downElement.SetAttribute("type", moveDown.GetType().FullName);
			downElement.InnerText = moveDown.ToString();
			top.AppendChild(downElement);
			XmlElement colorElement = config.OwnerDocument.CreateElement("color");
			colorElement.SetAttribute("type", colorMode.GetType().FullName);
			colorElement.InnerText = colorMode.ToString();
			top.AppendChild(colorElement);
			config.AppendChild(top);
		}

		public override void ReadConfig(XmlElement config)
		{
			// Unknown element names are ignored and missing ones keep their current values;
			// Enum.Parse throws on text that names no member.
			foreach (XmlElement element in config.ChildNodes)
			{
				if (element.Name == "Properties")
				{
					foreach (XmlElement i in element.ChildNodes)
					{
						string s;
						if ((s = i.Name) != null)
						{
							if (s == "axis")
							{
								axis = (AxisEnum)Enum.Parse(typeof(AxisEnum), i.InnerText);
							}
							else
							{
								if (s == "up")
								{
									moveUp = (Keys)Enum.Parse(typeof(Keys), i.InnerText);
								}
								else
								{
									if (s == "down")
									{
										moveDown = (Keys)Enum.Parse(typeof(Keys), i.InnerText);
									}
									else
									{
										if (s == "color")
										{
											// Goes through the property rather than the field, so
											// the ColorFunction port is added or removed to match
											// the restored mode.
											ColorMode = (ColorEnum)Enum.Parse(typeof(ColorEnum), i.InnerText);
										}
									}
								}
							}
						}
					}
				}
			}
		}

	}
}
