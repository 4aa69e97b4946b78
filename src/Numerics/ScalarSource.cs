using System;
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics {
	/// <summary>
	/// A source of a scalar: a set number, or a random number in [0, 1) at each run.
	/// </summary>
	[ModuleInfo("Alex Morgan", "A source of a scalar: a set number or a random one.", Category="Numerics")]
	[PortInfo("Number", "The number")]
	public class ScalarSource : Module {

		/// <summary>
		/// The number given out when <see cref="random"/> is null.
		/// </summary>
		internal double number;

		/// <summary>
		/// The generator of random numbers, or null for the set number.
		/// </summary>
		internal Random random;

		private Scalar result;

		public ScalarSource() {
			AddOutPort("Number", typeof(Scalar));
		}

		public override void Execute() {
			// A random source always gives a new number; a set one resends its old result, marked
			// unchanged, while the number and settings stay the same.
			if(random == null && result.Value == number && IsAllUserSettingsSame()) {
				SetOutput("Number", result, true);
				return;
			}
			result = new Scalar(random != null ? random.NextDouble() : number);
			SetOutput("Number", result, false);
		}

		public override ModuleSetup InvokeSetup() {
			return new NumberSourceSetup(this);
		}

		/// <summary>
		/// Stores the number and whether it is random.
		/// </summary>
		public override void WriteConfig(XmlElement config) {
			// The round-trip format keeps every digit, so reading it back gives the same double.
			config.SetAttribute("number", number.ToString("R", Globals.nfi));
			config.SetAttribute("random", (random != null).ToString());
		}

		public override void ReadConfig(XmlElement config) {
			if(config.HasAttribute("number"))
				number = double.Parse(config.GetAttribute("number"), Globals.nfi);
			// A missing attribute means the set number; no seed is stored, so random numbers
			// differ after loading.
			random = config.GetAttribute("random") == "True" ? new Random() : null;
		}
	}
}
