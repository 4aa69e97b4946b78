using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Examples
{
    /// <summary>
    /// Generates 2D graph from input scalar value. Sample module
    /// demonstrating min and max ports, bubbling and bubble cycle found.
    /// </summary>
    [PortInfo("Sample number", "Output indepenedent variable.")]
    [PortInfo("y", "Input dependent variable.")]
    [PortInfo("graph", "Output generated graph.")]
    public class GenerateGraph : Module
    {
        private int numSamps = 100;

        public GenerateGraph()
        {
            AddOutPort("graph", typeof(VectorND));
            AddOutPort("Sample number", typeof(Integer), false);
            AddInPort("y", typeof(Scalar), true, false);
        }

        /// <summary>
        /// Gets or sets number of samples.
        /// </summary>
        [System.ComponentModel.Description("Number of asked samples.")]
        public int NumSamps
        {
            get { return numSamps; }
            set {
                // Rejects values below 1, so Execute always fills at least one sample.
                if (value < 1) throw new FennoniaException(this,
                "Number of samples must be positive.");
                else numSamps = value; }
        }

        // Module execute
        public override void Execute()
        {
            VectorND output = new VectorND(new double[numSamps]);
            Integer samp = new Integer();
            for (int i = 0; i < numSamps; i++)
            {
                samp.Value = i;
                // Sample number must be set before y is pulled, because y is pulled again for each
                // sample. The same Integer instance is reused on every pass.
                SetOutput("Sample number", samp);
                UpdateInput("y");

                Scalar data = (Scalar)GetInput("y");
                output[i] = data.Value;
            }
            
            
            SetOutput("graph", output);
        }
    }
}
