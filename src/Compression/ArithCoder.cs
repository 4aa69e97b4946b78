using System;
using System.IO;

namespace Jaldefen.Fennonia.Compression
{
    /// <summary>
    /// Adaptive binary arithmetic (range) coder of integer sequences. Each integer is
    /// written as an Exp-Golomb code (zero flag, sign, unary exponent, mantissa) whose
    /// bits are coded with adaptive probabilities, conditioned on the size of the
    /// previous integer. The coded block holds its own length, so blocks can follow
    /// each other and other data in one stream.
    /// </summary>
    public class ArithCoder
    {
        /// <summary>
        /// Probabilities are the chance of a 0 bit in units of 1/65536. With a shift of at least 1
        /// the updates keep every one strictly between 0 and ProbOne, so a bound is never 0 or the
        /// whole range.
        /// </summary>
        private const int ProbBits = 16;
        private const int ProbOne = 1 << ProbBits;
        /// <summary>
        /// Renormalizing whenever range falls below 2^24 keeps at least 24 bits of range for the
        /// 16-bit probability split.
        /// </summary>
        private const uint Top = 1 << 24;

        private Stream stream;
        private int shift;
        private int order;
        private int exponentContexts;
        private int contextSets;

        private int[] zeroProbs;
        private int[] signProbs;
        private int[,] exponentProbs;
        private int[,] mantissaProbs;

        // encoder state
        private MemoryStream output;
        /// <summary>
        /// Holds the 32-bit low end of the interval plus a carry in bit 32.
        /// </summary>
        private ulong low;
        private uint range;
        private byte cache;
        /// <summary>
        /// Count of bytes held back: the cached byte plus any 0xFF bytes that a later carry can
        /// still turn into 0x00.
        /// </summary>
        private long cacheSize;

        // decoder state
        private byte[] input;
        private int inputPos;
        private uint code;

        /// <summary>
        /// A coder over the stream with the default model settings.
        /// </summary>
        public ArithCoder(Stream stream)
            : this(stream, 4, 1, 16, 2)
        {
        }

        /// <summary>
        /// A coder over the stream with the given model settings; decoding needs the settings of encoding.
        /// </summary>
        /// <param name="stream">The stream the coded data is written to or read from.</param>
        /// <param name="b">Adaptation speed: the probabilities move by 1/2^b of the way after each bit.</param>
        /// <param name="i">Exp-Golomb order plus one: the mantissa has at least i-1 bits.</param>
        /// <param name="m">Number of adaptive contexts of the unary exponent.</param>
        /// <param name="n">Number of sizes of the previous integer that choose a separate model (0: one model).</param>
        public ArithCoder(Stream stream, int b, int i, int m, int n)
        {
            this.stream = stream;
            shift = b;
            order = i - 1;
            exponentContexts = m;
            // Set 0 follows a zero or the start of a block; sets 1..n follow nonzero integers,
            // chosen by their exponent.
            contextSets = n + 1;
        }

        /// <summary>
        /// Encodes the integers into the stream.
        /// </summary>
        public static void encode(int[] data, Stream target)
        {
            new ArithCoder(target).Encode(data);
        }

        /// <summary>
        /// Decodes integers that <see cref="encode"/> wrote, from the current position of the stream.
        /// </summary>
        public static int[] decode(Stream source)
        {
            return new ArithCoder(source).Decode();
        }

        /// <summary>
        /// Encodes the integers into the stream: their count, the length of the code and the code.
        /// </summary>
        public void Encode(int[] data)
        {
            // Models are reset on every call, so each block decodes on its own.
            InitModels();
            output = new MemoryStream();
            low = 0;
            range = 0xFFFFFFFF;
            cache = 0;
            // A cacheSize of 1 with cache 0 makes the first output byte a 0. Decode reads it as
            // the first of its five start bytes, and it shifts out of the 32-bit code.
            cacheSize = 1;
            int set = 0;
            foreach (int v in data)
                set = EncodeInt(v, set);
            // Five shifts push out the cached byte and all four bytes of low, so every bit the
            // decoder needs is written. Even an empty array yields five code bytes.
            for (int k = 0; k < 5; k++)
                ShiftLow();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(data.Length);
            writer.Write((int)output.Length);
            writer.Write(output.GetBuffer(), 0, (int)output.Length);
            writer.Flush();
        }

        /// <summary>
        /// Decodes the integers that <see cref="Encode"/> wrote, reading exactly the bytes it wrote.
        /// </summary>
        public int[] Decode()
        {
            InitModels();
            int count = BitConverter.ToInt32(ReadBytes(4), 0);
            int length = BitConverter.ToInt32(ReadBytes(4), 0);
            // Reading exactly length bytes leaves the stream at whatever follows the block.
            input = ReadBytes(length);
            inputPos = 0;
            range = 0xFFFFFFFF;
            code = 0;
            for (int k = 0; k < 5; k++)
                code = (code << 8) | NextByte();
            int[] data = new int[count];
            int set = 0;
            for (int k = 0; k < count; k++)
                set = DecodeInt(out data[k], set);
            return data;
        }

