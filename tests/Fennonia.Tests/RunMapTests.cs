/*
 * Runs the command-line map runner through Programs.RunMap with a map file and a working folder,
 * and checks only what it prints and writes there. The three cases are the usage text when no file
 * is given, the reported port values plus one *_log.xml for the example map, and a
 * FennoniaException message naming a module type that cannot be found.
 */
using System.IO;
using Xunit;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>RunMap.exe as its user starts it.</summary>
	public class RunMapTests
	{
		[Fact]
		public void WithoutArgumentsItPrintsItsUsage()
		{
			Assert.Contains("Usage example", Programs.RunMap("", Path.GetTempPath()));
		}

		[Fact]
		public void TheExampleMapReportsItsResultsAndWritesTheLog()
		{
			string dir = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			// The example map points at its data by the relative path examples/data. Rewriting
			// that to an absolute path under Programs.Root() lets the copy run from the temporary
			// folder.
			string map = File.ReadAllText(Path.Combine(Programs.Root(), "examples", "numerics.xml")).Replace("examples/data", Path.Combine(Programs.Root(), "examples", "data"));
			File.WriteAllText(Path.Combine(dir, "numerics.xml"), map.Replace("number=\"7.5\"", "number=\"10\""));
			string output = Programs.RunMap("numerics.xml", dir);
			Assert.Contains("Sum.Sum = 8", output);
			Assert.Contains("Quotient.Result = -5", output);
			Assert.Contains("IntToScalar.Scalar = 28", output);
			Assert.Single(Directory.GetFiles(dir, "*_log.xml"));
			Assert.Contains("Files", File.ReadAllText(Directory.GetFiles(dir, "*_log.xml")[0]));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void AMissingModuleTypeEndsWithAMessage()
		{
			string dir = Path.Combine(Path.GetTempPath(), System.Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "missing.xml"), "<map><module type='No.Such.Module' name='X'/></map>");
			Assert.Contains("FennoniaException: Module type No.Such.Module", Programs.RunMap("missing.xml", dir));
			Directory.Delete(dir, true);
		}
	}
}
