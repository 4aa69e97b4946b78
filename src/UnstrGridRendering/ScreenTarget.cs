using System.Windows.Forms;
using D3D = Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX;

using Jaldefen.Fennonia;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Target to create window in full screen. This must be chosen before any window is created.
	/// </summary>
	public enum ScreenTarget
	{
		/// <summary>
		/// Use PrimaryScreen.
		/// </summary>
		Primary = 0,
		/// <summary>
		/// Use SecondaryScreen.
		/// </summary>
		Secondary = 1
	}
}
