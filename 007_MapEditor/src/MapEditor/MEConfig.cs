using System.Drawing;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// Settings of the map editor, kept in MapEditor.exe.config beside the program:
	/// auto-scroll, position and size of the consoles.
	/// </summary>
	internal class MEConfig : AbstractConfig
	{
		/// <summary>Stores the position of the window named <paramref name="key" />.</summary>
		internal void SetWindowPosition(string key, Point position)
		{
			SetKeyValue("appSettings", key + "Position", position.X.ToString(Globals.nfi) + ";" + position.Y.ToString(Globals.nfi));
		}

		/// <summary>Stores the size of the window named <paramref name="key" />.</summary>
		internal void SetWindowSize(string key, Size size)
		{
			SetKeyValue("appSettings", key + "Size", size.Width.ToString(Globals.nfi) + ";" + size.Height.ToString(Globals.nfi));
		}
	}
}
