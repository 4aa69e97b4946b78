// Stand-in for hhc.exe, the compiler of Microsoft HTML Help Workshop: compiles the .hhp project with chmcmd (Debian package fp-utils) and keeps hhc's exit codes (1 = compiled, 0 = failed).
using System;
using System.Diagnostics;
using System.IO;

namespace hhc
{
	static class Program
	{
		static int Main(string[] args)
		{
			ProcessStartInfo psi = new ProcessStartInfo("chmcmd", "\"" + args[0] + "\"");
			psi.UseShellExecute = false;
			psi.WorkingDirectory = Path.GetDirectoryName(Path.GetFullPath(args[0]));
			try
			{
				using (Process chmcmd = Process.Start(psi))
				{
					chmcmd.WaitForExit();
					return chmcmd.ExitCode == 0 ? 1 : 0;
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("chmcmd cannot be run (install the package fp-utils): " + e.Message);
				return 0;
			}
		}
	}
}
