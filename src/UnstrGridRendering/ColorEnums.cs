/*
 * Declares two enums whose explicit values start at 1: three color scheme choices and three color
 * functions.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using D3D = Microsoft.DirectX.Direct3D;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	public enum ColorEnum
	{
		GreyScale = 1,
		BlueToRed = 2,
		Extern = 3,
	}

	public enum FunctionEnum
	{
		Grey = 1,
		GreyInverse = 2,
		BlueToRed = 3,
	}

}
