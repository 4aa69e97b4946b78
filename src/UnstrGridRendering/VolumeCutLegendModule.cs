/*
 * A pipeline module that produces a color-scale legend. It keeps a location and size editable as
 * properties. Each Execute builds a new VolumeCutLegend from them and the mapping function on the
 * input port, draws it into its bitmap and publishes it on outLegend. Property changes therefore
 * show only at the next Execute. WriteConfig and ReadConfig store and restore the four integers as
 * XML.
 */
using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

using Jaldefen.Fennonia.UnstrGridRendering.Legend;
using System.Drawing;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// The port names in these attributes are the ones the constructor registers; the out port is
    /// typed as BaseLegend.
    /// </summary>
    [ModuleInfo(Name = "John Smith", Desc = "Legend displaying color table used for volume cut")]
    [PortInfo("outLegend", "TransferTable.NonOrientedRegularGridColors", Info = "Legend to render.")]
    [PortInfo("inColorMappingFunction", "MappingFunction", Info = "Class with value to color converting mehods")]

    class VolumeCutLegendModule: Module
    {
        #region Attributes
        /* Classes generated on one certain event have to be declared globally 
         * for being safely accessible from another methods
         */

        VolumeCutLegend legend;
        #endregion

        #region Properties

        /// <summary>
        /// Dimensions in pixels
        /// </summary>
        private Point _location;
        /// <summary>
        /// Default 80×100. It is fixed into the legend bitmap when the legend is built, not when
        /// this property is set.
        /// </summary>
        private Size _size;

        [Category("Legend")]
        [Description("Legend size in pixels")]
        public Size LegendSize
        {
            set { _size = value; }
            get { return _size; }
        }

        [Description("Top left corner location")]
        [Category("Legend")]
        public Point LegendLocation
        {
            set { _location = value; }
            get { return _location; }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Constructor
        /// </summary>
        public VolumeCutLegendModule()
        {
            AddOutPort("outLegend", typeof(Jaldefen.Fennonia.UnstrGridRendering.Legend.BaseLegend));
            AddInPort("inColorMappingFunction", typeof(ColorMappingFunction));
            // The same values ReadConfig passes as the second argument for each setting.
            _location = new Point(5, 5);
            _size = new Size(80, 100);
        }

        /// <summary>
        /// This method is called when some inout port occurs new data. Output have to computed during
        /// the execution.
        /// </summary>
        public override void Execute()
        {
            // The bitmap size is fixed at construction, so building a new legend is what applies
            // LegendSize changes.
            legend = new VolumeCutLegend(_location, _size);
            // The function must be set before Draw, because the legend calls GetColor for each
            // row. For height 100, rows 10–89 get (80 − (y − 10)) / 80: row 10 gives 1.0 (Max) and
            // row 89 gives 0.0125.
            legend.MapFunction = (ColorMappingFunction)GetInput("inColorMappingFunction");
            legend.Draw();
            SetOutput("outLegend", legend, false);
        }

        /// <summary>
        /// The method have to store the module state into xml tree.
        /// </summary>
        /// <param name="config">xml tree</param>
        public override void WriteConfig(System.Xml.XmlElement config)
        {
            // Writes sizeX, sizeY, locationX and locationY under one Properties element, each with
            // a "type" attribute of System.Int32. The defaults give sizeX text "80".
            System.Xml.XmlElement properties = config.OwnerDocument.CreateElement("Properties");

            System.Xml.XmlElement sizeX = config.OwnerDocument.CreateElement("sizeX");
            sizeX.SetAttribute("type", _size.Width.GetType().FullName);
            sizeX.InnerText = _size.Width.ToString();
            properties.AppendChild(sizeX);

            System.Xml.XmlElement sizeY = config.OwnerDocument.CreateElement("sizeY");
            sizeY.SetAttribute("type", _size.Height.GetType().FullName);
            sizeY.InnerText = _size.Height.ToString();
            properties.AppendChild(sizeY);

            System.Xml.XmlElement locationX = config.OwnerDocument.CreateElement("locationX");
            locationX.SetAttribute("type", _location.X.GetType().FullName);
            locationX.InnerText = _location.X.ToString();
            properties.AppendChild(locationX);

            System.Xml.XmlElement locationY = config.OwnerDocument.CreateElement("locationY");
            locationY.SetAttribute("type", _location.Y.GetType().FullName);
            locationY.InnerText = _location.Y.ToString();
            properties.AppendChild(locationY);

            config.AppendChild(properties);
        }

        /// <summary>
        /// Initialization from a xml tree.
        /// </summary>
        /// <param name="config">xml tree</param>
        public override void ReadConfig(System.Xml.XmlElement config)
        {
            // Each child is cast to XmlElement by the foreach. Only Properties and the four names
            // below are read, and missing entries keep their current values.
            foreach (System.Xml.XmlElement node in config.ChildNodes)
            {
                if (node.Name == "Properties")
                {
                    foreach (System.Xml.XmlElement childNode in node.ChildNodes)
                    {
                        switch (childNode.Name)
                        {
                            case "sizeX":
                                _size.Width = FromString.GetInt(childNode.InnerText, 80);
                                break;
                            case "sizeY":
                                _size.Height = FromString.GetInt(childNode.InnerText, 100);
                                break;
                            case "locationX":
                                _location.X = FromString.GetInt(childNode.InnerText, 5);
                                break;
                            case "locationY":
                                _location.Y = FromString.GetInt(childNode.InnerText, 5);
                                break;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
