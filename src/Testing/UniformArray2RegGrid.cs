/*
 * Wraps a 2D uniform array as a cell attribute of a regular grid with the same width and height.
 * The grid is rebuilt only when needed, and the cached grid is reused otherwise.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Testing {
    // BEGIN MODULE
    public class UniformArray2RegGrid : Module {
        private RegGrid2D output = null;
        private string attrName = "values";
        /// <summary>
        /// This starts true so that the first Execute builds the grid. Setting AttrName also sets
        /// it, so a rename takes effect on the next Execute.
        /// </summary>
        private bool paramsChanged = true;

        public string AttrName {
            get { return attrName; }
            set {
                if (value != "") {
                    this.attrName = value;
                    paramsChanged = true;
                } else
                    throw new FennoniaException(this, "Output attribute name cannot be an empty string.");
            }
        }


        public UniformArray2RegGrid() {
            AddInPort("Input array", typeof(UniformDataArray2D));
            AddOutPort("Output grid", typeof(RegGrid2D));
        }


        public override void Execute() {
            // The grid is rebuilt when IsDataSame reports a change, when no grid is cached, or
            // when the attribute name has changed. Otherwise the cached grid is sent again.
            if (!IsDataSame("Input array") || output == null || paramsChanged) {
                UniformDataArray2D inputArray = (UniformDataArray2D)GetInput("Input array");
                output = new RegGrid2D(inputArray.Width, inputArray.Height);
                output.AddCellAttrs(attrName, inputArray);

                SetOutput("Output grid", output);

                paramsChanged = false;
            } else
                SetOutput("Output grid", output, true);
        }
    }
}
