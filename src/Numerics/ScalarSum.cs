using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics {
	/// <summary>
	/// This module performs an addition of two numbers.
	/// </summary>
	[ModuleInfo("Alex Morgan", "Sample module. It sums two input numbers.", Category="Numerics", IconName="ScalarSum.ico")]
	[PortInfo("A", "Input number A")]
	[PortInfo("B", "Input number B")]
	[PortInfo("Sum", "Sum of numbers A + B")]
	public class ScalarSum : Module {

		/// <summary>
		/// The output number storage.
		/// </summary>
		private Scalar sum;

		/// <summary>
		/// A default constructor. It adds an in-ports A and B of Scalar
		/// type and an out-port of the same type.
		/// </summary>
		public ScalarSum() {
			AddInPort("A", typeof(Scalar));
			AddInPort("B", typeof(Scalar));
			AddOutPort("Sum", typeof(Scalar));
			// One Scalar is created here and reused. Execute overwrites only its Value.
			sum = new Scalar();
		}

		/// <summary>
		/// The module's functionality - it sums the input numbers.
		/// </summary>
		public override void Execute() {
			// The sum is recomputed only when A or B changed. Otherwise the stored sum is resent
			// as unchanged data.
			if(IsDataSame("A") && IsDataSame("B")) {
				SetOutput("Sum", sum, true);
				return;
			}

			Scalar a = (Scalar) GetInput("A");
			Scalar b = (Scalar) GetInput("B");

			sum.Value = a.Value + b.Value;
			SetOutput("Sum", sum, false);
		}
	}
}
