using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics {
	/// <summary>
	/// This module performs a division of two numbers.
	/// </summary>
	[ModuleInfo("Alex Morgan", "Divides two scalars.", Category="Numerics")]
	[PortInfo("A", "Divided number")]
	[PortInfo("B", "Divider")]
	[PortInfo("Result", "Division Result A/B")]
	public class ScalarDiv : Module {
		
		/// <summary>
		/// The output number storage.
		/// </summary>
		private Scalar result;

		/// <summary>
		/// A default constructor. It initializes two Scalar input ports,
		/// one Scalar output port and an output number storage.
		/// </summary>
		public ScalarDiv() {
			AddInPort("A", typeof(Scalar));
			AddInPort("B", typeof(Scalar));
			AddOutPort("Result", typeof(Scalar));
			// One Scalar is created here and reused for every run. Only its Value is overwritten.
			result = new Scalar();
		}

		/// <summary>
		/// The module's behavior - it performs a division of two numbers.
		/// </summary>
		public override void Execute() {
			// The quotient is recomputed only when A or B changed. Otherwise the stored result is
			// resent as unchanged.
			if(IsDataSame("A") && IsDataSame("B")) {
				SetOutput("Result", result, true);
				return;
			}

			Scalar a = (Scalar) GetInput("A");
			Scalar b = (Scalar) GetInput("B");
			// The order is A divided by B, matching the port descriptions.
			result.Value = a.Value / b.Value;

			SetOutput("Result", result, false);
		}
	}
}
