/*
 * Passes each step's pendulum position to a PendulumPanel window, which is shown at simulation
 * start and disposed at its end.
 */
using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Testing {
    // BEGIN MODULE
    public class Pendulum : Module {
        private PendulumPanel panel;
        internal double pendulumPosition;

        public Pendulum() {
            SimulationStarted += SimStart;
            SimulationEnding += SimEnd;
            
            AddInPort("pendulumPosition", typeof(Scalar));
            panel = new PendulumPanel(this);
        }

        public override void Execute() {
            pendulumPosition = ((Scalar)GetInput("pendulumPosition")).Value;
            // BeginInvoke queues the Refresh on the panel's UI thread without blocking the
            // simulation.
            if(! panel.IsDisposed)
                panel.BeginInvoke(new System.Windows.Forms.MethodInvoker(panel.Refresh));
            // Each step pauses for 25 ms, which caps the simulation near 40 steps per second.
            System.Threading.Thread.Sleep(25);
        }

        public void SimStart(object source) {
            // SimEnd disposes the panel, so a later run needs a fresh one.
            if(panel.IsDisposed)
                panel = new PendulumPanel(this);
                
            panel.Show();
        }

        public void SimEnd(object source) {
            panel.Dispose();
            Console.WriteLine("Pendulum: simulation finished.");
        }
    }
    // END MODULE
}
