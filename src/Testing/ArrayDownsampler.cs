/*
 * Averages consecutive groups of DownsampleFactor scalar samples along the chosen dimension of an
 * input array, so the output's length in that dimension is the input's length divided by the
 * factor. Execute recomputes only when a setter has flagged a change, when the input port reports
 * different data, or when no result exists yet. Otherwise it resends the cached array. Output
 * cells are visited in order by increaseCoordinate, which advances an index vector like an
 * odometer and reports progress.
 */
using System;
using System.ComponentModel;

using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Testing
{
  /// <summary>
  /// Downsamples an FennoniaArray using simple mean over given number of input samples to generate one output sample
  /// </summary>
  [PortInfo("Input array", "FennoniaArray of any kind of data and any dimension to be downsampled.")]
  [PortInfo("Output array", "FennoniaArray of downsampled input data.")]
  public class ArrayDownsampler : Module
  {
    #region Properties
    [Description("Integer value that sets the dimension to be downsampled.")]
    public int SelectedDimension
    { 
      get { return selectedDimension; } 
      set
      {
        // Only the lower bound is checked here. An index beyond the input's rank is rejected in
        // Execute, where the rank is known.
        if (value < 0)
          throw new FennoniaException(this, "Selected dimension cannot be lower than zero.");
        selectedDimension = value; 
        // Forces the next Execute to recompute even if the input is unchanged.
        paramChanged = true;
      }
    }
    [Description("Integer value that sets how many input samples will make one output sample")]
    public int DownsampleFactor
    {
      get { return downsampleFactor; }
      set
      {
        if (value < 1)
          throw new FennoniaException(this, "Downsample factor cannot be lower than 1.");
        downsampleFactor = value;
        paramChanged = true;
      }
    }
    #endregion

    #region Fields
    int selectedDimension;
    int downsampleFactor = 3;
    #endregion

    #region Private fields
    bool paramChanged = true;
    FennoniaArray output;
    #endregion

    #region Constructors
    /// <summary>
    /// Constructor
    /// </summary>
    public ArrayDownsampler()
    {
      AddInPort("Input array", typeof(FennoniaArray));
      AddOutPort("Output array", typeof(FennoniaArray));
    }
    #endregion

    #region Methods
    /// <summary>
    /// Increments the index at position and carries into lower positions when it reaches its
    /// length, so the last index varies fastest: with lengths [2,3], [0,2] becomes [1,0]. Index 0
    /// is never reset, so its reaching its length is what ends the loop in Execute. Progress is the
    /// fraction of index 0 done after each carry out of position 1.
    /// </summary>
    void increaseCoordinate(int[] coordinates, int[] dimensions, int position)
    {
      coordinates[position]++;
      if (coordinates[position] == dimensions[position])
      {
        if (position != 0)
        {
          coordinates[position] = 0;
          increaseCoordinate(coordinates, dimensions, position-1);
        }
        if (position == 1)
          ProgressInfo((float)coordinates[0]/dimensions[0]);
      }
    }


    /// <summary>
    /// Downsamples an FennoniaArray
    /// </summary>
    public override void Execute()
    {
      // Do anything only if the input data has changed
      if (paramChanged || !IsDataSame("Input array") || output == null)
      {
        FennoniaArray input = (FennoniaArray)GetInput("Input array");

        if (!input.ElemType.Equals(typeof(Scalar)))
        {
          throw new FennoniaException(this, "ArrayDownsampler is only applicable to Scalar arrays");
        }
        int[] dimension = input.Lengths;

        if (selectedDimension >= dimension.Length)
          throw new FennoniaException(this, "Selected downsample dimension is lower than number of dimensions of input FennoniaArray.");
        else
          // Calculate output FennoniaArray dimensions
          dimension[selectedDimension] /= downsampleFactor;
      
        // Allocate output FennoniaArray 
        output = new FennoniaArray(input.ElemType, dimension);

        int[] outCoordinates = new int[dimension.Length];
        int[] coordinates = new int[dimension.Length];
        while (outCoordinates[0] < dimension[0])
        {
          Scalar outdata = new Scalar(0);
            // make a copy (hopefully faster for more than 2D arrays)
            coordinates = (int[])outCoordinates.Clone();
            // Output index k reads inputs k*factor through k*factor+factor-1, so with factor 3,
            // output 2 averages inputs 6, 7 and 8.
            coordinates[selectedDimension] *= downsampleFactor;
            for (int win = 0; win < downsampleFactor; win ++)
            {
              outdata += (Scalar) input[coordinates];
              coordinates[selectedDimension] ++;
            }
          output[outCoordinates] = outdata / (Scalar)(float)downsampleFactor;
          increaseCoordinate(outCoordinates, output.Lengths, output.Lengths.Length-1);
        }

        // Copy the data to output port
        SetOutput("Output array", output);
        paramChanged = false;
      }

      // The input is the same, just copy the data
      else
      {
        SetOutput("Output array", output, true);
      }
    }
    #endregion
  }
}
