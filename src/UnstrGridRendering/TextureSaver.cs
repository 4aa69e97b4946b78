using System;
using Microsoft.DirectX.Direct3D;


namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// Classes represents a base for saving a render texture. - The class always will save the texture only
    /// if changed
    /// </summary>
    public class TextureSaver
    {
        bool renderTotexture;
        bool snapShot;
        long lastSaved;

        float frameLength;
        public int FrameRate
        {
            // For example, 25 gives 40 ms between saves. 0 gives infinity, so nothing is ever
            // saved; until this is set the interval is 0.
            set { frameLength = 1000.0f / value; }
        }

        public bool SnapShot
        {
            get { return snapShot; }
            set { snapShot = value; }
        }

        public bool RenderTotexture
        {
            get { return renderTotexture; }
            set { renderTotexture = value; }
        }

        /// <summary>
        /// Shared by all instances and reset to 0 by every constructor, so a new saver restarts the
        /// file numbering.
        /// </summary>
        static int id;

        /// <summary>
        /// Sets the defaults for the class
        /// </summary>
        public TextureSaver()
        {
            renderTotexture = false;
            snapShot = false;
            lastSaved = 0;
            id = 0;
        }

        /// <summary>
        /// Checks if the scene should be saved
        /// </summary>
        /// <returns>true if the scene should be saved</returns>
        public bool toSave()
        {
            return (renderTotexture || snapShot);
        }

        /// <summary>
        /// Saves surface to texture if it should be saved
        /// </summary>
        /// <param name="surface"> surface which should be saved</param>
        /// <param name="path"> path where save the texture</param>
        /// <param name="device">direcXt device</param>
        public void SaveToFile(Surface surface, string path, Device device)
        {
            if ((Environment.TickCount - lastSaved > frameLength))
            {
                id++;
                // Surface files get a three-digit counter, for example path + "007.png"; the
                // texture overload below does not pad the number.
                SurfaceLoader.Save(path + id.ToString("000") + ".png", ImageFileFormat.Png, surface);
                lastSaved = Environment.TickCount;

                // A snapshot is one write and is cleared after it; RenderTotexture keeps saving on
                // every interval.
                snapShot = false;
            }
        }

        /// <summary>
        /// Saves texture to file according to snap shot flag
        /// </summary>
        /// <param name="texture"> texture which should be saved</param>
        /// <param name="path"> path where save the texture</param>
        /// <param name="device">direcXt device</param>
        public void SaveToFile(Texture texture, string path, Device device)
        {
            if ((Environment.TickCount - lastSaved > frameLength))
            {
                id++;
                TextureLoader.Save(path + id + ".png",
                    ImageFileFormat.Png, texture);
                lastSaved = Environment.TickCount;

                snapShot = false;
            }
        }
    }
}
