/*
 * Builds a compiled HTML Help file by running the HTML Help Workshop compiler (hhc.exe) as a
 * hidden child process. The constructor does all the work: it first resolves the compiler path,
 * then deletes any existing .chm output and runs the compiler. The compiler's console output is
 * echoed through Report. A missing compiler, a file that cannot be overwritten, a start failure, a
 * timeout or a zero exit code each surface as a FennoniaException.
 */
using System;
using System.Reflection;
using System.IO;
using System.Xml.Xsl;
using System.Diagnostics;
using Microsoft.Win32;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MMDocCore
{
	/// <summary>
	/// Summary description for ChmCompiler.
	/// </summary>
	public class ChmCompiler
	{
		private string outFile;
		/// <summary>
		/// The first candidate path is hhc.exe in the folder of the executing assembly.
		/// FindCompiler replaces it with the registry-based path only when this file does not
		/// exist.
		/// </summary>
		private string compiler = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "hhc.exe");

		#region CONSTRUCTOR

		/// <summary>
		/// Construction runs the whole compilation synchronously. FindCompiler must run first
		/// because RunCompilation starts whatever path it leaves in compiler.
		/// </summary>
		public ChmCompiler(string outFile, string processArgs)
		{
			this.outFile = outFile;
			FindCompiler();
			this.RunCompilation(processArgs);
		}	
	
		#endregion

		#region METHODS

		private void FindCompiler()
		{
			try
			{
				if(!File.Exists(compiler))
				{
					// OpenSubKey returns null for a missing key, so a missing Workshop entry ends
					// in a NullReferenceException. The catch below turns that into the "Cannot
					// locate" message.
					RegistryKey key = Registry.CurrentUser.OpenSubKey("Software").OpenSubKey("Microsoft").OpenSubKey("HTML Help Workshop");
					string path = (string)key.GetValue("InstallDir");
					compiler = path + @"\hhc.exe";
					if(!File.Exists(compiler))
					{
						throw new FennoniaException(this, "Microsoft HTML Help Workshop found, but hhc.exe is missing, please reinstall the HTML Help Workshop software.");
					}
				}
			}
			catch(Exception)
			{
				// The message includes the last path tried: the assembly-local path, or the
				// registry-derived one if the lookup got that far.
				throw new FennoniaException(this, "Cannot locate HTML Help Compiler " + compiler + "\nFirst install Microsoft Html Help Workshop.");
			}

		}

		/// <summary>
		/// Runs compilation.
		/// </summary>
		/// <param name="processArgs"></param>
		private void RunCompilation(string processArgs)
		{
			// obsluha systemoveho procesu 
			Process process = new Process();
			try
			{
				// The previous .chm beside outFile is deleted before compiling, so a failure
				// cannot leave an old file that looks like fresh output.
				IsWriteable(Path.ChangeExtension(outFile, ".chm"));
				ProcessStartInfo psi = new ProcessStartInfo(compiler);
				// The whole argument is wrapped in quotes so a project path containing spaces
				// reaches hhc.exe as a single argument.
				psi.Arguments = "\"" + processArgs + "\"";
				psi.CreateNoWindow = true;
				psi.ErrorDialog = false;
				psi.RedirectStandardError = false;
				psi.RedirectStandardOutput = true;
				// Redirecting standard output requires UseShellExecute to be false.
				psi.UseShellExecute = false;
				psi.WindowStyle = ProcessWindowStyle.Hidden;
				psi.WorkingDirectory = Path.GetDirectoryName(Assembly.GetCallingAssembly().Location);
				process.StartInfo = psi;
				try
				{
					process.Start();
					// Reading output asynchronously before waiting stops the child from blocking
					// on a full output pipe while this thread waits for it to exit.
					System.Threading.Tasks.Task<string> output = process.StandardOutput.ReadToEndAsync();
					// The limit is 300000 ms, that is five minutes. On timeout the empty-message
					// exception is caught just below, so the caller sees "cannot be execute - "
					// followed by nothing.
					if(!process.WaitForExit(300000))
					{
						throw new FennoniaException(this, "");
					}
					Report.Add(output.Result);
								
				}
				catch(Exception e)
				{
					throw new FennoniaException(this, "Html Help Compiler " + compiler + " cannot be execute - " + e.Message);
				}
				// Exit code zero is reported as a compiler error; any other exit code is treated
				// as success.
				if(process.ExitCode == 0)
				{
					throw new FennoniaException(this, "Html Help Compiler returns error."); 
				}
			}
			finally
			{
				// Close runs even when one of the exceptions above is thrown, so the process
				// handle is released on every path.
				process.Close();
			}
		}

		/// <summary>
		/// Checks if a file is writeable.
		/// If so, just deletes the file.
		/// </summary>
		/// <param name="file"></param>
		/// <returns></returns>
		private static void IsWriteable(string file)
		{
			// Nothing is checked beyond existence; the delete itself is the test. A locked file or
			// a denied delete becomes "Cannot write into file".
			try
			{
				if(File.Exists(file))
					File.Delete(file);
			}
			catch(Exception)
			{
				throw new FennoniaException(typeof(ChmCompiler), "Cannot write into file " + file);
			}
		}

		#endregion

		#region PROPERTIES
		#endregion





	}
}
