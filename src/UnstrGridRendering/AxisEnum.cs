/*
 * Names the three coordinate axes, numbered 1 to 3 from X.
 */
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	public enum AxisEnum
	{
		X = 1,
		Y = 2,
		Z = 3
	}
}
