using Jaldefen.Graphics.D3DUT;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
}
