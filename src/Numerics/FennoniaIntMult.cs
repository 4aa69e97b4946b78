using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics {
	[ModuleInfo("Robin Hale", "Module multiplies two FennoniaInt integers")]
	[PortInfo("Arg1", "First argument")]
	[PortInfo("Arg2", "Second argument")]
	[PortInfo("Result", "Result of the multiplication")]
	class FennoniaIntMult : Module {

		/// <summary>
		/// The resulting value is stored in this member.
		/// </summary>
		private FennoniaInt result;

		/// <summary>
		/// A default constructor. It just calls corresponding methods
		/// in the parent class.
		/// </summary>
		public FennoniaIntMult() {
			AddInPort("Arg1", typeof(FennoniaInt));
			AddInPort("Arg2", typeof(FennoniaInt));
			AddOutPort("Result", typeof(FennoniaInt));
		}
		
		/// <summary>
		/// A Execute method that does the module's work.
		/// </summary>
		public override void Execute() {
			// If nothing changed, the cached product is resent. Before the first computation, that
			// cache holds a default value of 0.
			if (IsAllDataSame()) {
				SetOutput("Result", result, true);
				return;
			}
			
			// we know that all input data are of expected type (otherwise
			// we almost certainly would not be here)
			FennoniaInt arg1 = (FennoniaInt) GetInput("Arg1");
			FennoniaInt arg2 = (FennoniaInt) GetInput("Arg2");

			// The implicit operators allow plain int arithmetic. Overflow wraps unchecked; for
			// example, 65536 * 65536 gives 0.
			result = (FennoniaInt) ((int) arg1 * (int) arg2);

			SetOutput("Result", result);
		}
	}
}
