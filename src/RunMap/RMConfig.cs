/*
 * Runtime configuration that forwards library search paths to an owned CoreConfig and supplies a
 * bare configSections element as its XML schema.
 */
using System.Xml;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.RunMap
{
	/// <summary>
	/// Parameters for Runtime.
	/// </summary>
	public class RMConfig : AbstractConfig
	{

        private const string XML_LIBPATHS = "lib-paths";


        CoreConfig coreConfig = new CoreConfig();

        protected override void Init()
        {
            coreConfig = new CoreConfig();
        }

		protected override XmlNode MakeXmlSchema()
		{
			XmlDocument xmlDoc = new XmlDataDocument();
			xmlDoc.LoadXml("<configSections></configSections>");
			return xmlDoc.DocumentElement;
		}
		/// <summary>
		/// Reads and writes go straight to coreConfig, so replacing it in Init drops any paths set
		/// before.
		/// </summary>
		internal string[] LibPaths
		{
            get
            {
                return coreConfig.LibPaths;
            }
			set
			{
                coreConfig.LibPaths = value;
            }
		}
	}
}
