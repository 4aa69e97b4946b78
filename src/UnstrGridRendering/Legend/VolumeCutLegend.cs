using System.Drawing;
using Microsoft.DirectX.Direct3D;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.UnstrGridRendering.Legend
{
    using Graphics = System.Drawing.Graphics;
    using Font = System.Drawing.Font;

    class VolumeCutLegend : BaseLegend
    {

        #region Properties
        private ColorMappingFunction mapfce;
        #endregion

        #region Methods

        internal ColorMappingFunction MapFunction
        {
            get { return mapfce; }
            set { mapfce = value; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="location">location of the upper left corner in screen coordinates</param>
        /// <param name="size">size in pixel</param>
        public VolumeCutLegend(Point location, Size size)
            : base(new Rectangle(location,size))
        {
    
        }

        /// <summary>
        /// Drawing of the color scale. Every row of the legend has one specific color
        /// </summary>
        /// <param name="g">Access to the bitmap</param>
        protected override void Draw(Graphics g)
        {
            Pen p = new Pen(Color.Black);
            // A one-pixel black frame; the white fill covers only its inside.
            g.DrawRectangle(p, new Rectangle(0, 0, _rect.Width - 1, _rect.Height - 1)); 
            p.Dispose();
            g.FillRectangle(Brushes.White, new Rectangle(1, 1, _rect.Width-2, _rect.Height-2));
            p.Dispose();
           
            p = new Pen(Color.Black);
            int y;

            // MapFunction must be set before drawing. Row y gets (H-20-(y-10))/(H-20), so the top
            // row gets 1 and values fall toward the bottom, matching the Max and Min labels.
            // Example with H = 120: y = 10 gives 1 and y = 109 gives 0.01. With H ≤ 20 no rows are
            // drawn.
            for( y = 10; y < (_rect.Height-10); y++){
                p = new Pen(mapfce.GetColor(( (float) (_rect.Height-20 - (y-10)))/(_rect.Height - 20)));
                // The lines start at x = 35 to leave room for the labels on the left.
                g.DrawLine(p, new Point(35, y), new Point(_rect.Width-10, y));
            }
            Font f=new Font("Arial", 8);
            g.DrawString("Max", f, Brushes.Black, new PointF(7, 12));
            g.DrawString("Min", f, Brushes.Black, new PointF(7, _rect.Height - 26));
            p.Dispose();
            f.Dispose();
        }
        #endregion
    }
}
