using System;
using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;

using Jaldefen.Fennonia.UnstrGridRendering.Legend;
using System.Drawing;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// Source module that has only an output port and no inputs.
    /// </summary>
    [PortInfo("ColorFunction", "MappingFunction", Info = "provides color table")]
    [ModuleInfo(Name = "John Smith", Desc = "module which encapsulates color mapping function")]

    class ColorMappingFunctionModule : Module
    {
        #region Attributes
        /* Class generated on one certain event have to be declared globally 
         * for being safely accessible from another methods
         */
        ColorMappingFunction mappingFunction;
        #endregion

        #region Properties
        [Category("Color settings")]
        [Description("")]
        public FunctionEnum MappingFunctions
        {
            set {
                mappingFunction.Functions = value;
            }
            get {
                return mappingFunction.Functions;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Constructor
        /// </summary>
        public ColorMappingFunctionModule()
        {
            // This port name must match the PortInfo attribute and the SetOutput key.
            AddOutPort("ColorFunction", typeof(ColorMappingFunction));
            mappingFunction = new ColorMappingFunction();
        }

        /// <summary>
        /// This method is called when some input port occurs new data. Output have to computed during
        /// the execution.
        /// </summary>
        public override void Execute()
        {
            // Publishes the current function. No input is read.
            SetOutput("ColorFunction", mappingFunction);
        }

        /// <summary>
        /// The method have to store the module state into xml tree.
        /// </summary>
        /// <param name="config">xml tree</param>
        public override void WriteConfig(System.Xml.XmlElement config)
        {
            System.Xml.XmlElement properties = config.OwnerDocument.CreateElement("Properties");
            System.Xml.XmlElement funcs = config.OwnerDocument.CreateElement("functions");
            // The enum member name is written and later parsed back by ReadConfig. Renaming a
            // FunctionEnum member makes Enum.Parse throw ArgumentException on older configs.
            funcs.SetAttribute("type", mappingFunction.Functions.GetType().FullName);
            funcs.InnerText = mappingFunction.Functions.ToString();
            properties.AppendChild(funcs);
            config.AppendChild(properties);
        }

        /// <summary>
        /// Initialization from a xml tree.
        /// </summary>
        /// <param name="config">xml tree</param>
        public override void ReadConfig(System.Xml.XmlElement config)
        {
            // Unknown element names are ignored. A config without "functions" keeps the current
            // selection.
            foreach (System.Xml.XmlElement node in config.ChildNodes)
            {
                if (node.Name == "Properties")
                {
                    foreach (System.Xml.XmlElement childNode in node.ChildNodes)
                    {
                        switch (childNode.Name)
                        {
                            case "functions":
                                mappingFunction.Functions = (FunctionEnum)Enum.Parse(typeof(FunctionEnum), childNode.InnerText);
                                break;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
