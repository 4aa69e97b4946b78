/*
 * Convolves an RGBA image grid with a square numeric mask. Execute reads both inputs, builds a
 * same-sized output grid with a ColorRGBA cell attribute, fills each cell with the mask-weighted
 * sum of nearby red, green and blue values, then publishes it on Result.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

namespace Examples
{
    [PortInfo("Result", "Resulting image.")]
    [PortInfo("Mask", "Input convolution mask.")]
    [PortInfo("Image", "An image, with which a convolution going to be performed.")]
    public class Convolution : Module
    {
        public Convolution()
            : base()
        {
            // Port names here must match the strings passed to GetInput and SetOutput in Execute.
            AddInPort("Mask", typeof(UniformDataArray2D));
            AddInPort("Image", typeof(RegGrid2D));
            AddOutPort("Result", typeof(RegGrid2D));
        }

        public override void Execute()
        {
            UniformDataArray2D mask = (UniformDataArray2D)GetInput("Mask");
            RegGrid2D inIm = (RegGrid2D)GetInput("Image");

            RegGrid2D outIm = new RegGrid2D(inIm.Width, inIm.Height);

            UniformDataArray2D inImAttrs = inIm.GetCellAttrs(typeof(ColorRGBA).Name);
            UniformDataArray2D outImAttrs = new UniformDataArray2D(typeof(ColorRGBA), inIm.Width, inIm.Height);
            outIm.AddCellAttrs(typeof(ColorRGBA).Name, outImAttrs);

            // An odd, square mask has a single centre cell: 3x3 or 5x5 passes, while 4x4 or 3x5
            // throws.
            if ((mask.Width != mask.Height) || (mask.Width % 2 != 1))
            {
                throw new FennoniaException(this, "Incorrect mask format.");
            }

            // For a 3-wide mask radius is 1, so mask cell (0,0) lines up with image pixel (x-1,
            // y-1).
            int radius = mask.Width / 2;
            for (int x = 0; x < inIm.Width; x++)
            {
                for (int y = 0; y < inIm.Height; y++)
                {
                    float r = 0, g = 0, b = 0;
                    for (int xm = 0; xm < mask.Width; xm++)
                    {
                        for (int ym = 0; ym < mask.Height; ym++)
                        {
                            int px = x + xm - radius;
                            int py = y + ym - radius;
                            // Out-of-range neighbours add nothing, so edge pixels sum fewer terms:
                            // at x=0 with radius 1, mask column 0 is skipped.
                            if ((px>=0) && (px<inIm.Width) && (py>=0) && (py<inIm.Height))     // apply only in current grid
                            {
                                ColorRGBA c = (ColorRGBA)inImAttrs[px, py];
                                float s = (float)(Scalar)mask[xm, ym];
                                r += c.RedF * s;
                                g += c.GreenF * s;
                                b += c.BlueF * s;
                            }
                        }
                    }
                    outImAttrs[x, y] = new ColorRGBA(r, g, b);
                }
            }

            SetOutput("Result", outIm);
        }
    }
}
