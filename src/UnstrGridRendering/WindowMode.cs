using System.Windows.Forms;

using Jaldefen.Fennonia;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

using D3D = Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Mode of rendering window.
	/// </summary>
	public enum WindowMode
	{
		/// <summary>
		/// Windowed mode.
		/// </summary>
		Windowed = 0,
		/// <summary>
		/// FullScreen mode.
		/// </summary>
		FullScreeen = 1
	}
}
