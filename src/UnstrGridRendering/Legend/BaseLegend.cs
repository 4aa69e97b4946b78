using System;
using System.Drawing;
using System.Drawing.Imaging;
using Jaldefen.Fennonia.Core;
using Microsoft.DirectX.Direct3D;

namespace Jaldefen.Fennonia.UnstrGridRendering.Legend
{
    using Graphics = System.Drawing.Graphics;

    /// <summary>
    /// Base class for all legend.
    /// </summary>
    public abstract class BaseLegend : DataObject
    {
        /// <summary>
        /// Access to the current bitmap
        /// </summary>
        protected Bitmap _bitmap;

        /// <summary>
        /// Dimensions od rectangle in window coordinates
        /// </summary>
        protected Rectangle _rect;

        /// <summary>
        /// Graphics object for drawing on bitmap
        /// </summary>
        protected Graphics _bmpGraphics;

        /// <summary>
        /// This method must draw the legend into the bitmap.
        /// </summary>
        /// <param name="g">Graphics object for access to the image</param>
        protected abstract void Draw(Graphics g);

        /// <summary>
        /// Location of the upper left corner of the legend.
        /// </summary>
        public Point LegendLocation
        {
            set { _rect.Location = value; }
            get { return _rect.Location; }
        }

        /// <summary>
        /// Size in pixels
        /// </summary>
        public Size LegendSize
        {
            set { _rect.Size = value; }
            get { return _rect.Size; }
        }

        /// <summary>
        /// Access to the bitmap
        /// </summary>
        public Bitmap Bitmap { get { return _bitmap; } }

        /// <summary>
        /// Access to the legend dimensions in window coordinates
        /// </summary>
        public Rectangle Rectangle {get { return _rect; } }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rect">Dimensions od rectangle in window coordinates</param>
        public BaseLegend(Rectangle rect)
        {
            _rect = rect;
            // The bitmap is sized once from the constructor rectangle. Setting LegendSize later
            // changes only _rect, not the bitmap.
            _bitmap = new Bitmap(_rect.Width, _rect.Height, PixelFormat.Format32bppArgb);
            // This Graphics draws into _bitmap for the whole life of the legend and is released
            // with it in Dispose.
            _bmpGraphics = Graphics.FromImage(_bitmap);
        }

        /// <summary>
        /// A method called for making the bitmap with current configuration of the legend-
        /// </summary>
        public void Draw()
        {
            // Every call hands the same Graphics to the override, so earlier drawing stays on the
            // bitmap unless the override paints over every pixel.
            if (_bmpGraphics != null)
            {
                Draw(_bmpGraphics);
            }
        }

        /// <summary>
        /// Memory cleaning.
        /// </summary>
        public new void Dispose()
        {
            // This method is declared with new and so hides DataObject's Dispose: a call through a
            // DataObject reference does not release the bitmap. The Graphics is released first
            // because it draws into the bitmap.
            if (_bmpGraphics != null) { _bmpGraphics.Dispose(); }
            if (_bitmap != null) { _bitmap.Dispose(); }
        }

        #region Data Object Members

        /// <summary>
        /// This method have to perform consistency check of all the data, if necessary
        /// </summary>
        /// <returns>the result of the check</returns>
        public override bool CheckConsistence()
        {
            // There is no data of its own to check, so this always returns true.
            return true;
        }
        #endregion
    }
}
