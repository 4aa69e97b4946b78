/*
 * Turns position and velocity into a damped spring acceleration.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Testing {
    // BEGIN MODULE
    public class Oscilation : Module {
        private Scalar a;

        public Oscilation() {
            AddInPort("x", typeof(Scalar));
            AddInPort("v", typeof(Scalar));
            AddOutPort("a", typeof(Scalar));
        }

        public override void Execute() {
            double x = ((Scalar)GetInput("x")).Value;
            double v = ((Scalar)GetInput("v")).Value;

            // The spring constant is 0.05 and the damping is 0.09; for x = 1 and v = 0 this gives
            // a = -0.05.
            a.Value = -0.05 * x - 0.09 * v;

            SetOutput("a", a);
        }
    }
}
