using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// Defines texture
    /// </summary>
    [DataObject("Defines texture")]
    class TextureObject:DataObject
    {
        /// <summary>
        /// Texture representation in ms direcXt
        /// </summary>
        public Texture texture;
        /// <summary>
        /// file of the texture
        /// </summary>
        protected string path;
        /// <summary>
        /// device where texture is loaded
        /// </summary>
        protected Device _device;
        /// <summary>
        /// Defualt constructor
        /// </summary>
        public TextureObject()
        {
            path = null;
        }
        /// <summary>
        /// Creates texture object from file specified by path
        /// </summary>
        /// <param name="path">file path</param>
        public TextureObject(string path)
        {
            this.path = path;
        }
        /// <summary>
        /// Loads the texture to device - must be callsed in order to properly load buffers
        /// </summary>
        /// <param name="device">device where to load the textrure</param>
        public virtual void Update(Device device)
        {
            _device = device;
            if (path != null)
            {
                try
                {
                    // Zero width, height and mip levels take the size from the file and build the
                    // full mip chain. The managed pool keeps the texture across device resets.
                    texture = TextureLoader.FromFile(device, path, 0, 0, 0, Usage.None, Format.Unknown, Pool.Managed, Filter.Linear, Filter.Linear, 0);
                }
                catch
                {
                    // After a failed load there is no texture, and path becomes empty rather than
                    // null, so later Update calls still take the loading branch.
                    texture = null;
                    path = "";
                }
            }
            else
            {
                texture = null;
            }
        }
        /// <summary>
        /// Sets the texture within the device according to texture coordinate attributes
        /// </summary>
        /// <param name="device">device where to load texture</param>
        /// <param name="sceneObject">scene object whohc should be texture to be set</param>
        public void SetTexture(Device device, SceneObject sceneObject)
        {
            // Only vertex formats carrying UV coordinates get the texture. Any other format
            // unbinds stage 0 so an earlier object's texture is not applied to it.
            if (sceneObject.PrefferedVertexAttributes == VertexAttributes.Normal3DTextureUV ||
                sceneObject.PrefferedVertexAttributes == VertexAttributes.ColorRGBATextureUV ||
                sceneObject.PrefferedVertexAttributes == VertexAttributes.TextureUV)
            {
                device.SetSamplerState(0, SamplerStageStates.MinFilter, (int)TextureFilter.Linear);
                device.SetSamplerState(0, SamplerStageStates.MagFilter, (int)TextureFilter.Linear);
                // Coordinates outside [0, 1] sample the border colour instead of repeating the
                // image.
                device.SetSamplerState(0, SamplerStageStates.AddressU, (int)TextureAddress.Border);
                device.SetSamplerState(0, SamplerStageStates.AddressV, (int)TextureAddress.Border);
                device.SetTexture(0, texture);
            }
            else
            {
                device.SetTexture(0, null);
            }
        }
        /// <summary>
        /// file with the texture
        /// </summary>
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        public Texture Texture
        {
            get { return texture; }
            set { texture = value; }
        }
        /// <summary>
        /// Checks the consistence of the texture object
        /// </summary>
        public override bool CheckConsistence()
        {
            return true;
        }

        /// <summary>
        /// Deep Copy of the texture object
        /// </summary>
        /// <returns></returns>
        public override IDataObject DeepCopy()
        {
            TextureObject copy = new TextureObject(this.path);
            // The copy shares the same Direct3D texture instance, so disposing it through one
            // object affects the other.
            copy.texture = this.texture;
            
            return copy;
        }

        public override void ReadData(XmlTextReader xmlTextReader)
        {

        }

        public override void WriteData(XmlTextWriter xmlTextWriter)
        {

        }
    }
}
