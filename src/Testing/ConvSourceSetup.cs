/*
 * Shows the values of the module's 3×3 mask in a grid of nine text boxes. When OK is clicked, it
 * reads all nine into a new mask, which replaces the module's mask only if every box holds a
 * number.
 */
using System.Drawing;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Testing {
    /// <summary>
    /// Setup dialog of <see cref="ConvSource"/>: the nine values of the 3×3 mask.
    /// </summary>
    public class ConvSourceSetup : ModuleSetup {
        private ConvSource module;
        private TextBox[,] boxes = new TextBox[3, 3];

        public ConvSourceSetup(ConvSource module) {
            this.module = module;
            Size = new Size(200, 110);
            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 3; y++) {
                    TextBox box = new TextBox();
                    // Column x and row y set the box's place; for example, box [2, 1] sits at
                    // (130, 40).
                    box.Bounds = new Rectangle(10 + 60 * x, 10 + 30 * y, 55, 20);
                    box.Text = ((double)(Scalar)module.mask[x, y]).ToString(Globals.nfi);
                    boxes[x, y] = box;
                    Controls.Add(box);
                }
        }

        /// <summary>Sets the mask from the boxes; keeps the dialog open while a box holds no number.</summary>
        public override bool OnOkClick() {
            UniformDataArray2D mask = new UniformDataArray2D(typeof(Scalar), 3, 3);
            double value;
            for (int x = 0; x < 3; x++)
                for (int y = 0; y < 3; y++) {
                    // The first box in column order that does not parse gets the focus. The module
                    // stays unchanged because the mask is only assigned after both loops.
                    if (!double.TryParse(boxes[x, y].Text, System.Globalization.NumberStyles.Float, Globals.nfi, out value)) {
                        boxes[x, y].Focus();
                        return false;
                    }
                    mask[x, y] = new Scalar(value);
                }
            module.mask = mask;
            return true;
        }
    }
}
