/*
 * Collects legends, turns each legend's bitmap into a Direct3D texture, and draws the textures as
 * 2D sprites. Each legend sits in a LegendWrapper with its texture and an updated flag, kept in
 * one list whose order is also the drawing order. The back-buffer size is read when the composer
 * is built and again on device reset, and Render uses it to measure each legend's position from
 * the right edge of the window. The caller passes device lost and reset events through
 * OnDeviceLost and OnDeviceReset, and Dispose releases the textures.
 */
using System;
using System.Collections.Generic;
using Jaldefen.Fennonia.Visualization;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using System.Drawing.Imaging;

namespace Jaldefen.Fennonia.UnstrGridRendering.Legend
{
    public class LegendComposer : IDisposable
    {
        #region Attributes

        /// <summary>
        /// Opaque white is the sprite tint, which leaves texel colors unchanged, so each legend
        /// appears in its bitmap's own colors.
        /// </summary>
        private static Color COLOR = Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF);

        List<LegendWrapper> dataList;
        /// <summary>
        /// Starts false and gates Update; Update rebuilds no texture while it is false.
        /// </summary>
        bool anyChange;
        Device device;
        /// <summary>
        /// Back-buffer size in pixels, used by Render to mirror legend X positions.
        /// </summary>
        Size currWndSize;
        PointF mult;
        #endregion

        #region Properties
       
        #endregion

        #region Methods

        public LegendComposer(Device device)
        {
            this.device = device;
            // Reads back buffer 0 only for its dimensions, then disposes the surface reference
            // right away.
            Microsoft.DirectX.Direct3D.Surface bb = device.GetBackBuffer(0, 0, BackBufferType.Mono);
            currWndSize = new Size(bb.Description.Width, bb.Description.Height);
            bb.Dispose();
            mult = new PointF(1, 1);
            dataList = new List<LegendWrapper>();
            anyChange = false;
        }

        public void Add(BaseLegend bLegend)
        {
            Insert(bLegend);
        }

        /// <summary>
        /// A null array is ignored. Each element goes through Insert, whose false result is
        /// discarded, so legends without a bitmap or texture are silently dropped.
        /// </summary>
        public void Add(UniformDataArray legends)
        {
            if (legends != null)
            {

                foreach (BaseLegend bl in legends)
                {
                    Insert(bl);
                }
            }
        }

        public void Update(Device device)
        {
            if (anyChange)
            {
                foreach (LegendWrapper lw in dataList)
                {
                    if (lw.dataUpdated )
                    {
                        ReCreateDefTexture(lw);
                    }
                }
            }
        }

