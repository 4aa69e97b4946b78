using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics {
	/// <summary>
	/// Multiplies two scalars.
	/// </summary>
	[ModuleInfo("Robin Hale", "Scalar multiplication module.")]
	[PortInfo("Arg1", "Scalar value of the first argument.")]
	[PortInfo("Arg2", "Scalar value of the second argument.")]
	[PortInfo("Result", "Result value of the multiplication.")]
	internal class ScalarMult : Module {

		/// <summary>
		/// The resulting value is stored here.
		/// </summary>
		private Scalar result;

		/// <summary>
		/// A default constructor
		/// </summary>
		public ScalarMult() {
			AddInPort("Arg1",typeof(Scalar));
			AddInPort("Arg2",typeof(Scalar));
			AddOutPort("Result",typeof(Scalar));
		}
		
		/// <summary>
		/// Performs the module's behavior.
		/// </summary>
		public override void Execute() {
			// The product is recomputed only when some input changed. Otherwise the previous
			// Scalar is resent.
			if(!IsAllDataSame()) {
				Scalar arg1 = (Scalar) GetInput ("Arg1");
				Scalar arg2 = (Scalar) GetInput ("Arg2");

				// A new Scalar is built on each run instead of mutating the earlier output.
				result = new Scalar(arg1.Value * arg2.Value);

				SetOutput("Result", result);
			}
			else
				SetOutput("Result", result, true);
		}
	}
}
