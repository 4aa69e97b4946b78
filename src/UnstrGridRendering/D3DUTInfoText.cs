using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Graphics.D3DUT;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Simple class that helps to draw text.
	/// </summary>
	public class D3DUTInfoText
	{
		Font font;
		Jaldefen.Graphics.D3DUT.Runtime runtime;

		/// <summary>
		/// Default constructor.
		/// </summary>
		/// <param name="runtime">D3DUT runtime.</param>
		public D3DUTInfoText(Jaldefen.Graphics.D3DUT.Runtime runtime)
		{
			this.runtime = runtime;
		}

		/// <summary>
		/// Create font that will be used for drawing.
		/// </summary>
		/// <param name="device">D3DUT device.</param>
		public void CreateFont(Device device)
		{
			// Height 10 matches the 10-pixel line step used in DrawOnBottom.
			font = new Font(device, 10, 0, FontWeight.Light, 0, false, CharacterSet.Default, Precision.Default, FontQuality.Default, PitchAndFamily.FixedPitch, null);
		}
		/// <summary>
		/// Draws text on the bottom if the screen.
		/// </summary>
		/// <param name="text">Text that will be rendered.</param>
		public void DrawOnBottom(string text)
		{
			int startPos = 0;
			foreach (char c in text) if (c == '\n') startPos++;
			// Each newline lifts the start by one 10-pixel line, keeping the last line near the
			// bottom edge. For example, two newlines at height 600 give y = 575.
			font.DrawText(null, text, 5, runtime.Size.Height - 10 * startPos - 5, Color.Gray);
		}
		/// <summary>
		/// Draws text on the top if the screen.
		/// </summary>
		/// <param name="text">Text that will be rendered.</param>
		public void DrawOnTop(string text)
		{
			int startPos = 0;
			foreach (char c in text) if (c == '\n') startPos++;
			// Top text always starts at a fixed 5,5 offset, whatever its line count.
			font.DrawText(null, text, 5, 5, Color.Gray);
		}
	}
}
