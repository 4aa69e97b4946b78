using System.ComponentModel;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Strings
{
	/// <summary>
	/// This module takes three inputs, and concatenates them in the following order: prefix, number, 
	/// suffix. This can be used to compose a filename from a path, a number and an extension.
	/// The output is exposed on an FennoniaString port named <c>Filename</c>.
	/// </summary>
	[PortInfo("Prefix", "An FennoniaString port that determines the first part of the resulting filename.")]
	[PortInfo("Number", "An FennoniaInt port that determines the number that will appear in the middle of the resulting filename.")]
	[PortInfo("Suffix", "An FennoniaString port that determines the last part of the resulting filename.")]
	[PortInfo("Filename", "An FennoniaString port that exposes the composed filename")]
	public class FileNameComposer : Module
	{
		/// <summary>
		/// Starts true so that the first Execute always composes the name, even when the inputs
		/// report no change.
		/// </summary>
		private bool paramsChanged = true;
		private bool addLeadingZeros = false;
		private int numberLength = 3;
		private FennoniaString output;

		/// <summary>
		/// Sets whether or not leading zeros should be added to the beginning of the number
		/// </summary>
		[Description("Sets whether or not leading zeros should be added to the beginning of the number")]
		public bool AddLeadingZeros
		{
			get
			{
				return this.addLeadingZeros;
			}
			set	
			{
				this.addLeadingZeros = value;
				this.paramsChanged = true;
			}
		}

		/// <summary>
		/// Sets the total length of the number part of the filename. If <c>AddLeadingZeros</c> is 
		/// set to <c>true</c>, then leading zeros will be added to each number so that the set length 
		/// is matched, otherwise has no effect.
		/// </summary>
		[Description("Sets the total length of the number part of the filename. If AddLeadingZeros is set to true, then leading zeros will be added to each number so that the set length is matched, otherwise has no effect.")]
		public int NumberLength
		{
			get
			{
				return this.numberLength;
			}
			set 
			{
				// Zero or negative lengths are rejected, and the previous length is kept.
				if (value < 1)
					throw new FennoniaException(this, "Number length must be greater or equal to one for the FileNameComposer module!");
				
				this.numberLength = value;
				this.paramsChanged = true;
			}
		}

		/// <summary>
		/// Registers the input and output ports.
		/// </summary>
		public FileNameComposer()
		{
			this.AddInPort("Prefix", typeof(FennoniaString));
			this.AddInPort("Number", typeof(Numerics.Integer));
			this.AddInPort("Suffix", typeof(FennoniaString));
			this.AddOutPort("Filename", typeof(FennoniaString));
		}


		/// <summary>
		/// Obtains the input values, concatenates them depending on module's settings, and sets the
		/// output.
		/// </summary>
		public override void Execute()
		{
			// Recomposes when a setting changed or any input differs. Otherwise the cached output
			// is resent with the flag set to true.
			if (paramsChanged || !IsAllDataSame())
			{
				FennoniaString prefix = (FennoniaString)GetInput("Prefix");
				FennoniaString suffix = (FennoniaString)GetInput("Suffix");
				Numerics.Integer num = (Numerics.Integer)GetInput("Number");
			
				string newStr = "";

				// prefix
				newStr += prefix.Value;

				// number
				string str = num.Value.ToString();
				if (AddLeadingZeros)
				{
					// calculate the number of zeros to add
					int strLen = str.Length;
					string zeros = "";
					// Pads up to numberLength digits and never truncates. For example, length 3
					// and number 7 give "007", while 1234 gets no zeros and stays "1234".
					for (int i = 0; i < this.numberLength - strLen; i++)
						zeros += "0";
					newStr += zeros;
				}
				// With prefix "img", number 7, suffix ".png" and padding on, the result is
				// "img007.png".
				newStr += str;

				// suffix
				newStr += suffix.Value;

				output = new FennoniaString(newStr);
			
				SetOutput("Filename", output, false);
				// Cleared only after the new output has been set, so a throw above leaves
				// recomposition pending.
				paramsChanged = false;
			}
			else 
				SetOutput("Filename", output, true);
		}
	}
}
