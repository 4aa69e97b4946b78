/*
 * Shows one axis-aligned slice of a byte volume as a texture. The constructor stores the volume
 * dimensions, the data array, the cut position and the axis, and it builds a 256-entry colour
 * table. The first Update with no file path and no device creates a dynamic A8R8G8B8 texture sized
 * to the slice and fills it through UpdateData, and the same routine rebuilds it after a device
 * reset. Byte values are coloured through the table, which comes from the colour mapping function
 * when one is set and from an HSV ramp otherwise; when Rgbtable is true they are shown as grey
 * levels instead.
 */
using System;
using System.Drawing;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// This class defually different way than standard volumeTexture for volume textures is represent only one cut in volume and cut is changing according to actual time frame.
    /// </summary>
    partial class TextureVolCut : TextureObject
    {
        int _size;
        /// <summary>
        /// position of the given dimensions of the array
        /// </summary>
        int _sizeX;
        int _sizeY;
        int _sizeZ;

        byte[] _data;

        /// <summary>
        /// position where the the texture will be cuted
        /// </summary>
        int _cutValue;

        /// <summary>
        /// axis direction
        /// </summary>
        AxisEnum _direction;


        bool rgbtable;

        /// <summary>
        /// Use original value as color instead of color table (grayscale)
        /// </summary>
        public bool Rgbtable
        {
            get { return rgbtable; }
            set { rgbtable = value; }
        }

        ColorMappingFunction mapFce;

        /// <summary>
        /// Color mapping function
        /// </summary>
        internal ColorMappingFunction MapFce
        {
            // Setting the function rebuilds the table right away, so later GetColor calls use the
            // new mapping.
            set { mapFce = value; Createtable(); }
        }


        
        /// <summary>
        /// color table
        /// </summary>
        pix[] colortable;

        /// <summary>
        /// Constructor 
        /// </summary>
        public TextureVolCut(int sizeX, int sizeY, int sizeZ, byte[] data, int cutValue, AxisEnum direction)
        {
            path = null;
            _direction = direction;
            _size = sizeX;
            _data = data;

            _cutValue = cutValue;
            _device = null;
            mapFce = null;
           
            _sizeX = sizeX;
            _sizeY = sizeY;
            _sizeZ = sizeZ;
            Createtable();
        }

       
        /// <summary>
        /// Entry i gets mapFce.GetColor(i/255), so 0 maps to 0.0 and 255 to 1.0; without a
        /// function, the HSV ramp is used.
        /// </summary>
        private void Createtable()
        {
            colortable = new pix[256];
            // Rgbtable is saved and restored, so rebuilding the table leaves the caller's
            // grey-level choice unchanged.
            bool old=rgbtable;
            rgbtable = false;
            if(mapFce!=null)
            {
                for (int i = 0; i < 256; i++)
                {
                    ColorRGBA col = mapFce.GetColor(i/255.0f);
                    colortable[(byte)i].R = col.Red;
                    colortable[(byte)i].G = col.Green;
                    colortable[(byte)i].B = col.Blue;
                }
            }
            else
            {
                for (int i = 0; i < 256; i++)
                {
                    // Hue runs from 300 at i=0 down to about 1.2 at i=255 (360 - (60 +
                    // 300*255/256)); saturation and value are both sqrt(i/256), so 0 is black and
                    // i=64 gives 0.5.
                    colortable[(byte)i] = hsvtorgb(360 - (60 + 300 * (i / (float)256)), (float)Math.Sqrt(i / (float)256), (float)Math.Sqrt(i / (float)256));
                }
            }
            rgbtable = old;
        }

        public override void Update(Device device)
        {
            // _device is null before the first Update and again after a device loss; a texture
            // that comes from a file path is not created here.
            if (path == null && _device == null)
            {
                    // The reset handler doubles as the creator, with the device passed as its
                    // sender.
                    _device_DeviceReset(device, null);
                    _device.DeviceLost += new EventHandler(_device_DeviceLost);
                    _device.DeviceReset += new EventHandler(_device_DeviceReset);
            }
            // The table is rebuilt on every Update, including when the texture already exists.
            Createtable();

        }


        void _device_DeviceReset(object sender, EventArgs e)
        {
            if (texture != null)
            {
                texture.Dispose();
            }

            _device = (Device)sender;
            // The slice size drops the cut axis: cutting along X gives a sizeY by sizeZ texture, Y
            // gives sizeX by sizeZ, and Z gives sizeX by sizeY.
            switch (_direction)
            {
                case AxisEnum.X:
                    texture = new Texture(_device, _sizeY, _sizeZ, 1, Usage.Dynamic, Format.A8R8G8B8, Pool.Default);
                    break;
                case AxisEnum.Y:
                    texture = new Texture(_device, _sizeX, _sizeZ, 1, Usage.Dynamic, Format.A8R8G8B8, Pool.Default);
                    break;
                case AxisEnum.Z:
                    texture = new Texture(_device, _sizeX, _sizeY, 1, Usage.Dynamic, Format.A8R8G8B8, Pool.Default);
                    break;
            }

            this.UpdateData();
        }
        void _device_DeviceLost(object sender, EventArgs e)
        {

            // The default-pool texture must be released before the device resets; clearing _device
            // lets the next Update create it again.
            if (texture != null && !texture.Disposed)
            {

                texture.Dispose();
            }
            this.texture = null;
            this._device = null;
        }

        private void UpdateData()
        {
            UpdateData(_data, _cutValue, _direction);
        }

        private pix GetColor(byte value)
        {
            pix result;
            result.A = 1;
            // With Rgbtable true the byte is used directly as grey, so 128 gives R=G=B=128;
            // otherwise the table entry replaces the whole result.
            if (rgbtable)
            {
                result.R = value;
                result.G = value;
                result.B = value;
            }
            else
            {
                result = colortable[value];
            }
            return (result);
        }



        private pix hsvtorgb(float h, float s, float v)
        {

            pix res;
            res.A = 1;
            res.R = 1;
            res.G = 1;
            res.B = 1;
            // The sector (0 to 5) is the hue's 60-degree segment and f is the fraction within it.
            // Example: h=150 with s=v=0.707 gives sector 2 and f=0.5, and after the truncating
            // casts R=52, G=180, B=116.
            float i = (int)(h / 60.0) % 6;

            float f, l, m, n;
            f = h / 60.0f - i;
            l = v * (1.0f - s);
            m = v * (1.0f - f * s);
            n = v * (1.0f - (1.0f - f) * s);
            if (i == 0)
            {
                res.R = (byte)(255.0f * v);
                res.G = (byte)(255.0f * n);
                res.B = (byte)(255.0f * l);
                return res;
            }
            if (i == 1)
            {
                res.R = (byte)(255.0f * m);
                res.G = (byte)(255.0f * v);
                res.B = (byte)(255.0f * l);
                return res;
            }
            if (i == 2)
            {
                res.R = (byte)(255.0f * l);
                res.G = (byte)(255.0f * v);
                res.B = (byte)(255.0f * n);
                return res;
            }
            if (i == 3)
            {
                res.R = (byte)(255.0f * l);
                res.G = (byte)(255.0f * m);
                res.B = (byte)(255.0f * v);
                return res;
            }
            if (i == 4)
            {
                res.R = (byte)(255.0f * n);
                res.G = (byte)(255.0f * l);
                res.B = (byte)(255.0f * v);
                return res;
            }
            // Sector 5, and any sector value not matched above, ends here.
            res.R = (byte)(255.0f * v);
            res.G = (byte)(255.0f * l);
            res.B = (byte)(255.0f * m);
            return res;
        }
    }
}
