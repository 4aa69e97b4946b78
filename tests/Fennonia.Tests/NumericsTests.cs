/*
 * Tests the numerics modules by writing each map as XML text, loading and running it through
 * MapRunner, and reading the data left on a module's output port. The shared Sources pair fixes
 * two scalars, 7.5 and -2, that the binary-operation and absolute-value cases compute from.
 * Several tests keep the loaded map and run it again with a fresh or reused Runtime, to check what
 * a module gives on a later run after its setup, its files or its settings change.
 */
using System;
using System.IO;
using System.Linq;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Xunit;

namespace Jaldefen.Fennonia.Tests
{
	/// <summary>The numerics modules (004), each run from a map.</summary>
	public class NumericsTests
	{
		/// <summary>
		/// random='False' keeps both numbers fixed, so the expected results below can be worked out
		/// by hand.
		/// </summary>
		const string Sources =
			"<module type='Jaldefen.Fennonia.Numerics.ScalarSource' name='A'><config number='7.5' random='False'/></module>" +
			"<module type='Jaldefen.Fennonia.Numerics.ScalarSource' name='B'><config number='-2' random='False'/></module>";

		/// <summary>
		/// A always feeds the first named input and B the second, which fixes the operand order for
		/// subtraction and division; the port names differ from one operation type to another, so
		/// each case passes its own.
		/// </summary>
		static string Binary(string type, string a, string b)
		{
			return "<map>" + Sources + "<module type='Jaldefen.Fennonia.Numerics." + type + "' name='Op'/>" +
				"<connection from='A' out='Number' to='Op' in='" + a + "'/><connection from='B' out='Number' to='Op' in='" + b + "'/></map>";
		}

		/// <summary>
		/// Worked cases with A = 7.5 and B = -2: 7.5 + (-2) = 5.5, 7.5 - (-2) = 9.5, 7.5 * (-2) =
		/// -15, 7.5 / (-2) = -3.75.
		/// </summary>
		[Theory]
		[InlineData("ScalarSum", "A", "B", "Sum", 5.5)]
		[InlineData("ScalarSub", "A", "B", "Subtraction", 9.5)]
		[InlineData("ScalarMult", "Arg1", "Arg2", "Result", -15)]
		[InlineData("ScalarDiv", "A", "B", "Result", -3.75)]
		public void ScalarOperationsComputeFromTheirInputs(string type, string a, string b, string outPort, double expected)
		{
			var map = MapRunner.Run(Binary(type, a, b));
			Assert.Equal(expected, ((Scalar)MapRunner.Output(map, "Op", outPort)).Value);
		}

		[Fact]
		public void NumberSourceSetupKeepsTheDialogOpenOnTextThatIsNoNumber()
		{
			// Only loaded and not run, so the setup dialog opens on the number from the XML.
			var map = MapRunner.Load("<map>" + Sources + "</map>");
			var setup = map.GetModule("A").InvokeSetup();
			// Single() also checks that the dialog holds exactly one text box.
			var box = setup.Controls.OfType<System.Windows.Forms.TextBox>().Single();
			box.Text = "abc";
			// Rejected text makes OnOkClick return false, and the run that follows still gives the
			// old 7.5.
			Assert.False(setup.OnOkClick());
			new Runtime { Map = map }.Execute(1);
			Assert.Equal(7.5, ((Scalar)MapRunner.Output(map, "A", "Number")).Value);
			box.Text = "2.5";
			Assert.True(setup.OnOkClick());
			new Runtime { Map = map }.Execute(1);
			Assert.Equal(2.5, ((Scalar)MapRunner.Output(map, "A", "Number")).Value);
		}

		[Fact]
		public void AbsoluteValueOfANegativeSource()
		{
			// B is -2, so the absolute value is 2.
			var map = MapRunner.Run("<map>" + Sources + "<module type='Jaldefen.Fennonia.Numerics.ScalarAbsoluteValue' name='Abs'/>" +
				"<connection from='B' out='Number' to='Abs' in='Arg'/></map>");
			Assert.Equal(2.0, ((Scalar)MapRunner.Output(map, "Abs", "Result")).Value);
		}

