using Microsoft.DirectX.Direct3D;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// The texel data of the volume cut.
    /// </summary>
    partial class TextureVolCut
    {
        /// <summary>
        /// One texel of A8R8G8B8 format (blue in the lowest byte).
        /// </summary>
        struct pix
        {
            public byte B;
            public byte G;
            public byte R;
            public byte A;
        }

        /// <summary>
        /// Sets the cut and fills the texture with it: the volume values (x slowest, z fastest) in the plane
        /// perpendicular to the direction at the cut value, coloured by the color table.
        /// </summary>
        /// <param name="data">volume values</param>
        /// <param name="cutValue">index of the cut along the direction</param>
        /// <param name="direction">axis perpendicular to the cut</param>
        public void UpdateData(byte[] data, int cutValue, AxisEnum direction)
        {
            _data = data;
            _cutValue = cutValue;
            _direction = direction;
            // The cut is stored even without a texture so a later device reset can draw it.
            if (texture == null)
                return;

            // Width and height match the texture sizes chosen per axis in _device_DeviceReset.
            int width = direction == AxisEnum.X ? _sizeY : _sizeX;
            int height = direction == AxisEnum.Z ? _sizeY : _sizeZ;
            pix[] texels = (pix[])texture.LockRectangle(typeof(pix), 0, LockFlags.None, width * height);
            for (int v = 0; v < height; v++)
            {
                for (int u = 0; u < width; u++)
                {
                    // cutValue must lie within the volume's extent along the cut axis.
                    int x = direction == AxisEnum.X ? cutValue : u;
                    int y = direction == AxisEnum.X ? u : (direction == AxisEnum.Y ? cutValue : v);
                    int z = direction == AxisEnum.Z ? cutValue : v;
                    // z varies fastest. For a 4 x 5 x 6 volume, (x, y, z) = (1, 2, 3) reads
                    // element (1*5 + 2)*6 + 3 = 45.
                    texels[v * width + u] = GetColor(data[(x * _sizeY + y) * _sizeZ + z]);
                }
            }
            // The texture must be unlocked before the device can render with it.
            texture.UnlockRectangle(0);
        }
    }
}
