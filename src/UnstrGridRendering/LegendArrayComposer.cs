/*
 * Wraps the one legend that arrives on inLegend in a one-element UniformDataArray of BaseLegend
 * and sends it out on outLegendArray. A module that takes an array of legends can then be fed a
 * single legend.
 */
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.UnstrGridRendering.Legend;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// Puts a legend into the array of legends that the renderer draws (its inLegendArray).
    /// </summary>
    [ModuleInfo("Fennonia", "Puts a legend into the array of legends that SceneRendererModule draws.")]
    [PortInfo("inLegend", "Legend to render.")]
    [PortInfo("outLegendArray", "Array of legends for the renderer's inLegendArray.")]
    public class LegendArrayComposer : Module
    {
        public LegendArrayComposer()
        {
            AddInPort("inLegend", typeof(BaseLegend));
            AddOutPort("outLegendArray", typeof(UniformDataArray));
        }

        public override void Execute()
        {
            UniformDataArray legends = new UniformDataArray(typeof(BaseLegend), 1);
            legends[0] = GetInput("inLegend");
            // A new one-element array is built on every Execute. The IsAllDataSame flag is passed
            // along with it and tells downstream modules whether to treat it as new data.
            SetOutput("outLegendArray", legends, IsAllDataSame());
        }
    }
}
