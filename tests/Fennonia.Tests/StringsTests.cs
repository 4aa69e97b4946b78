/*
 * Checks the string and file modules by running small maps built from XML strings. Module, Str and
 * Link write the map elements, Folder fills a temporary folder, and Output reads a FennoniaString
 * port after the run. StringRecorder passes each string on and keeps it, so the loop
 * DirectoryIterator drives can be checked from the strings it delivered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Strings;
using Xunit;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>Passes a string on and remembers every string it was given, made for the tests.</summary>
	public class StringRecorder : Module
	{
		public List<string> Seen = new List<string>();

		public StringRecorder()
		{
			AddInPort("In", typeof(FennoniaString));
			AddOutPort("Out", typeof(FennoniaString));
		}

		public override void Execute()
		{
			FennoniaString s = (FennoniaString)GetInput("In");
			// Recording before passing the string on means Seen lists every string in the order it
			// arrived.
			Seen.Add(s.Value);
			SetOutput("Out", s);
		}
	}

	/// <summary>The string and file modules (010), each run from a map.</summary>
	public class StringsTests
	{
		/// <summary>
		/// Makes a fresh GUID-named folder under the temp path and writes each file with its own
		/// relative path as content. Sub-folders, such as sub for sub/x, are created first.
		/// </summary>
		static string Folder(params string[] files)
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			foreach (string f in files)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, f)));
				File.WriteAllText(Path.Combine(dir, f), f);
			}
			return dir;
		}

		static string Module(string type, string name, string properties)
		{
			// type is relative to Jaldefen.Fennonia, so it includes a sub-namespace such as
			// Strings. or Numerics.
			return "<module type='Jaldefen.Fennonia." + type + "' name='" + name + "'><config><Properties>" + properties + "</Properties></config></module>";
		}

		static string Str(string name, string value)
		{
			// A typed property element: the type attribute marks the text as a System.String.
			return "<" + name + " type='System.String'>" + value + "</" + name + ">";
		}

		static string Link(string from, string outPort, string to, string inPort)
		{
			return "<connection from='" + from + "' out='" + outPort + "' to='" + to + "' in='" + inPort + "'/>";
		}

		static string Output(ModuleMap map, string module, string port)
		{
			return ((FennoniaString)MapRunner.Output(map, module, port)).Value;
		}

		[Fact]
		public void ComposerJoinsPrefixZeroPaddedNumberAndSuffix()
		{
			string dir = Folder("one", "two");
			var map = MapRunner.Run("<map>" +
				Module("Strings.StringSource", "Prefix", Str("Value", "frame")) +
				Module("Strings.StringSource", "Suffix", Str("Value", ".txt")) +
				Module("Numerics.FileCount", "Count", Str("DirName", dir)) +
				Module("Strings.FileNameComposer", "Composer", "<AddLeadingZeros type='System.Boolean'>True</AddLeadingZeros>") +
				Link("Prefix", "String", "Composer", "Prefix") + Link("Count", "FileCount", "Composer", "Number") +
				Link("Suffix", "String", "Composer", "Suffix") + "</map>");
			// The folder holds two files, so FileCount gives 2. AddLeadingZeros pads that to 002
			// between frame and .txt.
			Assert.Equal("frame002.txt", Output(map, "Composer", "Filename"));
			Directory.Delete(dir, true);
		}

		static string Replace(string pattern, string replacement)
		{
			return "<map>" + Module("Strings.StringSource", "Source", Str("Value", "frame002.txt")) +
				Module("Strings.RegExReplacer", "Replacer", Str("MatchPattern", pattern) + Str("ReplacePattern", replacement)) +
				Link("Source", "String", "Replacer", "InString") + "</map>";
		}

		[Fact]
		public void RegExReplacerReplacesWithTheMatchedGroups()
		{
			var map = MapRunner.Run(Replace(@"frame(\d+)\.txt", "mesh$1.wrl"));
			Assert.Equal("mesh002.wrl", Output(map, "Replacer", "OutString"));
		}

		[Fact]
		public void RegExReplacerKeepsItsPatternWhenANewOneDoesNotCompile()
		{
			// The pattern lacks its closing parenthesis and does not compile, so the replacer
			// keeps (.*). That matches the whole input, giving [frame002.txt], and then the empty
			// string at its end, giving [].
			var map = MapRunner.Run(Replace(@"frame(\d+\.txt", "[$1]"));
			Assert.Equal("(.*)", ((RegExReplacer)map.GetModule("Replacer")).MatchPattern);
			Assert.Equal("[frame002.txt][]", Output(map, "Replacer", "OutString"));
		}

		[Fact]
		public void DirectoryListerGivesTheNumberedFileOfTheSortedFolder()
		{
			// Three files are written out of order, plus sub/x. The count of sub is 1, which picks
			// b.txt from a.txt, b.txt, c.txt, so the listing is sorted by name and numbered from
			// 0.
			string dir = Folder("c.txt", "a.txt", "b.txt", "sub/x");
			var map = MapRunner.Run("<map>" + Module("Numerics.FileCount", "Count", Str("DirName", Path.Combine(dir, "sub"))) +
				Module("Strings.DirectoryLister", "Lister", Str("DirName", dir)) + Link("Count", "FileCount", "Lister", "File number") + "</map>");
			Assert.Equal(Path.Combine(dir, "b.txt"), Output(map, "Lister", "File name"));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void DirectoryIteratorRunsItsLoopOncePerMatchingFileEachInAnExperiment()
		{
			string dir = Folder("a.txt", "b.txt", "c.dat");
			// Two .txt files and one .dat, with the mask keeping the two. Feeding the Recorder's
			// output back into InUpdate closes the loop.
			var map = MapRunner.Run("<map>" +
				Module("Strings.DirectoryIterator", "DirIterator", Str("DirectoryPath", dir) + Str("NameMask", "*.txt")) +
				"<module type='Jaldefen.Fennonia.Tests.StringRecorder' name='Recorder'/>" +
				Link("DirIterator", "OutItemName", "Recorder", "In") + Link("Recorder", "Out", "DirIterator", "InUpdate") + "</map>");
			string[] expected = { Path.Combine(dir, "a.txt"), Path.Combine(dir, "b.txt") };
			// Sorted before comparing, so order does not matter, but a file seen twice still
			// fails.
			Assert.Equal(expected, ((StringRecorder)map.GetModule("Recorder")).Seen.OrderBy(s => s));
			// The experiment log is global, so it is read under its lock. Only entries with a
			// DirIterator item are looked at, because others may come from other runs.
			lock (Globals.experimentLog.Experiments)
			{
				var logged = Globals.experimentLog.Experiments.Where(e => e.Items.ContainsKey("DirIterator"))
					.Select(e => (string)e.Items["DirIterator"]["Item Name"].Item);
				Assert.Equal(expected, logged.OrderBy(s => s));
			}
			Directory.Delete(dir, true);
		}

		[Fact]
		public void FennoniaStringsAreEqualByTheirValueAndANullOnlyToANull()
		{
			FennoniaString none = null;
			// A null reference equals only null, and a FennoniaString compares by value, even
			// against a plain string.
			Assert.True(none == null);
			Assert.False(new FennoniaString("a") == null);
			Assert.True(new FennoniaString("a") == "a");
		}
	}
}
