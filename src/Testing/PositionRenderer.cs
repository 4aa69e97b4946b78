/*
 * Keeps the latest two input positions for PositionRendererPanel to draw, and asks the panel to
 * repaint after each step.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Testing {
    // BEGIN MODULE
	[Description("XY position renderer.")]
	[PortInfo("pos1", "Position 1.")]
	[PortInfo("pos2", "Position 2.")]
	public class PositionRenderer : Module {
		internal Vector2D pos1, pos2;
		PositionRendererPanel panel;
		/// <summary>
		/// This flag is set on the simulation thread and cleared on the UI thread, so at most one
		/// Refresh is queued at a time. Volatile lets each thread see the other's write.
		/// </summary>
		volatile bool refreshPending;

		public PositionRenderer() {
			SimulationStarted += SimStart;
			SimulationEnding += SimEnd;
			
			AddInPort("pos1", typeof(Vector2D));
			AddInPort("pos2", typeof(Vector2D));
			panel = new PositionRendererPanel(this);
		}

		public override void Execute() {
			pos1 = (Vector2D)GetInput("pos1");
			pos2 = (Vector2D)GetInput("pos2");
			if(! panel.IsDisposed && ! refreshPending) {
				refreshPending = true;
				// The flag is cleared before painting, so a step that arrives mid-paint can queue
				// the next refresh.
				panel.BeginInvoke(new MethodInvoker(delegate { refreshPending = false; panel.Refresh(); }));
			}
		}
		
		public void SimStart(object source) {
			if ( panel.IsDisposed ) panel = new PositionRendererPanel(this);
			panel.Show();
			}
		
		public void SimEnd(object source) { panel.Dispose(); }
	}
    // END MODULE
}
