using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics {
	/// <summary>
	/// This module substracts two numbers.
	/// </summary>
	[ModuleInfo("Alex Morgan", "Sample module. It subtracts two input numbers.", Category="Numerics")]
	[PortInfo("A", "Input number A")]
	[PortInfo("B", "Input number B")]
	[PortInfo("Subtraction", "Difference of numbers A - B")]
	public class ScalarSub : Module {

		/// <summary>
		/// The output number storage.
		/// </summary>
		private Scalar result;

		/// <summary>
		/// A default constructor. It adds in-ports and an out port of Scalar type.
		/// </summary>
		public ScalarSub() {
			AddInPort("A", typeof(Scalar));
			AddInPort("B", typeof(Scalar));
			AddOutPort("Subtraction", typeof(Scalar));
			// One Scalar is created here and reused. Execute overwrites only its Value.
			result = new Scalar();
		}

		/// <summary>
		/// The module's behavior - performs a substraction of numbers.
		/// </summary>
		public override void Execute() {
			// The difference is recomputed only when A or B changed. Otherwise the stored result
			// is resent as unchanged.
			if(IsDataSame("A") && IsDataSame("B")) {
				SetOutput("Subtraction", result, true);
				return;
			}

			Scalar a = (Scalar) GetInput("A");
			Scalar b = (Scalar) GetInput("B");
			// The order is A minus B, matching the Subtraction port description.
			result.Value = a.Value - b.Value;

			SetOutput("Subtraction", result, false);
		}
	}
}
