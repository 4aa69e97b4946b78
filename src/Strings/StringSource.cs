using System;
using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Strings
{
	/// <summary>
	/// This module provides an output port with a string. The string can be set via the module parameter
	/// <see cref="Value"/>.
	/// </summary>
	[PortInfo("String", "Output FennoniaString.")]
	public class StringSource : Module
	{
		private string str;

		/// <summary>
		/// Starts true so the first Execute builds the output even if Value was never set.
		/// </summary>
		private bool paramsChanged = true;
		private FennoniaString output;

		/// <summary>
		/// String value that will appear as output. Should not contain the CDATA sequence "]]&gt;" as it cannot 
		/// be exported to XML.
		/// </summary>
		[Description("String value that will appear as output. Should not contain the ]]> sequence as it cannot be exported to XML.")]
		public string Value
		{
			get 
			{
				return this.str;
			}
			set 
			{
				this.str = value;
				this.paramsChanged = true;
			}
		}
		
		/// <summary>
		/// Registers the output port.
		/// </summary>
		public StringSource()
		{
			AddOutPort("String", typeof(FennoniaString));
		}


		/// <summary>
		/// If module's parameters changed, rebuilds the output object and sets it
		/// as an output. Otherwise, resets the output with the same output object.
		/// </summary>
		public override void Execute()
		{
		    // A new FennoniaString is built only after Value changes; other runs send the same
		    // object again.
		    if (paramsChanged)
			{
				output = new FennoniaString(str);
				SetOutput("String", output, false);
				// Cleared once the output is set, so later runs take the reuse branch until Value
				// is set again.
				paramsChanged = false;
			}
			else
				SetOutput("String", output, true);
		}
	}
}
