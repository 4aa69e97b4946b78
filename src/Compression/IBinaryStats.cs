/*
 * Declares two unsigned readouts P0 and P1 plus bit and integer updates.
 */
namespace Jaldefen.Fennonia.Compression
{
    interface IBinaryStats
    {
        uint P0 { get; }
        uint P1 { get; }

        void UpdateBit(bool val);

        void UpdateValue(int val);
    }
}
