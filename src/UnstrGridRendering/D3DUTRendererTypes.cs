using System.Windows.Forms;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Graphics.D3DUT;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    #region D3DUT

    /// <summary>
    /// Renderer idle event handler.
    /// </summary>
    /// <param name="renderer">Renderer object.</param>
    public delegate void D3DUTRendererIdleEventHandler(D3DUTRenderer renderer);
    /// <summary>
    /// KeyPress event delegate, implementation of this delegate is independent on D3DUTRenderer and is to be
    /// implemented by the API user.
    /// </summary>
    /// <param name="KeyCode">Keycode.</param>
    public delegate void KeyPressDelegate(Key KeyCode);

    /// <summary>
    /// Vertex attributes for given grid
    /// </summary>
    public enum VertexAttributes
    {
        /// <summary>
        /// Values act as bits: TextureUV is 1, ColorRGBA 2 and Normal3D 4, so each combined entry
        /// is the sum of its parts, e.g. ColorRGBATextureUV 3 = 2 + 1 and Normal3DTextureUV 6 = 4 +
        /// 2.
        /// </summary>
        None = 0,
        TextureUV = 1,
        ColorRGBA = 2,
        ColorRGBATextureUV = 3,
        Normal3D = 4,
        Normal3DColorRGBA = 5,
        Normal3DTextureUV = 6,
    };
    /// <summary>
    /// Render elements - first list is points with attributes second is cell list
    /// </summary>
    public enum RenderElements
    {
        /// <summary>
        /// The values give the order of the two lists: index 0 for points with attributes, 1 for
        /// cells.
        /// </summary>
        Points = 0,
        Cells = 1
    }
    /// <summary>
    /// Projection type.
    /// </summary>
    public enum ProjectionType
    {
        /// <summary>
        /// Perspective projection.
        /// </summary>
        Perspective = 0,
        /// <summary>
        /// Orthogonal projection.
        /// </summary>
        Orthogonal = 1,
        /// <summary>
        /// User specified projection matrix.
        /// </summary>
        User = 2
    }
    #endregion D3DUT

   
}
