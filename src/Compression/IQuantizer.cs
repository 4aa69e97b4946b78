/*
 * Maps doubles to integer codes and back, and serializes to streams.
 */
using System.IO;

namespace Jaldefen.Fennonia.Compression
{
    public interface IQuantizer
    {
        void Serialize(Stream s);
        void Deserialize(Stream s);

        int Quantize(double v);
        double Restore(int q);
    }
}
