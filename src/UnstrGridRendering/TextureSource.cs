/*
 * Provides a pipeline module whose single output is a texture object carrying the FileName path.
 * The object is created once in the constructor and reused. Execute copies the path into it only
 * when FileName has changed since the last run; otherwise it sends the same object again, with
 * SetOutput's last argument true. WriteConfig and ReadConfig store and restore the path under a
 * Properties element, and DeepCopy gives the copy a texture from the original's DeepCopy.
 */
using Jaldefen.Fennonia.Core;
using System.Xml;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    [ModuleInfo("Alex Example", "Source of Material. Texture can be applied on scene object.", IconName = "MaterialModule.ico")]
    [PortInfo("outTexture","Loaded Texture.")]
    class TextureSource : Module
    {

        private string path;
        [System.ComponentModel.Description("texture location"), System.ComponentModel.Category("Texture")]
        public string FileName
        {
            get { return path; }
            set
            {
                path = value;
                // Makes the next Execute push the new path into the texture.
                this.dataChanged = true;
            }
        }

        /// <summary>
        /// Starts true, so the first Execute always sends with the last argument false.
        /// </summary>
        bool dataChanged = true;
        TextureObject texture;

        public TextureSource()
        {
            this.AddOutPort("outTexture", typeof(TextureObject));
            texture = null;
           
            path = "";
            // Built with an empty path; the real path is set on it in Execute.
            texture = new TextureObject(path);
        }

        public override void Execute()
        {
            if (dataChanged)
            {
                texture.Path = path;
                SetOutput("outTexture", texture, false);
                dataChanged = false;
            }
            else
                SetOutput("outTexture", texture, true);
        }

        public override void WriteConfig(XmlElement config)
        {
            XmlElement properties = config.OwnerDocument.CreateElement("Properties");
            // The type attribute records the full type name of the path value.
            XmlElement aux = config.OwnerDocument.CreateElement("texturePath");
            aux.SetAttribute("type", path.GetType().FullName);
            aux.InnerText = path;
            properties.AppendChild(aux);
            config.AppendChild(properties);
        }

        public override void ReadConfig(XmlElement config)
        {
            // Each child node is cast to XmlElement, and only texturePath entries inside
            // Properties are read.
            foreach (XmlElement storedProperty in config.ChildNodes)
            {
                if (storedProperty.Name == "Properties")
                {
                    foreach (XmlElement property in storedProperty.ChildNodes)
                    {
                        switch (property.Name)
                        {
                            case "texturePath":
                                {
                                    // Assigns the field directly, bypassing FileName, so loading a
                                    // path does not itself set dataChanged.
                                    path = property.InnerText;
                                }
                                break;
                        }
                    }
                }
            }
        }

        public override Module DeepCopy()
        {
            TextureSource ts = (TextureSource)base.DeepCopy();
            // The copy's texture comes from this texture's own DeepCopy, and the path is assigned
            // after the base copy.
            ts.texture = (TextureObject)this.texture.DeepCopy();
            ts.path = this.path;
            return ts;
        }
    }
}
