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
			// Stored as "x;y" using Globals.nfi, which GetPair also uses to read it back.
			SetKeyValue("appSettings", key + "Position", position.X.ToString(Globals.nfi) + ";" + position.Y.ToString(Globals.nfi));
		}

		/// <summary>The stored position of the window named <paramref name="key" />, or <paramref name="defaultPosition" />.</summary>
		internal Point GetWindowPosition(string key, Point defaultPosition)
		{
			int[] values = GetPair(key + "Position");
			return values == null ? defaultPosition : new Point(values[0], values[1]);
		}

		/// <summary>The stored size of the window named <paramref name="key" />, or <paramref name="defaultSize" />.</summary>
		internal Size GetWindowSize(string key, Size defaultSize)
		{
			int[] values = GetPair(key + "Size");
			return values == null ? defaultSize : new Size(values[0], values[1]);
		}

		private int[] GetPair(string key)
		{
			string value = GetAppSettingsEntry(key);
			// A missing key gives null, so the caller falls back to its default.
			if (value == null)
			{
				return null;
			}
			string[] parts = value.Split(';');
			// A value without ';' or with a part that is not a number throws instead of falling
			// back.
			return new int[] { int.Parse(parts[0], Globals.nfi), int.Parse(parts[1], Globals.nfi) };
		}

		/// <summary>Stores the size of the window named <paramref name="key" />.</summary>
		internal void SetWindowSize(string key, Size size)
		{
			SetKeyValue("appSettings", key + "Size", size.Width.ToString(Globals.nfi) + ";" + size.Height.ToString(Globals.nfi));
		}
	}
}
