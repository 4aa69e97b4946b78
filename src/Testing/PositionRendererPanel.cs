/*
 * A window that draws the owning PositionRenderer's two positions as small circles, blue for pos1
 * and red for pos2, on axes that cross at the centre of the window.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Testing {
	public class PositionRendererPanel : System.Windows.Forms.Form{
		private System.ComponentModel.IContainer components;
		private PositionRenderer module;
				
        public PositionRendererPanel(PositionRenderer module) {
            InitializeComponent();
            this.module = module;
        }
        
		protected override void Dispose( bool disposing ){
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code

		private void InitializeComponent(){
				this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
				this.ClientSize = new System.Drawing.Size(292, 266);
				this.Name = "PositionRendererPanel";
				this.Text = "Position Renderer Window";
				this.Resize += new System.EventHandler(this.PositionRendererPanel_Resize);
			}
		#endregion

		protected override void OnPaint(PaintEventArgs e) {
			Size clientSize = ClientSize;
			int halfWidth = clientSize.Width / 2;
			int halfHeight = ClientSize.Height / 2;
			int x,y;
			// Maps [-1, 1] on each axis to the client area, with Y pointing up. At the starting
			// 292x266 size, (0.5, 0.5) lands at x = 73+146 = 219 and y = (int)(133-66.5) = 66.
			x = (int)(module.pos1.X * halfWidth + halfWidth);
			y = (int)(halfHeight - module.pos1.Y * halfHeight);
			Graphics gr = e.Graphics;
			gr.DrawLine(Pens.Black, 0, halfHeight, 2 * halfWidth, halfHeight);
			gr.DrawLine(Pens.Black, halfWidth, 0, halfWidth, 2 * halfHeight);			

			// The offsets of 5 centre a 10-pixel circle on the point.
			gr.DrawEllipse(Pens.Blue, x - 5, y - 5, 10, 10);
			x = (int)(module.pos2.X * halfWidth + halfWidth);
			y = (int)(halfHeight - module.pos2.Y * halfHeight);
			gr.DrawEllipse(Pens.Red, x - 5, y - 5, 10, 10);
			base.OnPaint(e);
			
		}

		private void PositionRendererPanel_Resize(object sender, System.EventArgs e) {
			// The window repaints on resize because the coordinate mapping depends on the client
			// size.
			this.Invalidate();
		}
	}
}