		[Fact]
		public void FennoniaIntChainSumsMultipliesAndConverts()
		{
			// Sum gives 3 + 4 = 7, Mult gives 7 * 4 = 28, and the converter turns that FennoniaInt
			// into the Scalar 28.0; Four feeds both Sum and Mult.
			var map = MapRunner.Run("<map>" +
				"<module type='Jaldefen.Fennonia.Numerics.FennoniaIntSource' name='Three'><config><Properties><Value type='System.Int32'>3</Value></Properties></config></module>" +
				"<module type='Jaldefen.Fennonia.Numerics.FennoniaIntSource' name='Four'><config><Properties><Value type='System.Int32'>4</Value></Properties></config></module>" +
				"<module type='Jaldefen.Fennonia.Numerics.FennoniaIntSum' name='Sum'/>" +
				"<module type='Jaldefen.Fennonia.Numerics.FennoniaIntMult' name='Mult'/>" +
				"<module type='Jaldefen.Fennonia.Numerics.FennoniaInt2ScalarConverter' name='Conv'/>" +
				"<connection from='Three' out='FennoniaInt' to='Sum' in='A'/><connection from='Four' out='FennoniaInt' to='Sum' in='B'/>" +
				"<connection from='Sum' out='Sum' to='Mult' in='Arg1'/><connection from='Four' out='FennoniaInt' to='Mult' in='Arg2'/>" +
				"<connection from='Mult' out='Result' to='Conv' in='FennoniaInt'/></map>");
			Assert.Equal(7, ((FennoniaInt)MapRunner.Output(map, "Sum", "Sum")).Value);
			Assert.Equal(28.0, ((Scalar)MapRunner.Output(map, "Conv", "Scalar")).Value);
		}

		[Fact]
		public void FileCountCountsTheFilesOfItsFolder()
		{
			// A fresh folder named by a GUID holds exactly the three files written here.
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
			Directory.CreateDirectory(dir);
			File.WriteAllText(Path.Combine(dir, "one.txt"), "1");
			File.WriteAllText(Path.Combine(dir, "two.txt"), "2");
			File.WriteAllText(Path.Combine(dir, "three.txt"), "3");
			var map = MapRunner.Run("<map><module type='Jaldefen.Fennonia.Numerics.FileCount' name='Files'><config><Properties>" +
				"<DirName type='System.String'>" + dir + "</DirName></Properties></config></module></map>");
			Assert.Equal(3, ((Integer)MapRunner.Output(map, "Files", "FileCount")).Value);

			// a changed setting is seen: the files are counted again
			File.Delete(Path.Combine(dir, "one.txt"));
			var runtime = new Jaldefen.Fennonia.Core.Runtime { Map = map };
			runtime.Execute(1);
			// With DirName unchanged, the second run still reports 3 even though one file is gone.
			Assert.Equal(3, ((Integer)MapRunner.Output(map, "Files", "FileCount")).Value);
			((FileCount)map.GetModule("Files")).DirName = dir + "/";
			// The new DirName names the same folder with a trailing slash but differs as a string,
			// and this run counts the 2 files that are left.
			runtime.Execute(1);
			Assert.Equal(2, ((Integer)MapRunner.Output(map, "Files", "FileCount")).Value);
			Directory.Delete(dir, true);
		}

		[Fact]
		public void RandomScalarSourceGivesANewNumberInEachRun()
		{
			// random='True' is set here, so the assertions do not expect the configured 5.
			var map = MapRunner.Load("<map><module type='Jaldefen.Fennonia.Numerics.ScalarSource' name='R'><config number='5' random='True'/></module></map>");
			var runtime = new Jaldefen.Fennonia.Core.Runtime { Map = map };
			runtime.Execute(1);
			double first = ((Scalar)MapRunner.Output(map, "R", "Number")).Value;
			runtime.Execute(1);
			double second = ((Scalar)MapRunner.Output(map, "R", "Number")).Value;
			// Both runs share one Runtime; the value must lie in [0, 1] and change between the two
			// runs.
			Assert.InRange(first, 0, 1);
			Assert.NotEqual(first, second);
		}
	}
}
