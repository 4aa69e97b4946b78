/*
 * Holds one renderable scene item: an unstructured grid paired with a Material, plus display
 * settings such as fill mode, culling, shading, lighting, point size, visibility flags and vertex
 * attribute names. Every public property setter stores its value and then calls
 * UpdateModificationTime, and the constructor fills in defaults through those setters. WriteData
 * emits a sceneobject XML element with one child per setting, each tagged with its runtime type
 * name. ReadData walks the reader until the matching end tag, parses simple values through
 * FromString helpers, and builds the Material and grid from their type attribute before handing
 * them the reader. DeepCopy clones the grid and material and copies every setting, including
 * frame, which the XML round trip does not carry.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Jaldefen.Graphics.D3DUT;

using Core = Jaldefen.Fennonia.Core;
using Visu = Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// Representation of the object in the Scene.
    /// It is a composition of UnstructuredGrid and Material.
    /// </summary>
    [Core.DataObject("Representation of the object in the Scene. It is a composition of UnstructuredGrid and Material.")]
    public class SceneObject : Core.DataObject
    {
        /// <summary>
        /// Backing fields for the public properties below. ReadData and DeepCopy assign several of
        /// them directly, so those writes skip the setter's UpdateModificationTime call.
        /// </summary>
        private string name;
        private VertexAttributes prefferedVertexAttributes;
        private bool showSceneObject;
        private bool lighting;
        private FillMode fillMode;
        private Cull cull;
        private ShadeMode shadeMode;
        private bool normalizeNormals;
        private bool colorVertex;
        private Visu.UnstrGrid unstructuredGrid;
        private Material material;
        private bool materialEnable;
        private string colorAttributeName;
        private string normalAttributeName;
        private string textureAttributeName;
        private bool showBoundingBox;
        private float pointSize;
        private RenderElements render;
        /// <summary>
        /// Frame (time step) of an animation the object belongs to; -1 for all frames.
        /// </summary>
        public int frame = -1;
        /// <summary>
        /// Texture of the object; nothing in the project sets one, so it stays null.
        /// </summary>
        internal TextureObject TextureObj { get; }

        /// <summary>
        /// Each public property from here through Render follows one pattern: the getter returns
        /// the backing field, and the setter stores the value and then calls
        /// UpdateModificationTime. Because of this, any assignment through a property goes through
        /// that call, even when it assigns the same value.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                UpdateModificationTime();
            }
        }

        public VertexAttributes PrefferedVertexAttributes
        {
            get
            {
                return prefferedVertexAttributes;
            }
            set
            {
                prefferedVertexAttributes = value;
                UpdateModificationTime();
            }
        }

        public bool ShowSceneObject
        {
            get
            {
                return showSceneObject;
            }
            set
            {
                showSceneObject = value;
                UpdateModificationTime();
            }
        }

        public bool Lighting
        {
            get
            {
                return lighting;
            }
            set
            {
                lighting = value;
                UpdateModificationTime();
            }
        }

        public FillMode FillMode
        {
            get
            {
                return fillMode;
            }
            set
            {
                fillMode = value;
                UpdateModificationTime();
            }
        }

        public Cull Cull
        {
            get
            {
                return cull;
            }
            set
            {
                cull = value;
                UpdateModificationTime();
            }
        }
        
        public ShadeMode ShadeMode
        {
            get
            {
                return shadeMode;
            }
            set
            {
                shadeMode = value;
                UpdateModificationTime();
            }
        }

        public bool NormalizeNormals
        {
            get
            {
                return normalizeNormals;
            }
            set
            {
                normalizeNormals = value;
                UpdateModificationTime();
            }
        }

        public bool ColorVertex
        {
            get
            {
                return colorVertex;
            }
            set
            {
                colorVertex = value;
                UpdateModificationTime();
            }
        }

        /// <summary>
        /// The constructor gives no grid, so this stays null until it is assigned or read from XML.
        /// WriteData, CheckConsistence and LibNames all dereference it, so they need a grid to be
        /// present.
        /// </summary>
        public Visu.UnstrGrid UnstructuredGrid
        {
            get
            {
                return unstructuredGrid;
            }
            set
            {
                unstructuredGrid = value;
                UpdateModificationTime();
            }
        }
        
        /// <summary>
        /// Unlike the grid, this starts out non-null, because the constructor creates a new
        /// Material. ReadData replaces it with an instance of whatever type the XML names.
        /// </summary>
        public Material Material
        {
            get
            {
                return material;
            }
            set
            {
                material = value;
                UpdateModificationTime();
            }
        }

        public bool MaterialEnable
        {
            get
            {
                return materialEnable;
            }
            set
            {
                materialEnable = value;
                UpdateModificationTime();
            }
        }

        public string ColorAttributeName
        {
            get
            {
                return colorAttributeName;
            }
            set
            {
                colorAttributeName = value;
                UpdateModificationTime();
            }
        }

        public string NormalAttributeName
        {
            get
            {
                return normalAttributeName;
            }
            set
            {
                normalAttributeName = value;
                UpdateModificationTime();
            }
        }

        public string TextureAttributeName
        {
            get
            {
                return textureAttributeName;
            }
            set
            {
                textureAttributeName = value;
                UpdateModificationTime();
            }
        }
        
        public bool ShowBoundingBox
        {
            get
            {
                return showBoundingBox;
            }
            set
            {
                showBoundingBox = value;
                UpdateModificationTime();
            }
        }

        /// <summary>
        /// There is no range check, so any float is stored as given. WriteData formats it with the
        /// invariant culture.
        /// </summary>
        public float PointSize
        {
            get
            {
                return pointSize;
            }
            set
            {
                pointSize = value;
                UpdateModificationTime();
            }
        }
        
        public RenderElements Render
        {
            get
            {
                return render;
            }
            set
            {
                render = value;
                UpdateModificationTime();
            }
        }
        

        /// <summary>
        /// Defaults are assigned through the property setters, so UpdateModificationTime runs once
        /// per assignment and once more at the end. ReadData passes these same values as its
        /// fallbacks. UnstructuredGrid and TextureObj remain null, and frame keeps its initializer
        /// value of -1.
        /// </summary>
        public SceneObject()
        {
            PrefferedVertexAttributes = VertexAttributes.None;
            ShowSceneObject = true;
            ShowBoundingBox = false;

            Lighting = false;
            Render = RenderElements.Cells;
            FillMode = FillMode.Solid;
            PointSize = 1.0f;
            Cull = Cull.None;
            ShadeMode = ShadeMode.Gouraud;
            NormalizeNormals = true;
            ColorVertex = true;

            Name = "Scene object";
            ColorAttributeName = "ColorRGBA";
            NormalAttributeName = "Normal3D";
            TextureAttributeName = "TextureUV";

            // This fresh Material is what a DeepCopy keeps when the source object's material is
            // null.
            Material = new Material();
            MaterialEnable = false;

            UpdateModificationTime();
        }


        /// <summary>
        /// Sets the frame (time step) of an animation the object belongs to.
        /// </summary>
        public void SetFrame(int frame)
        {
            // Neither WriteData nor ReadData writes or reads frame, so only DeepCopy carries it
            // over. This method does not call UpdateModificationTime, unlike the property setters.
            this.frame = frame;
        }

        public override string ToString()
        {
            // The header holds the full type name and Name in brackets, followed by one "Label:
            // value" line per setting, each ending in \r\n. For a default object it begins
            // "Jaldefen.Fennonia.UnstrGridRendering.SceneObject [Scene object]: ".
            System.Text.StringBuilder sb = new System.Text.StringBuilder(GetType().FullName + " [" + Name + "]: \r\n");

            sb.Append("PrefferedVertexAttributes: ");
            sb.Append(PrefferedVertexAttributes.ToString() + "\r\n");

            sb.Append("ShowSceneObject: ");
            sb.Append(ShowSceneObject.ToString() + "\r\n");

            sb.Append("ShowBoundingBox: ");
            sb.Append(ShowBoundingBox.ToString() + "\r\n");

            sb.Append("Lighting: ");
            sb.Append(Lighting.ToString() + "\r\n");

            sb.Append("Render: ");
            sb.Append(Render.ToString() + "\r\n");

            sb.Append("FillMode: ");
            sb.Append(FillMode.ToString() + "\r\n");

            sb.Append("PointSize: ");
            // This uses the current culture, unlike WriteData, so 1.5f may appear as "1,5" on a
            // machine with a comma decimal separator.
            sb.Append(PointSize.ToString() + "\r\n");

            sb.Append("Cull: ");
            sb.Append(Cull.ToString() + "\r\n");

            sb.Append("ShadeMode: ");
            sb.Append(ShadeMode.ToString() + "\r\n");

            sb.Append("NormalizeNormals: ");
            sb.Append(NormalizeNormals.ToString() + "\r\n");

            sb.Append("ColorVertex: ");
            sb.Append(ColorVertex.ToString() + "\r\n");

            sb.Append("ColorAttributeName: ");
            sb.Append(ColorAttributeName.ToString() + "\r\n");

            sb.Append("NormalAttributeName: ");
            sb.Append(NormalAttributeName.ToString() + "\r\n");

            sb.Append("TextureAttributeName: ");
            sb.Append(TextureAttributeName.ToString() + "\r\n");

            sb.Append("MaterialEnable: ");
            sb.Append(MaterialEnable.ToString() + "\r\n");

            sb.Append("Material: \r\n");
            // No line break is added after the material's text, so Material.ToString decides
            // whether "UnstructuredGrid:" starts on a new line.
            sb.Append(Material.ToString());

            sb.Append("UnstructuredGrid: \r\n");
            // StringBuilder.Append(object) appends nothing for null, so an object without a grid
            // prints the label with no content after it.
            sb.Append(UnstructuredGrid);

            sb.Append("\r\n");

            return sb.ToString();
        }

        public override void WriteData(System.Xml.XmlTextWriter xmlTextWriter)
        {
            // Everything is wrapped in a single sceneobject element. ReadData stops reading when
            // it reaches this element's end tag.
            xmlTextWriter.WriteStartElement("sceneobject");
            xmlTextWriter.WriteStartElement("name");
            // Each child element carries a "type" attribute with the runtime type's full name.
            // ReadData ignores it for simple values but uses it to instantiate the Material and
            // the grid. Because GetType is called on each field, name, the three attribute names,
            // material and unstructuredGrid must be non-null when this runs.
            xmlTextWriter.WriteAttributeString("type", name.GetType().FullName);
            xmlTextWriter.WriteString(name);
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("prefferedvertexattributes");
            xmlTextWriter.WriteAttributeString("type", prefferedVertexAttributes.GetType().FullName);
            xmlTextWriter.WriteString(prefferedVertexAttributes.ToString());
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("showsceneobject");
            xmlTextWriter.WriteAttributeString("type", showSceneObject.GetType().FullName);
            // bool.ToString with a format provider yields the same "True" or "False" as the
            // parameterless form, so the invariant culture changes nothing for the bool values.
            xmlTextWriter.WriteString(showSceneObject.ToString(CultureInfo.InvariantCulture.NumberFormat));
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("showboundingbox");
            xmlTextWriter.WriteAttributeString("type", showBoundingBox.GetType().FullName);
            xmlTextWriter.WriteString(showBoundingBox.ToString(CultureInfo.InvariantCulture.NumberFormat));
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("lighting");
            xmlTextWriter.WriteAttributeString("type", lighting.GetType().FullName);
            xmlTextWriter.WriteString(lighting.ToString());
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("render");
            xmlTextWriter.WriteAttributeString("type", render.GetType().FullName);
            xmlTextWriter.WriteString(render.ToString());
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("fillmode");
            xmlTextWriter.WriteAttributeString("type", fillMode.GetType().FullName);
            xmlTextWriter.WriteString(fillMode.ToString());
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("pointsize");
            xmlTextWriter.WriteAttributeString("type", pointSize.GetType().FullName);
            // The invariant culture makes the decimal separator '.' whatever the thread culture
            // is, so 0.5f is written as "0.5".
            xmlTextWriter.WriteString(pointSize.ToString(CultureInfo.InvariantCulture.NumberFormat));
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("cull");
            xmlTextWriter.WriteAttributeString("type", cull.GetType().FullName);
            xmlTextWriter.WriteString(cull.ToString());
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("shademode");
            xmlTextWriter.WriteAttributeString("type", shadeMode.GetType().FullName);
            xmlTextWriter.WriteString(ShadeMode.ToString());
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("normalizenormals");
            xmlTextWriter.WriteAttributeString("type", normalizeNormals.GetType().FullName);
            xmlTextWriter.WriteString(NormalizeNormals.ToString());
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("colorvertex");
            xmlTextWriter.WriteAttributeString("type", colorVertex.GetType().FullName);
            xmlTextWriter.WriteString(ColorVertex.ToString());
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("materialenable");
            xmlTextWriter.WriteAttributeString("type", materialEnable.GetType().FullName);
            xmlTextWriter.WriteString(MaterialEnable.ToString());
            xmlTextWriter.WriteEndElement();
            // The element name "d3dutMaterial" must match the case label in ReadData exactly. The
            // Material writes its own content inside this wrapper element.
            xmlTextWriter.WriteStartElement("d3dutMaterial");
            xmlTextWriter.WriteAttributeString("type", material.GetType().FullName);
            Material.WriteData(xmlTextWriter);
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("unstructuredgrid");
            xmlTextWriter.WriteAttributeString("type", unstructuredGrid.GetType().FullName);
            // The grid serializes itself inside the unstructuredgrid wrapper. The wrapper's type
            // attribute is what lets ReadData recreate the same grid class.
            UnstructuredGrid.WriteData(xmlTextWriter);
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("colorattributename");
            xmlTextWriter.WriteAttributeString("type", colorAttributeName.GetType().FullName);
            xmlTextWriter.WriteString(ColorAttributeName);
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("normalattributename");
            xmlTextWriter.WriteAttributeString("type", normalAttributeName.GetType().FullName);
            xmlTextWriter.WriteString(NormalAttributeName);
            xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteStartElement("textureattributename");
            xmlTextWriter.WriteAttributeString("type", textureAttributeName.GetType().FullName);
            xmlTextWriter.WriteString(TextureAttributeName);
            xmlTextWriter.WriteEndElement();
            // This closes sceneobject, the end tag that ReadData's loop watches for.
            xmlTextWriter.WriteEndElement();
        }

        public override void ReadData(System.Xml.XmlTextReader xmlTextReader)
        {
            System.Diagnostics.Debug.WriteLine("Scene object reading... ");
            // The reader advances node by node, and only Element nodes are dispatched by name.
            // Names with no matching case are skipped, so the order of the children does not
            // matter and extra elements are ignored.
            while (xmlTextReader.Read())
            {
                if (xmlTextReader.NodeType == System.Xml.XmlNodeType.Element)
                {
                    System.Diagnostics.Debug.WriteLine("M >>" + xmlTextReader.Name);
                    switch (xmlTextReader.Name)
                    {
                        case "name": {
                                // ReadString returns the element's text content. This case assigns
                                // through the Name property, so its setter runs.
                                Name = xmlTextReader.ReadString();
                                System.Diagnostics.Debug.WriteLine("M : Name>>" + Name);
                                break;
                            }
                        case "prefferedvertexattributes": {
                            // Each FromString helper receives, as its second argument, the same
                            // default the constructor uses. These cases assign fields directly,
                            // and the single UpdateModificationTime call after the loop covers
                            // them.
                            prefferedVertexAttributes = FromString.GetVertexAttribute(xmlTextReader.ReadString(), VertexAttributes.None);
                            break;
                        }
                        case "showsceneobject": {
                            showSceneObject = FromString.GetBool(xmlTextReader.ReadString(), true);
                            break;
                        }
                        case "showboundingbox": {
                            showBoundingBox = FromString.GetBool(xmlTextReader.ReadString(), false);
                            break;
                        }
                        case "lighting": {
                            lighting = FromString.GetBool(xmlTextReader.ReadString(), false);
                            break;
                        }
                        case "render": {
                            render = FromString.GetRenderElements(xmlTextReader.ReadString(), RenderElements.Cells);
                            break;
                        }
                        case "fillmode": {
                            fillMode = FromString.GetFillMode(xmlTextReader.ReadString(), FillMode.Solid);
                            break;
                        }
                        case "pointsize": {
                            pointSize = FromString.GetFloat(xmlTextReader.ReadString(), 1.0f);
                            break;
                        }
                        case "cull": {
                            cull = FromString.GetCull(xmlTextReader.ReadString(), Cull.None);
                            break;
                        }
                        case "shademode": {
                            shadeMode = FromString.GetShadeMode(xmlTextReader.ReadString(), ShadeMode.Gouraud);
                            break;
                        }
                        case "normalizenormals": {
                            normalizeNormals = FromString.GetBool(xmlTextReader.ReadString(), true);
                            break;
                        }
                        case "colorvertex": {
                            colorVertex = FromString.GetBool(xmlTextReader.ReadString(), true);
                            break;
                        }
                        case "colorattributename": {
                            ColorAttributeName = xmlTextReader.ReadString();
                            break;
                        }
                        case "normalattributename": {
                            NormalAttributeName = xmlTextReader.ReadString();
                            break;
                        }
                        case "textureattributename": {
                            TextureAttributeName = xmlTextReader.ReadString();
                            break;
                        }
                        //MATERIAL
                        case "materialenable": {
                            materialEnable = FromString.GetBool(xmlTextReader.ReadString(), false);
                            break;
                        }
                        case "d3dutMaterial": {
                            // The type attribute is trimmed, resolved through
                            // Core.Globals.FindType and instantiated with
                            // Activator.CreateInstance, so the named type needs a parameterless
                            // constructor. The new object then reads from the same reader, which
                            // is still positioned on the d3dutMaterial element. If the attribute
                            // is missing, GetAttribute returns null and Trim throws.
                            Material = (Material)Activator.CreateInstance(Core.Globals.FindType(xmlTextReader.GetAttribute("type").Trim()));
                            Material.ReadData(xmlTextReader);
                            break;
                        }
                        case "unstructuredgrid": {
                                // This follows the same type-driven pattern as the material. It
                                // assigns through the property, replacing any grid that was
                                // already present.
                                UnstructuredGrid = (Visu.UnstrGrid)Activator.CreateInstance(Core.Globals.FindType(xmlTextReader.GetAttribute("type").Trim()));
                                UnstructuredGrid.ReadData(xmlTextReader);
                                break;
                            }
                        
                    }
                }

                // The check runs after the switch on every node. The loop ends either at the
                // sceneobject end tag or when Read returns false because the input is exhausted.
                if (xmlTextReader.NodeType == System.Xml.XmlNodeType.EndElement && xmlTextReader.Name == "sceneobject")
                {
                    break;
                }
            }
            // A single modification-time update covers all the fields that were assigned directly
            // during the read.
            UpdateModificationTime();
            System.Diagnostics.Debug.WriteLine(" OK");
        }

        public override Core.IDataObject DeepCopy()
        {
            // The copy starts from the constructor defaults, including a fresh Material and a null
            // grid. The grid is deep-copied only when the source has one, so a grid-less source
            // yields a grid-less copy.
            SceneObject so = new SceneObject();

            //CLONE: UnstructuredGrid: mandatory object 
            if (UnstructuredGrid != null) so.UnstructuredGrid = (Visu.UnstrGrid)UnstructuredGrid.DeepCopy();

            // The settings are enums, bools, floats and strings, so plain assignment is enough. A
            // few of them go straight to fields, which is harmless because the constructor already
            // updated the modification time.
            so.PrefferedVertexAttributes = prefferedVertexAttributes;
            so.ShowSceneObject = showSceneObject;
            so.showBoundingBox = showBoundingBox;
            so.Lighting = lighting;
            so.render = render;
            so.FillMode = fillMode;
            so.pointSize = pointSize;
            so.Cull = cull;
            so.ShadeMode = shadeMode;
            so.NormalizeNormals = normalizeNormals;
            so.ColorVertex = colorVertex;
            so.Name = name;
            so.colorAttributeName = colorAttributeName;
            so.normalAttributeName = normalAttributeName;
            so.textureAttributeName = textureAttributeName;
            
            //CLONE: Material: mandatory object 
            if (material != null) so.Material = (Material)material.DeepCopy();
            
            // If the source material is null, the copy keeps the default Material from the
            // constructor rather than null. TextureObj is not carried over.
            so.MaterialEnable = materialEnable;
            // The frame is copied here because it is the only place it survives duplication; the
            // XML path drops it.
            so.frame = frame;
            
            return so;
        }

        public override bool CheckConsistence()
        {
            bool isAllConsist = true;
            // Unlike &&, the &= operator always evaluates the right side, so the material is
            // checked even when the grid check fails. The result is true only when both checks
            // return true. Both the grid and the material must be non-null.
            isAllConsist &= UnstructuredGrid.CheckConsistence();
            isAllConsist &= Material.CheckConsistence();
            return isAllConsist;
        }

        public override string[] LibNames
        {
            get
            {
                //Add external references
                //UnstructuredGrid: mandatory object 
                foreach (string libName in UnstructuredGrid.LibNames)
                {
                    // Library names from the grid and the material are merged into the inherited
                    // libNames collection through AddLibName. This happens every time the getter
                    // is read.
                    AddLibName(libName);
                }

                //Material: mandatory object 
                foreach (string libName in Material.LibNames)
                {
                    AddLibName(libName);
                }

                // The returned array is built from the inherited collection, so it includes any
                // names that were added to it earlier as well as those from the grid and the
                // material.
                return libNames.ToArray();
            }
        }
    }

}
