/*
 * Outputs the sine of its scalar input, taken as radians, and reuses one Scalar object for every
 * result.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Examples
{
    // Module Sinus
    [PortInfo("in", "Independent variable")]
    [PortInfo("out", "Dependent variable")]
    public class Sinus : Module
    {
        Scalar y = new Scalar();

        public Sinus()
        {
            AddInPort("in", typeof(Scalar));
            AddOutPort("out", typeof(Scalar));
        }

        // Module execute
        public override void Execute()
        {
            Scalar x = (Scalar)GetInput("in");
            // Math.Sin takes radians, so an input of π/2 gives 1.
            y.Value = Math.Sin(x.Value);
            
            SetOutput("out", y);
        }
    }
}
