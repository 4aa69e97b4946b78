/*
 * Declares parameterless delegate types for the start and end of rendering.
 */
namespace Jaldefen.Fennonia.UnstrGridRendering
{
	public delegate void RenderingStartEventHandler();

	public delegate void RenderingEndEventHandler();
}
