using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// Strongly-typed resource class for looking up localized strings.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class StereoRendererResource
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal StereoRendererResource()
        {
        }

        /// <summary>
        /// The cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    ResourceManager temp = new ResourceManager("Jaldefen.Fennonia.UnstrGridRendering.StereoRendererResource", typeof(StereoRendererResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's culture for resource lookups.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Looks up the localized resource "stereo".
        /// </summary>
        internal static string stereo
        {
            get { return ResourceManager.GetString("stereo", resourceCulture); }
        }
    }
}
