using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
    interface IGMapFormater
    {
        /// <summary>
        /// Naformátuje mapu v této interface.
        /// </summary>
        void Format();
    }
}
