/*
 * Window that draws a pendulum bob image hanging from a fixed bar, placing the bob vertically
 * according to the position value of the Pendulum passed to the constructor.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Testing
{
	/// <summary>
	/// Summary description for PendulumPanel.
	/// </summary>
	public class PendulumPanel : System.Windows.Forms.Form
	{
		private System.ComponentModel.Container components = null;
		private Pendulum pendulum;
		private Bitmap stone = null;

		public PendulumPanel(Pendulum pendulum)
		{
			InitializeComponent();
			this.pendulum = pendulum;

      stone = new Bitmap(GetType(), "stone.bmp");
		  SetStyle(ControlStyles.UserPaint |
        ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer,
        true);
    }

    protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
		  AutoScaleBaseSize = new Size(5, 13);
		  BackColor = Color.White;
		  ClientSize = new Size(264, 494);
		  Name = "PendulumPanel";
		  Text = "PendulumPanel";
		}

    protected override void OnPaint(PaintEventArgs e)
    {
      int x, y, pX, pY, r;

		  Graphics g = e.Graphics;
      Size size = ClientSize;

      x = size.Width/2;
		  y = size.Height/2;

		  pX = x;
      // Position 0 puts the bob at mid-height, and each unit moves it a third of the half-height.
      // With a 494-pixel client area, position 1 lands about 82 pixels lower.
      pY = (int)(pendulum.pendulumPosition*y/3 + y);
      r = 32;
      g.DrawImage(stone, pX - r/2, pY - r/2, r, r);

      g.DrawLine(Pens.Black, pX, pY - 13, x, 30 );
      g.DrawLine(Pens.Black, x-60, 30, x+60, 30 );
    }
	}
}
