/*
 * Holds the renderer window settings as a value type. Most properties are plain field accessors;
 * two setters change their input. PathSaveto creates the directory and falls back to an empty
 * string on any failure, and Text replaces an empty string with "Renderer". DeepCopy builds a new
 * instance field by field.
 */
using System;
using System.IO;
using System.Drawing;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    public struct RendererParameters
    {

        #region Attributes
        private int saveTextureFPS;
        private bool pickerEnabled;
        private ScreenTarget screen;
        private StereoSceneRendererModule.Mode stereoMode;
        private string pathSaveto;
        private float eyeParalax;
        private int width;
        private int height;
        private string text;
        private Color backgroundColor;
        private bool useInternalCamera;
        private bool useInternalVirtualTrackball;
        #endregion

        #region Properties
        public int SavetextureFPS
        {
            set { saveTextureFPS = value; }
            get { return saveTextureFPS; }
        }

        public bool PickerEnabled
        {
            set { pickerEnabled = value; }
            get { return pickerEnabled; }
        }

        public ScreenTarget Screen
        {
            set { screen = value; }
            get { return screen; }
        }

        public StereoSceneRendererModule.Mode StereoMode
        {
            set { stereoMode = value; }
            get { return stereoMode; }
        }

        /// <summary>
        /// Creates the directory if it is missing. Any exception, including the one DirectoryInfo
        /// throws for a null or invalid path or a denied create, stores string.Empty instead of the
        /// value.
        /// </summary>
        public string PathSaveto
        {
            set { try
            {
                DirectoryInfo directory= new DirectoryInfo(value);
                if (!directory.Exists)
                    directory.Create();

                pathSaveto = value;
            }
            catch (Exception)
            {
                pathSaveto = string.Empty;
            }
             }
            get { return pathSaveto; }
        }

        public float EyeParalax
        {
            set { eyeParalax = value; }
            get { return eyeParalax; }
        }

        public int Width
        {
            set { width = value; }
            get { return width; }
        }

        public int Height
        {
            set { height = value; }
            get { return height; }
        }

        public string Text
        {
            // Only an empty string is replaced; null differs from string.Empty and is stored as
            // null.
            set { text = (value == string.Empty ? "Renderer" : value); }
            get { return text; }
        }

        public Color BackgroundColor {
            set { backgroundColor = value; }
            get { return backgroundColor; }
        }

        public bool UseInternalCamera {
            set { useInternalCamera = value; }
            get { return useInternalCamera; }
        }

        public bool UseInternalVirtualTrackball {
            set { useInternalVirtualTrackball = value; }
            get { return useInternalVirtualTrackball; }
        }

        #endregion

        /// <summary>
        /// Assigns all twelve fields directly, bypassing the setters. The copy therefore creates no
        /// directory and does no "Renderer" substitution, and carries any value held as is.
        /// </summary>
        public RendererParameters DeepCopy()
        {
            return new RendererParameters()
            {
                text = text,
                width = width,
                height = height,
                screen = screen,
                saveTextureFPS = saveTextureFPS,
                pickerEnabled = pickerEnabled,
                eyeParalax = eyeParalax,
                backgroundColor = backgroundColor,
                useInternalCamera = useInternalCamera,
                useInternalVirtualTrackball = useInternalVirtualTrackball,
                pathSaveto = pathSaveto,
                stereoMode = stereoMode
            };
        }

    }
}
