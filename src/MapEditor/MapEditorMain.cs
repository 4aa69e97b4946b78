using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;

[assembly: InternalsVisibleTo("Fennonia.Tests")]

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// Starts the map editor: <c>MapEditor.exe [map.xml]</c>.
	/// </summary>
	internal static class MapEditorMain
	{
		[STAThread]
		static void Main(string[] args)
		{
			// The windows of modules are shown on the thread of the editor.
			Globals.FormsHost = new FormsHost();
			// A map file given as the first argument is opened at start; further arguments are
			// ignored.
			MapEditor mapEditor = new MapEditor(args.Length > 0 ? args[0] : null);
			mapEditor.ConnectProgram();
			Application.Run(mapEditor);
		}
	}
}
