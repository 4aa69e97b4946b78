/*
 * Supplies a 3x3 grid of Scalar values on its one output port, "Mask". The grid starts with 1 in
 * the centre cell and 0 in the other eight. WriteConfig and ReadConfig store the nine cells as XML
 * attributes named "pos" plus the row and column index. A read replaces the mask only when all
 * nine attributes are present and parse.
 */
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Core;
using System.Xml;

namespace Jaldefen.Fennonia.Testing {

    // BEGIN MODULE
    [PortInfo("Mask", "Konvoluční maska.")]
    public class ConvSource : Module {
        /// <summary>
        /// Execute sends this array as it is. ReadConfig swaps in a new instance instead of editing
        /// this one, so a loaded mask reaches the output on the next Execute.
        /// </summary>
        internal UniformDataArray2D mask = new UniformDataArray2D(
            typeof(Scalar),
            3,
            3
        );

        public ConvSource() {
            AddOutPort("Mask", typeof(UniformDataArray2D));
            mask[0, 0] = new Scalar(0d);
            mask[0, 1] = new Scalar(0d);
            mask[0, 2] = new Scalar(0d);
            mask[1, 0] = new Scalar(0d);
            // Only the centre cell is 1, so convolving with this default mask leaves each value
            // unchanged.
            mask[1, 1] = new Scalar(1d);
            mask[1, 2] = new Scalar(0d);
            mask[2, 0] = new Scalar(0d);
            mask[2, 1] = new Scalar(0d);
            mask[2, 2] = new Scalar(0d);
        }

        public override void Execute() {
            SetOutput("Mask", mask);
        }

        public override ModuleSetup InvokeSetup() {
            return new ConvSourceSetup(this);
        }

        // BEGIN CONFIG
        public override void WriteConfig(XmlElement config) {
            // Each attribute name is "pos" followed by the row and then the column, so mask[1, 2]
            // is stored as pos12. Values are written with Globals.nfi, the same format ReadConfig
            // parses with.
            config.SetAttribute("pos00", ((double)(Scalar)mask[0, 0]).ToString(Globals.nfi));
            config.SetAttribute("pos01", ((double)(Scalar)mask[0, 1]).ToString(Globals.nfi));
            config.SetAttribute("pos02", ((double)(Scalar)mask[0, 2]).ToString(Globals.nfi));
            config.SetAttribute("pos10", ((double)(Scalar)mask[1, 0]).ToString(Globals.nfi));
            config.SetAttribute("pos11", ((double)(Scalar)mask[1, 1]).ToString(Globals.nfi));
            config.SetAttribute("pos12", ((double)(Scalar)mask[1, 2]).ToString(Globals.nfi));
            config.SetAttribute("pos20", ((double)(Scalar)mask[2, 0]).ToString(Globals.nfi));
            config.SetAttribute("pos21", ((double)(Scalar)mask[2, 1]).ToString(Globals.nfi));
            config.SetAttribute("pos22", ((double)(Scalar)mask[2, 2]).ToString(Globals.nfi));
        }

        public override void ReadConfig(XmlElement config) {
            string attr;
            // Cells are parsed into this scratch array first. An early return on a missing or
            // empty attribute, or a FormatException from double.Parse, therefore leaves the
            // current mask untouched.
            UniformDataArray2D tmp = new UniformDataArray2D(typeof(Scalar), 3, 3);

            if (string.IsNullOrEmpty(attr = config.GetAttribute("pos00")))
                return;
            tmp[0, 0] = new Scalar(double.Parse(attr, Globals.nfi));
            if (string.IsNullOrEmpty(attr = config.GetAttribute("pos01")))
                return;
            tmp[0, 1] = new Scalar(double.Parse(attr, Globals.nfi));
            if (string.IsNullOrEmpty(attr = config.GetAttribute("pos02")))
                return;
            tmp[0, 2] = new Scalar(double.Parse(attr, Globals.nfi));
            if (string.IsNullOrEmpty(attr = config.GetAttribute("pos10")))
                return;
            tmp[1, 0] = new Scalar(double.Parse(attr, Globals.nfi));
            if (string.IsNullOrEmpty(attr = config.GetAttribute("pos11")))
                return;
            tmp[1, 1] = new Scalar(double.Parse(attr, Globals.nfi));
            if (string.IsNullOrEmpty(attr = config.GetAttribute("pos12")))
                return;
            tmp[1, 2] = new Scalar(double.Parse(attr, Globals.nfi));
            if (string.IsNullOrEmpty(attr = config.GetAttribute("pos20")))
                return;
            tmp[2, 0] = new Scalar(double.Parse(attr, Globals.nfi));
            if (string.IsNullOrEmpty(attr = config.GetAttribute("pos21")))
                return;
            tmp[2, 1] = new Scalar(double.Parse(attr, Globals.nfi));
            if (string.IsNullOrEmpty(attr = config.GetAttribute("pos22")))
                return;
            tmp[2, 2] = new Scalar(double.Parse(attr, Globals.nfi));

            // This line is reached only after all nine cells have parsed. If one attribute such as
            // pos21 is missing, the eight cells already read are discarded.
            mask = tmp;
        }
        // END CONFIG
    }
    // END MODULE
}
