using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>Runs the programs as their user starts them, and finds the repository.</summary>
	static class Programs
	{
		/// <summary>The root of the repository, the folder of Fennonia.sln.</summary>
		public static string Root()
		{
			// Walks up from the folder of the test binaries until a folder holds Fennonia.sln.
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "Fennonia.sln")))
				dir = Path.GetDirectoryName(dir);
			return dir;
		}

		/// <summary>Runs the program in the folder; returns what it printed, its output and then its errors.</summary>
		public static string Run(string file, string args, string dir, out int exitCode)
		{
			var start = new ProcessStartInfo(file, args);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			start.WorkingDirectory = dir;
			using (var process = Process.Start(start))
			{
				// Standard output is read to its end before standard error, so the text holds all
				// output first and all errors after it.
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				// The program gets 120000 ms, two minutes, to end, or the test fails.
				Assert.True(process.WaitForExit(120000));
				exitCode = process.ExitCode;
				return output;
			}
		}

		/// <summary>Runs RunMap.exe, built beside the tests, in the folder.</summary>
		public static string RunMap(string args, string dir)
		{
			int exitCode;
			// The exe is run through mono, given as mono's first argument. The exit code is not
			// used.
			return Run("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RunMap.exe") + " " + args, dir, out exitCode);
		}
	}
}
