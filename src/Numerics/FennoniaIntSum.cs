using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics {
	[ModuleInfo("Robin Hale", "A module that adds two FennoniaInt numbers")]
	[PortInfo("A", "First operand of the addition")]
	[PortInfo("B", "Second operand of the addition")]
	[PortInfo("Sum", "Resulting sum")]
	public class FennoniaIntSum : Module {

		/// <summary>
		/// The resulting value is stored here.
		/// </summary>
		FennoniaInt output;	// store the output here
		bool outputSet;	// indicates whether the output variable was already set

		/// <summary>
		/// A default constructor
		/// </summary>
		public FennoniaIntSum () : base() {
			AddInPort ("A", typeof(FennoniaInt));
			AddInPort ("B", typeof(FennoniaInt));
			AddOutPort ("Sum", typeof(FennoniaInt));
		}

		/// <summary>
		/// Performs the module behavior
		/// </summary>
		public override void Execute() {
			// outputSet forces a real computation on the first run, even when the inputs already
			// report unchanged.
			if(IsAllDataSame() && outputSet) {
				SetOutput ("Sum", output, true);
				return;
			}
			FennoniaInt a = (FennoniaInt) GetInput ("A");
			FennoniaInt b = (FennoniaInt) GetInput ("B");
			// The addition is unchecked. For example, int.MaxValue + 1 wraps to int.MinValue.
			output = new FennoniaInt(a.Value + b.Value);
			outputSet = true;
			SetOutput ("Sum", output, false);
		}
	}
}
