using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
    interface IGMapFormatter
    {
        /// <summary>
        /// Naformátuje mapu v této interface.
        /// </summary>
        void Format();
    }
}