        /// <summary>
        /// x = window width − Left − legend width. For example, an 800-pixel back buffer and a
        /// legend at Left 5, Width 80 give x = 715, so Left acts as a margin from the right edge.
        /// Rectangle.Empty as the source draws the whole texture.
        /// </summary>
        public void Render(Sprite sprite)
        {
            if (dataList.Count == 0) { return; }
            foreach (LegendWrapper lw in dataList)
            {
                System.Drawing.Rectangle r = lw.legend.Rectangle;
                System.Drawing.Point p = new Point(currWndSize.Width - r.Left - r.Width, r.Top);
                sprite.Draw2D(lw.defMemTexture,
                               Rectangle.Empty,
                               r.Size,
                               p,
                               COLOR);
            }

        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Pairs a legend with its texture; dataUpdated starts true for every new wrapper.
        /// </summary>
        class LegendWrapper
        {
            public bool dataUpdated;
            public BaseLegend legend;
            public Texture defMemTexture;

            public LegendWrapper(BaseLegend l){
                this.legend = l;
                dataUpdated = true;
                defMemTexture = null;
            }

            public LegendWrapper(BaseLegend l, Texture t){
                this.legend = l;
                dataUpdated = true;
                defMemTexture = null;
            }

            /// <summary>
            /// Disposes the texture but keeps the reference; OnDeviceReset assigns a new texture
            /// afterwards.
            /// </summary>
            public void OnDeviceLost()
            {
                if ((defMemTexture != null) && (!defMemTexture.Disposed))
                {
                    defMemTexture.Dispose();
                }
            }

            public void Dispose()
            {
                legend = null;
                if (!defMemTexture.Disposed) defMemTexture.Dispose();
                defMemTexture = null;
            }
        }
        #endregion

        #region Create and Delete textures Methods
        /// <summary>
        /// Bitmap converter to Texture type in memory that is set as default.
        /// </summary>
        /// <param name="bLegend">legend whose bitmap is converted</param>
        /// <returns>boolean - true if ok, false if not</returns>
        private bool Insert(BaseLegend bLegend)
        {
            // A wrapper joins the list only once its texture is created, so every listed legend
            // had a texture when inserted.
            if (bLegend.Bitmap== null) { return false; }

            LegendWrapper lw = new LegendWrapper(bLegend);
            if (!CreateTexture(lw)) { return false; }
            dataList.Add(lw);

            return true;
        }

        private bool CreateTexture(LegendWrapper lw)
        {
            if (device != null)
            {
                System.Drawing.Size size = lw.legend.Rectangle.Size;
                if (size != null)
                {
                    try
                    {
                         lw.defMemTexture = new Texture(device,
                                                           lw.legend.Bitmap,
                                                           Usage.AutoGenerateMipMap,
                                                           Pool.Managed);
                        return true;
                    }
                    catch (Microsoft.DirectX.Direct3D.OutOfVideoMemoryException e)
                    {
                        Console.WriteLine(e);
                        return false;
                    }
                    catch (OutOfMemoryException e)
                    {
                        Console.WriteLine(e);
                        return false;
                    }
                    catch (InvalidCallException e)
                    {
                        Console.WriteLine(e);
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same texture creation as CreateTexture, but without exception handling, so failures
        /// reach the caller of Update or OnDeviceReset.
        /// </summary>
        private void ReCreateDefTexture(LegendWrapper lw)
        {
            if (device != null)
            {
                System.Drawing.Size size = lw.legend.Rectangle.Size;
                if (size != null)
                {
                    lw.defMemTexture = new Texture(device,
                                                       lw.legend.Bitmap,
                                                       Usage.AutoGenerateMipMap,
                                                       Pool.Managed);
                }
            }
        }
        #endregion

        #region Events handling
        public void OnDeviceLost(Device device)
        {
            foreach (LegendWrapper lw in dataList)
            {
                lw.OnDeviceLost();
            }
        }

        /// <summary>
        /// Rebuilds the texture of every wrapper, whatever its dataUpdated flag, after re-reading
        /// the back-buffer size.
        /// </summary>
        public void OnDeviceReset(Device device)
        {
            Microsoft.DirectX.Direct3D.Surface bb = device.GetBackBuffer(0, 0, BackBufferType.Mono);
            currWndSize.Width = bb.Description.Width;
            currWndSize.Height = bb.Description.Height;
            mult = new PointF(
                 ((float)(bb.Description.Width)) / ((float)(currWndSize.Width)),
                 ((float)(bb.Description.Height)) / ((float)(currWndSize.Height)));
            bb.Dispose();
            foreach (LegendWrapper lw in dataList)
            {
                ReCreateDefTexture(lw);
            }
        }

#endregion
        #region IDisposable Members

        /// <summary>
        /// Releases each wrapper's texture and legend reference; the list itself stays populated.
        /// </summary>
        public void Dispose()
        {
            if (dataList != null)
            {
                foreach (LegendWrapper lw in dataList)
                {
                    lw.Dispose();
                }
            }
        }

        void IDisposable.Dispose()
        {
            if (dataList != null)
            {
                foreach (LegendWrapper lw in dataList)
                {
                    lw.Dispose();
                }
            }
        }
#endregion
    }
}
