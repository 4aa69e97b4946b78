using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics {
	[ModuleInfo("Robin Hale", "A source module for FennoniaInt")]
	[PortInfo("FennoniaInt", "Resulting FennoniaInt")]
	public class FennoniaIntSource : Module {

		/// <summary>
		/// The resulting value is stored here.
		/// </summary>
		FennoniaInt output;

		/// <summary>
		/// Value of this parameter is used as the output value.
		/// </summary>
		private int val;
		[System.ComponentModel.Description("Integer value that will be used as output of the module")]
		public int Value {
			get { return val; }
			set {
				// Any assignment, even of the same value, makes the next Execute send fresh data.
				val = value;
				paramsChanged = true;
			}
		}

		/// <summary>
		/// This starts true so the first Execute emits the value, even 0, as new data.
		/// </summary>
		bool paramsChanged = true;

		/// <summary>
		/// A default constructor, an out-port is initialized.
		/// </summary>
		public FennoniaIntSource () : base() {
			AddOutPort ("FennoniaInt", typeof (FennoniaInt));
		}

		/// <summary>
		/// Performs the module behavior
		/// </summary>
		public override void Execute () {
			if (paramsChanged) {
				// The implicit int conversion builds the FennoniaInt.
				output = val;
				SetOutput ("FennoniaInt", output, false);
				// Later runs report unchanged data until Value is set again.
				paramsChanged = false;
				return;
			}
			SetOutput("FennoniaInt", output, true);
		}
	}
}
