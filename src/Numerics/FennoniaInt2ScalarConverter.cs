using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics {
	/// <summary>
	/// Converts an FennoniaInt value to a Scalar value.
	/// </summary>
	[ModuleInfo("Robin Hale", "A conversion module that transforms a FennoniaInt value to a Scalar value")]
	[PortInfo("FennoniaInt", "An FennoniaInt value to be converted")]
	[PortInfo("Scalar", "The resulting Scalar value")]
	internal class FennoniaInt2ScalarConverter : Module {

		/// <summary>
		/// The resulting value is stored here.
		/// </summary>
		private Scalar result;

		/// <summary>
		/// A default constructor. Just calls corresponding methods
		/// </summary>
		public FennoniaInt2ScalarConverter() {
			AddInPort("FennoniaInt",typeof(FennoniaInt));
			AddOutPort("Scalar",typeof(Scalar));
		}
		
		/// <summary>
		/// Performs the module behavior
		/// </summary>
		public override void Execute() {
			// If the input is unchanged, the cached result is resent and flagged as the same data.
			if(!IsDataSame("FennoniaInt")) {
				FennoniaInt numberA = (FennoniaInt) GetInput("FennoniaInt");

				// A new Scalar is built on each change rather than overwriting the one sent
				// before.
				result = new Scalar(numberA);

				SetOutput("Scalar", result);
			}
			else
				SetOutput("Scalar", result, true);
		}
	}
}
