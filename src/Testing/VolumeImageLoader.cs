/*
 * Builds a 3D array from a numbered series of image files named from the prefix, the index and the
 * suffix. X and Y come from pixel coordinates, and the third dimension is each file's offset from
 * StartIndex. DataType selects which per-pixel value is stored: one colour channel, hue,
 * saturation or brightness as Scalars, or the full colour as ColorRGBA. Every property setter
 * raises paramsChanged. Execute reloads only when that flag is set, when AlwaysReload is on, or
 * when nothing has been loaded; otherwise it sends the previously built array again.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;

using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Testing
{
  /// <summary>
  /// Module for testing FennoniaArray data types in FENNONIA. This modules loads an image stack, either from file or from precomputed arrays.
  /// </summary>
  [PortInfo("VolumeArray", "A 3D FennoniaArray that contains the images where first two dimensions represent X and Y directions in the inputs, third being the index of the image")]
  public class VolumeImageLoader : Module
  {
    #region Properties
    /// <summary>
    /// A reload rebuilds the whole array, so leaving this off lets repeated runs reuse the cached
    /// result.
    /// </summary>
    [Description("Defines wether the data should be reloaded even when no filename generating parameteres are changed. Set to true if the data in the files may change between the runs of the map, otherwise set to false to speed the process up significantly.")]
    public bool AlwaysReload
    { get { return alwaysReload; } set { alwaysReload = value; paramsChanged = true; } }
    /// <summary>
    /// The index is concatenated as a plain integer, so with the defaults index 3 names file3.jpg,
    /// with no zero padding.
    /// </summary>
    [Description("Starting index for the <prefix><number><suffix> pattern. This index will be used.")]
    [Category("File name")]
    public int StartIndex
    { get { return startIndex; } set { startIndex = value; paramsChanged = true; } }
    /// <summary>
    /// Not checked against StartIndex here. Execute rejects an EndIndex below StartIndex, so the
    /// two can be set in either order.
    /// </summary>
    [Description("Ending index for the <prefix><number><suffix> pattern. This index will be used.")]
    [Category("File name")]
    public int EndIndex
    { get { return endIndex; } set { endIndex = value; paramsChanged = true; } }
    [Description("Filename prefix for the <prefix><number><suffix> pattern. Should also contain full path.")]
    [Category("File name")]
    public string Prefix
    { get { return prefix; } set { prefix = value; paramsChanged = true; } }
    [Description("Filename suffix for the <prefix><number><suffix> pattern. Should also contain file extension.")]
    [Category("File name")]
    public string Suffix
    { get { return suffix; } set { suffix = value; paramsChanged = true; } }
    [Description("Specifies data to be loaded. Use R, G or B for channel values, H S or V for Hue, Saturation or Brightness, or RGB for color triplet.")]
    [Category("Data Type")]
    public string DataType
    {
      get { return dataType; }
      set
      {
        // The comparison is exact and case-sensitive, so lowercase codes such as "r" are rejected.
        if (value != "R" && value != "G" && value != "B" && value != "H" && value != "S" && value != "V" && value != "RGB")
          throw new FennoniaException(this, "DataType must be one of following: R, G, B, H, S, V or RGB.");
        dataType = value;
        paramsChanged = true;
      }
    }
    #endregion

    #region Fields
    int startIndex;
    int endIndex = 10;
    bool alwaysReload;
    string prefix = "file";
    string suffix = ".jpg";
    string dataType = "V";
    #endregion

    #region Private fields
    /// <summary>
    /// Starts true so that the first Execute loads.
    /// </summary>
    bool paramsChanged = true;
    FennoniaArray output;
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public VolumeImageLoader()
    {
      AddOutPort("VolumeArray", typeof(FennoniaArray));
    }
    #endregion

    #region Methods
    /// <summary>
    /// Loads data from file and sends it to the port as output of the module
    /// </summary>
    public override void Execute()
    {
      // Reload only when required
      if (paramsChanged || alwaysReload || output == null)
      {
        // Check the limits
        if (endIndex < startIndex)
          throw new FennoniaException(this, "EndIndex cannot be lower than StartIndex!");

        // Load the very first image to setup the FennoniaArray
        Bitmap bmp = null;
        // The first image is opened only to read its width and height, which fix the array's first
        // two dimensions for the whole stack. It is disposed once the array is allocated.
        try { bmp = new Bitmap(prefix + startIndex + suffix); }
        catch (Exception ex) { throw new FennoniaException(this, "Loading of bitmap failed. Message:" + ex.Message); }

        // Create the output array, load, and copy the data into it
        switch (dataType)
        {
          // Scalar R
          case "R":
            // The third length counts both ends inclusive: StartIndex 0 and EndIndex 10 give 11
            // images.
            output = new FennoniaArray(typeof(Scalar), bmp.Width, bmp.Height, endIndex - startIndex + 1);
            bmp.Dispose();
            for (int i = startIndex; i <= endIndex; i++)
            {
              // Progress is reported before each image loads, so with 11 images the values run
              // from 0 to 10/11 and 1 is never reached.
              ProgressInfo((float)(i - startIndex) / (endIndex - startIndex + 1));

              // A failed load of any file aborts the run. At that point output already points at
              // the partly filled new array, and paramsChanged stays true, so the next Execute
              // starts over.
              try { bmp = new Bitmap(prefix + i + suffix); }
              catch (Exception ex) { throw new FennoniaException(this, "Loading of bitmap failed. Message:" + ex.Message); }

              // The array's size comes from the first image alone, while these loops use each
              // file's own width and height.
              for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                  output[x, y, i - startIndex] = new Scalar(bmp.GetPixel(x, y).R / 255.0);
              bmp.Dispose();
            }
          break;

          // Scalar G
          case "G":
            output = new FennoniaArray(typeof(Scalar), bmp.Width, bmp.Height, endIndex - startIndex + 1);
            bmp.Dispose();
            for (int i = startIndex; i <= endIndex; i++)
            {
              ProgressInfo((float)(i - startIndex) / (endIndex - startIndex + 1));

              try { bmp = new Bitmap(prefix + i + suffix); }
              catch (Exception ex) { throw new FennoniaException(this, "Loading of bitmap failed. Message:" + ex.Message); }

              for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                  output[x, y, i - startIndex] = new Scalar(bmp.GetPixel(x, y).G / 255.0);
              bmp.Dispose();
            }
          break;

          // Scalar B
          case "B":
            output = new FennoniaArray(typeof(Scalar), bmp.Width, bmp.Height, endIndex - startIndex + 1);
            bmp.Dispose();
            for (int i = startIndex; i <= endIndex; i++)
            {
              ProgressInfo((float)(i - startIndex) / (endIndex - startIndex + 1));

              try { bmp = new Bitmap(prefix + i + suffix); }
              catch (Exception ex) { throw new FennoniaException(this, "Loading of bitmap failed. Message:" + ex.Message); }

              for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                  output[x, y, i - startIndex] = new Scalar(bmp.GetPixel(x, y).B / 255.0);
              bmp.Dispose();
            }
          break;

          // Scalar H
          case "H":
            output = new FennoniaArray(typeof(Scalar), bmp.Width, bmp.Height, endIndex - startIndex + 1);
            bmp.Dispose();
            for (int i = startIndex; i <= endIndex; i++)
            {
              ProgressInfo((float)(i - startIndex) / (endIndex - startIndex + 1));

              try { bmp = new Bitmap(prefix + i + suffix); }
              catch (Exception ex) { throw new FennoniaException(this, "Loading of bitmap failed. Message:" + ex.Message); }

              for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                  output[x, y, i - startIndex] = new Scalar(bmp.GetPixel(x, y).GetHue());
              bmp.Dispose();
            }
          break;

          // Scalar S
          case "S":
            output = new FennoniaArray(typeof(Scalar), bmp.Width, bmp.Height, endIndex - startIndex + 1);
            bmp.Dispose();
            for (int i = startIndex; i <= endIndex; i++)
            {
              ProgressInfo((float)(i - startIndex) / (endIndex - startIndex + 1));

              try { bmp = new Bitmap(prefix + i + suffix); }
              catch (Exception ex) { throw new FennoniaException(this, "Loading of bitmap failed. Message:" + ex.Message); }

              for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                  output[x, y, i - startIndex] = new Scalar(bmp.GetPixel(x, y).GetSaturation());
              bmp.Dispose();
            }
          break;

          // Scalar V
          case "V":
            output = new FennoniaArray(typeof(Scalar), bmp.Width, bmp.Height, endIndex - startIndex + 1);
            bmp.Dispose();
            for (int i = startIndex; i <= endIndex;  i++)
            {
              ProgressInfo((float)(i - startIndex) / (endIndex - startIndex + 1));

              try { bmp = new Bitmap(prefix + i + suffix); }
              catch (Exception ex) { throw new FennoniaException(this, "Loading of bitmap failed. Message:" + ex.Message); }

              for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                  output[x, y, i - startIndex] = new Scalar(bmp.GetPixel(x, y).GetBrightness());
              bmp.Dispose();
            }
          break;

          // Color
          case "RGB":
            // The element type becomes ColorRGBA only in this case, so ArrayDownsampler, which
            // accepts only Scalar arrays, cannot take this output.
            output = new FennoniaArray(typeof(ColorRGBA), bmp.Width, bmp.Height, endIndex - startIndex + 1);
            bmp.Dispose();
            for (int i = startIndex; i <= endIndex; i++)
            {
              ProgressInfo((float)(i - startIndex) / (endIndex - startIndex + 1));

              try { bmp = new Bitmap(prefix + i + suffix); }
              catch (Exception ex) { throw new FennoniaException(this, "Loading of bitmap failed. Message:" + ex.Message); }

              for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                {
                  Color c = bmp.GetPixel(x, y);
                  // Raw 0 to 255 byte values and the alpha channel are passed through without
                  // scaling.
                  output[x, y, i - startIndex] = new ColorRGBA(c.R, c.G, c.B, c.A);
                }
              bmp.Dispose();
            }
          break;
        }

        // Copies the data to output port
        SetOutput("VolumeArray", output);
        paramsChanged = false;
      }

      // No loading is required - just copy the data
      else
        SetOutput("VolumeArray", output, true);
    }
    #endregion
  }
}