        private void InitModels()
        {
            zeroProbs = NewProbs(contextSets);
            signProbs = NewProbs(contextSets);
            exponentProbs = new int[contextSets, exponentContexts];
            // One model per mantissa length and bit position, indexed bits * 64 + k.
            mantissaProbs = new int[contextSets, 64 * 64];
            Fill(exponentProbs);
            Fill(mantissaProbs);
        }

        private static int[] NewProbs(int n)
        {
            int[] p = new int[n];
            for (int k = 0; k < n; k++)
                p[k] = ProbOne / 2;
            return p;
        }

        private static void Fill(int[,] p)
        {
            for (int a = 0; a < p.GetLength(0); a++)
                for (int b = 0; b < p.GetLength(1); b++)
                    p[a, b] = ProbOne / 2;
        }

        /// <summary>The model set chosen by the exponent of an integer for the next one.</summary>
        private int NextSet(int exponent)
        {
            return Math.Min(exponent, contextSets - 1);
        }

        private int EncodeInt(int v, int set)
        {
            EncodeBit(ref zeroProbs[set], v == 0 ? 0 : 1);
            if (v == 0)
                return 0;
            EncodeBit(ref signProbs[set], v < 0 ? 1 : 0);
            // magnitude - 1 as Exp-Golomb of the order
            long w = Math.Abs((long)v) - 1 + (1L << order);
            int bits = 0;
            while ((w >> (bits + 1)) != 0)
                bits++;
            int exponent = bits - order;
            for (int k = 0; k < exponent; k++)
                EncodeBit(ref exponentProbs[set, Math.Min(k, exponentContexts - 1)], 1);
            EncodeBit(ref exponentProbs[set, Math.Min(exponent, exponentContexts - 1)], 0);
            for (int k = bits - 1; k >= 0; k--)
                EncodeBit(ref mantissaProbs[set, bits * 64 + k], (int)((w >> k) & 1));
            // exponent + 1 is at least 1, so set 0 never follows a nonzero integer.
            return NextSet(exponent + 1);
        }

        private int DecodeInt(out int v, int set)
        {
            if (DecodeBit(ref zeroProbs[set]) == 0)
            {
                v = 0;
                return 0;
            }
            bool negative = DecodeBit(ref signProbs[set]) == 1;
            int exponent = 0;
            while (DecodeBit(ref exponentProbs[set, Math.Min(exponent, exponentContexts - 1)]) == 1)
                exponent++;
            int bits = exponent + order;
            long w = 1;
            for (int k = bits - 1; k >= 0; k--)
                w = (w << 1) | (uint)DecodeBit(ref mantissaProbs[set, bits * 64 + k]);
            long magnitude = w - (1L << order) + 1;
            // A magnitude of 2^31 casts back to int.MinValue.
            v = (int)(negative ? -magnitude : magnitude);
            return NextSet(exponent + 1);
        }

        private void EncodeBit(ref int prob, int bit)
        {
            // Bit 0 takes the lower bound of the range and raises prob by 1/2^shift of its gap to
            // ProbOne. Bit 1 takes the rest and lowers prob by the same fraction.
            uint bound = (range >> ProbBits) * (uint)prob;
            if (bit == 0)
            {
                range = bound;
                prob += (ProbOne - prob) >> shift;
            }
            else
            {
                low += bound;
                range -= bound;
                prob -= prob >> shift;
            }
            while (range < Top)
            {
                range <<= 8;
                ShiftLow();
            }
        }

        private int DecodeBit(ref int prob)
        {
            uint bound = (range >> ProbBits) * (uint)prob;
            int bit;
            // Mirrors EncodeBit step for step; any change to the split or the update must be made
            // in both.
            if (code < bound)
            {
                range = bound;
                prob += (ProbOne - prob) >> shift;
                bit = 0;
            }
            else
            {
                code -= bound;
                range -= bound;
                prob -= prob >> shift;
                bit = 1;
            }
            while (range < Top)
            {
                range <<= 8;
                code = (code << 8) | NextByte();
            }
            return bit;
        }

        /// <summary>Writes the top byte of low, carrying into the bytes held back.</summary>
        private void ShiftLow()
        {
            // The top byte is final unless low lies in [0xFF000000, 2^32), where a later carry
            // could still ripple through it. Such a byte is only counted.
            if (low < 0xFF000000UL || low > 0xFFFFFFFFUL)
            {
                byte carry = (byte)(low >> 32);
                byte temp = cache;
                do
                {
                    // A carry raises the cached byte by one and turns each held 0xFF into 0x00.
                    output.WriteByte((byte)(temp + carry));
                    temp = 0xFF;
                }
                while (--cacheSize != 0);
                cache = (byte)(low >> 24);
            }
            cacheSize++;
            low = (low & 0x00FFFFFFUL) << 8;
        }

        private uint NextByte()
        {
            // Reads past the end of the code return 0 rather than failing.
            return inputPos < input.Length ? input[inputPos++] : 0u;
        }

        private byte[] ReadBytes(int n)
        {
            byte[] buffer = new byte[n];
            int read = 0;
            while (read < n)
            {
                int r = stream.Read(buffer, read, n - read);
                // Stream.Read may return fewer bytes than asked, hence the loop; a result of 0
                // means the stream ended.
                if (r <= 0)
                    throw new EndOfStreamException("The arithmetic code ends early.");
                read += r;
            }
            return buffer;
        }
    }
}
