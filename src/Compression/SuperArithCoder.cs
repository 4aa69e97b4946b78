using System.IO;

namespace Jaldefen.Fennonia.Compression
{
    /// <summary>
    /// Tunes the arithmetic coder and chooses output that has the smallest size
    /// </summary>
    public class SuperArithCoder
    {
        /// <summary>
        /// Encode data
        /// </summary>
        /// <param name="data">Data to code in as body index integers</param>
        /// <param name="target">Stream for the coded data</param>
        public static void Encode(int[] data, Stream target)
        {
            // Tries all 19*9*19*4 = 12996 combinations on a scratch stream and keeps the shortest
            // output. On ties the earliest combination wins.
            int[] parameters = new int[4];
            int best = int.MaxValue;

            // attempt various combinations of parameters and try to find the
            //	smallest code required for compression
            for (int b = 1; b < 20; ++b)
            {
                for (int i = 1; i < 10; ++i)
                {
                    for (int m = 1; m < 20; ++m)
                    {
                        for (int n = 0; n < 4; ++n)
                        {
                            using (var stream = new MemoryStream())
                            {

                                // encode
                                var coder = new ArithCoder(stream, b, i, m, n);
                                coder.Encode(data);

                                // evaluate
                                if (stream.Position < best)
                                {
                                    best = (int)stream.Position;
                                    parameters[0] = b;
                                    parameters[1] = i;
                                    parameters[2] = m;
                                    parameters[3] = n;
                                }
                            }

                        }
                    }
                }
            }


            // write the best parameters to the output and then write the data
            //	in output
            int par = parameters[0] +
                      parameters[1] * 100 +
                      parameters[2] * 10000 +
                      parameters[3] * 1000000;

            // par packs the parameters as two-digit decimal fields, b + 100i + 10000m + 1000000n.
            // Every field is below 100, so Decode can split them again: b=5, i=3, m=12, n=2 gives
            // 2120305.
            var writer = new BinaryWriter(target);
            writer.Write(par);
            var encoder = new ArithCoder(target, parameters[0], parameters[1], parameters[2], parameters[3]);
            encoder.Encode(data);
        }


        /// <summary>
        /// Decode the coded data
        /// </summary>
        /// <param name="source"> The stream for coded data</param>
        /// <returns>Resulting uncoded data as body index integer values</returns>
        public static int[] Decode(Stream source)
        {
            // restore parameters
            var reader = new BinaryReader(source);
            // The coded data is preceded by a 4-byte header holding the packed parameters.
            int par = reader.ReadInt32();
            int b = par % 100;
            int i = par / 100 % 100;
            int m = par / 10000 % 100;
            int n = par / 1000000;

            // decode data
            var decoder = new ArithCoder(source, b, i, m, n);
            return decoder.Decode();
        }
    }
}
