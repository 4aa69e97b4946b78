using System.IO;
using Jaldefen.Fennonia.Core;

// one test at a time: Mono's WinForms crashes now and then in libX11 when windows of several tests come and go at once
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>Loads a map from its XML text as the programs do, and runs it.</summary>
	static class MapRunner
	{
		/// <summary>
		/// The map is written to a temporary file and read with LoadFromXML, as the programs read
		/// it. The file is deleted before the map is returned.
		/// </summary>
		public static ModuleMap Load(string mapXml)
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, mapXml);
			ModuleMap map = new ModuleMap();
			map.LoadFromXML(file);
			File.Delete(file);
			return map;
		}

		/// <summary>
		/// All nRuns runs share one Runtime. The map is returned so the tests can read the data
		/// left on its out ports.
		/// </summary>
		public static ModuleMap Run(string mapXml, int nRuns = 1)
		{
			ModuleMap map = Load(mapXml);
			Runtime runtime = new Runtime();
			runtime.Map = map;
			runtime.Execute(nRuns);
			return map;
		}

		/// <summary>The data that the named module has set on its output port.</summary>
		public static object Output(ModuleMap map, string module, string port)
		{
			return map.GetModule(module).GetOutPort(port).Data;
		}
	}
}
