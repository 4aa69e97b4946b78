using System;
using System.Runtime.CompilerServices;
using System.Threading;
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
			// The windows of modules live on the thread of the forms host, as in RunMap.
			Thread formsThread = new Thread(delegate()
			{
				Globals.FormsHost = new FormsHost();
				Application.Run((Form)Globals.FormsHost);
			});
			formsThread.IsBackground = true;
			formsThread.SetApartmentState(ApartmentState.STA);
			formsThread.Start();

			MapEditor mapEditor = new MapEditor(args.Length > 0 ? args[0] : null);
			mapEditor.ConnectProgram();
			Application.Run(mapEditor);
		}
	}
}
