using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.MMDocCore;
using Xunit;
using static Jaldefen.Fennonia.Tests.Programs;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>A generic type equatable to itself, with a method over its type parameter.</summary>
	public class DocumentedPair<T> : IEquatable<DocumentedPair<T>>
	{
		public bool Equals(DocumentedPair<T> other) { return false; }
		public void Set(T value) { }
	}

	/// <summary>A type with a protected and an internal method.</summary>
	public class DocumentedAccess
	{
		protected void Swap() { }
		internal void Reset() { }
	}

	/// <summary>MMDoc.exe documenting the Numerics library, run in bin/ as its user runs it.</summary>
	public class MMDocTests
	{
		/// <summary>
		/// The MMDoc tests run the tool with bin/ as the working directory. A bare library name
		/// such as "Numerics" is therefore found there.
		/// </summary>
		static string Bin => Path.Combine(Root(), "bin");

		static string MMDoc(string args, out int exitCode)
		{
			return Run("mono", "MMDoc.exe " + args, Bin, out exitCode);
		}

		static string NewDir()
		{
			// Each test gets its own new folder, so outputs never mix. The folder is deleted only
			// at the end of a passing test.
			string dir = Path.Combine(Path.GetTempPath(), "mmdoc-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>Every module of Numerics is named with the descriptions (or names) of its ports.</summary>
		static void AssertNamesModulesAndPorts(string text)
		{
			// Only concrete Module subclasses are taken, because each one is built with
			// Activator.CreateInstance and needs a public parameterless constructor.
			foreach (Type t in typeof(Jaldefen.Fennonia.Numerics.ScalarSum).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Module)) && !t.IsAbstract))
			{
				Assert.Contains(t.Name, text);
				Module module = (Module)Activator.CreateInstance(t);
				// A port without a described name must appear under its plain name.
				foreach (Port port in module.InPorts.Cast<Port>().Concat(module.OutPorts))
					Assert.Contains(PortInfoAttribute.GetDescriptionByName(t, port.Name) ?? port.Name, text);
			}
		}

		/// <summary>
		/// Each file column holds ';'-separated patterns under the temp folder, and every pattern
		/// must match at least one file. "-xml" writes index.xml beside the doc name, and "-chm"
		/// writes doc.chm there.
		/// </summary>
		[Theory]
		[InlineData("-html", "doc/index.html;doc/*.html")]
		[InlineData("-xml", "index.xml")]
		[InlineData("-lhtml", "doc/linear-doc.html")]
		[InlineData("-hhc", "doc/toc.hhc;doc/project.hhp;doc/index.hhk;doc/*.html")]
		[InlineData("-chm", "doc.chm")]
		[InlineData("-mht", "doc/linear-doc.mht")]
		[InlineData("-doc", "doc/linear-doc.doc")]
		[InlineData("-rtf", "doc/linear-doc.rtf")]
		public void EachOutputTypeDocumentsTheModulesAndTheirPorts(string type, string files)
		{
			string dir = NewDir();
			int exitCode;
			string output = MMDoc("-l Numerics " + type + " -name " + Path.Combine(dir, "doc"), out exitCode);
			Assert.Equal(0, exitCode);
			Assert.Contains("Documentation was successfully generated.", output);
			StringBuilder text = new StringBuilder();
			foreach (string pattern in files.Split(';'))
			{
				// A pattern without a folder, such as "index.xml", combines to the temp folder
				// itself.
				string[] found = Directory.GetFiles(Path.Combine(dir, Path.GetDirectoryName(pattern)), Path.GetFileName(pattern));
				Assert.NotEmpty(found);
				foreach (string file in found)
					text.Append(File.ReadAllText(file));
			}
			// The .chm is binary, so its text is replaced by the HTML that chmls extracts from it.
			if (type == "-chm")
			{
				// The chm build must not leave its doc/ working folder behind.
				Assert.False(Directory.Exists(Path.Combine(dir, "doc")));
				Run("chmls", "extractall doc.chm chm", dir, out exitCode);
				text.Clear();
				foreach (string file in Directory.GetFiles(Path.Combine(dir, "chm"), "*.html"))
					text.Append(File.ReadAllText(file));
			}
			if (type == "-mht")
				Assert.Contains("Content-Type: multipart/related", text.ToString());
			if (type == "-rtf")
				Assert.StartsWith("{\\rtf1", text.ToString());
			AssertNamesModulesAndPorts(text.ToString());
			Directory.Delete(dir, true);
		}

		[Fact]
		public void WithoutArgumentsItPrintsHelpAndReturns1()
		{
			int exitCode;
			Assert.Contains("Run: mmdoc.exe -l name_of_library", MMDoc("", out exitCode));
			Assert.Equal(1, exitCode);
		}

		[Fact]
		public void ALibraryWithoutItsXmlFileIsReported()
		{
			string dir = NewDir();
			// Only the dll is copied, so the error must name the Numerics.xml expected beside it.
			File.Copy(Path.Combine(Bin, "Numerics.dll"), Path.Combine(dir, "Numerics.dll"));
			int exitCode;
			string output = MMDoc("-l " + Path.Combine(dir, "Numerics") + " -xml -name " + Path.Combine(dir, "doc"), out exitCode);
			Assert.Contains("FennoniaException: Could not find file", output);
			Assert.Contains(Path.Combine(dir, "Numerics.xml"), output);
			Assert.NotEqual(0, exitCode);
			Directory.Delete(dir, true);
		}

		[Fact]
		public void NoProtectedLeavesOutTheProtectedMembers()
		{
			string dir = NewDir();
			int exitCode;
			MMDoc("-l Numerics -xml -name " + Path.Combine(dir, "all", "doc"), out exitCode);
			MMDoc("-l Numerics -xml -noprotected -name " + Path.Combine(dir, "public", "doc"), out exitCode);
			Assert.Contains("right=\"Protected\"", File.ReadAllText(Path.Combine(dir, "all", "index.xml")));
			Assert.DoesNotContain("right=\"Protected\"", File.ReadAllText(Path.Combine(dir, "public", "index.xml")));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void WShowsTheWarningsAboutMissingComments()
		{
			string dir = NewDir();
			int exitCode;
			Assert.DoesNotContain("WARNING", MMDoc("-l Numerics -xml -name " + Path.Combine(dir, "doc"), out exitCode));
			// Warnings appear only with -w. FileCount is the module expected to lack a
			// description.
			Assert.Contains("WARNING: Module Jaldefen.Fennonia.Numerics.FileCount has no description.", MMDoc("-l Numerics -xml -w -name " + Path.Combine(dir, "doc"), out exitCode));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void TheChosenOutputTypeIsRememberedForTheNextRun()
		{
			string dir = NewDir();
			int exitCode;
			MMDoc("-l Numerics -lhtml -name " + Path.Combine(dir, "first"), out exitCode);
			// This run changes the shared MMDoc.exe.config in bin/, so later runs that give no
			// type produce lhtml.
			Assert.Contains("key=\"out-type\" value=\"lhtml\"", File.ReadAllText(Path.Combine(Bin, "MMDoc.exe.config")));
			MMDoc("-l Numerics -name " + Path.Combine(dir, "second"), out exitCode);
			// Linear output is named "linear-" plus the name, inside a folder of that name.
			Assert.True(File.Exists(Path.Combine(dir, "second", "linear-second.html")));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void DirBringsThePicturesOfTheCommentsIntoTheHtmlAndTheMht()
		{
			string dir = NewDir();
			File.Copy(Path.Combine(Bin, "Strings.dll"), Path.Combine(dir, "Strings.dll"));
			// The picture goes after the first "StringSource.Value\"/>." in the comments. Without
			// that text, Replace changes nothing and the asserts fail.
			File.WriteAllText(Path.Combine(dir, "Strings.xml"), File.ReadAllText(Path.Combine(Bin, "Strings.xml")).Replace("StringSource.Value\"/>.", "StringSource.Value\"/>. <img src=\"pics/logo.png\"/>"));
			Directory.CreateDirectory(Path.Combine(dir, "res", "pics"));
			// Only the picture's presence matters, so a 2x2 bitmap is enough.
			new System.Drawing.Bitmap(2, 2).Save(Path.Combine(dir, "res", "pics", "logo.png"));
			int exitCode;
			// Picture paths in the comments are relative to the -dir folder, and they are copied
			// under the output folder.
			MMDoc("-l " + Path.Combine(dir, "Strings") + " -html -name " + Path.Combine(dir, "html") + " -dir " + Path.Combine(dir, "res"), out exitCode);
			Assert.Contains("<img src=\"pics/logo.png\"", File.ReadAllText(Path.Combine(dir, "html", "Jaldefen.Fennonia.Strings.StringSource.html")));
			Assert.True(File.Exists(Path.Combine(dir, "html", "pics", "logo.png")));
			MMDoc("-l " + Path.Combine(dir, "Strings") + " -mht -name " + Path.Combine(dir, "mht") + " -dir " + Path.Combine(dir, "res"), out exitCode);
			Assert.Contains("Content-Location: file://" + Path.Combine(dir, "mht", "pics", "logo.png"), File.ReadAllText(Path.Combine(dir, "mht", "linear-mht.mht")));
			Directory.Delete(dir, true);
		}

		/// <summary>The XML that MMDoc makes of a data type, its comments read from an empty documentation file.</summary>
		static XmlElement Document(Type type)
		{
			// With an empty documentation file, everything in the result comes from reflection
			// alone.
			XmlDocument comments = new XmlDocument();
			comments.LoadXml("<doc><members/></doc>");
			return new XmlDataObject(type, new Options()).MakeXml(new Hashtable(), comments);
		}

		[Fact]
		public void AGenericTypeWithMembersOverItsTypeParameterIsDocumented()
		{
			XmlElement xml = Document(typeof(DocumentedPair<>));
			// The interface IEquatable<DocumentedPair<T>> is closed over the type's own parameter
			// and must still get a name.
			Assert.NotNull(xml.SelectSingleNode("interfaces/member[@name!='']"));
			Assert.NotNull(xml.SelectSingleNode("methods/member[@shortname='Set']"));
		}

		[Fact]
		public void TheProtectedMethodsLeaveOutTheInternalOnes()
		{
			XmlNode methods = Document(typeof(DocumentedAccess)).SelectSingleNode("methods[@right='Protected']");
			Assert.NotNull(methods.SelectSingleNode("member[@shortname='Swap']"));
			Assert.Null(methods.SelectSingleNode("member[@shortname='Reset']"));
		}

		[Fact]
		public void ALibraryWithoutItsOwnIconGetsTheDefaultIcon()
		{
			Assert.NotNull(GetAssemblyInfo.GetIcon(Path.Combine(Bin, "Numerics.dll")));
		}

		[Fact]
		public void SavingTheSettingsWhereTheyCannotBeWrittenFails()
		{
			// Assert.Throws<Exception> passes only for exactly System.Exception, not for a
			// subclass.
			Assert.Throws<Exception>(() => new Options().Write(Path.Combine(NewDir(), "missing", "project.xml")));
		}

		[Fact]
		public void TheOutputFolderIsCreatedWhenTheFolderIsSetBeforeTheName()
		{
			string dir = NewDir();
			Options options = new Options();
			// The library is loaded from the test's own folder, not from bin/.
			options.AddLibrary(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Numerics"));
			options.DocumentationType = OutTypes.html;
			// the order in which a saved project is read
			options.DestinationFolder = dir;
			options.OutputName = "doc";
			new LibrariesDoc(options).Build();
			Assert.True(File.Exists(Path.Combine(dir, "doc", "index.html")));
			Directory.Delete(dir, true);
		}

		[Fact]
		public void AChmWhoseCompilerReportsManyMissingPicturesIsMade()
		{
			string dir = NewDir();
			File.Copy(Path.Combine(Bin, "Strings.dll"), Path.Combine(dir, "Strings.dll"));
			// This adds 1000 tags, pics/0.png to pics/999.png, none of which exists. The chm must
			// still be made.
			string pictures = string.Concat(Enumerable.Range(0, 1000).Select(i => "<img src=\"pics/" + i + ".png\"/>"));
			File.WriteAllText(Path.Combine(dir, "Strings.xml"), File.ReadAllText(Path.Combine(Bin, "Strings.xml")).Replace("StringSource.Value\"/>.", "StringSource.Value\"/>. " + pictures));
			int exitCode;
			string output = MMDoc("-l " + Path.Combine(dir, "Strings") + " -chm -name " + Path.Combine(dir, "doc"), out exitCode);
			Assert.Contains("Documentation was successfully generated.", output);
			Assert.True(File.Exists(Path.Combine(dir, "doc.chm")));
			Directory.Delete(dir, true);
		}
	}
}
