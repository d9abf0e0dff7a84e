namespace Dalronia.Deflate.Compression
{
    using System.Collections.Generic;
    using System.IO;
    using Dalronia.Deflate.Compression.Streams;

    /// <summary>
    /// A canonical Huffman code (RFC 1951, 3.2.2) built from the code length of each symbol;
    /// a length of 0 leaves the symbol out.
    /// </summary>
    internal class HuffmanTree
    {
        private readonly Dictionary<int, int> symbols = new Dictionary<int, int>();
        private readonly int maxLength;

        public HuffmanTree(byte[] codeLengths)
        {
            int[] lengthCount = new int[16];
            foreach (byte length in codeLengths)
            {
                lengthCount[length]++;
                if (length > this.maxLength)
                    this.maxLength = length;
            }

            lengthCount[0] = 0;
            int[] nextCode = new int[16];
            int code = 0;
            for (int bits = 1; bits < 16; bits++)
            {
                code = (code + lengthCount[bits - 1]) << 1;
                nextCode[bits] = code;
            }

            for (int symbol = 0; symbol < codeLengths.Length; symbol++)
            {
                int length = codeLengths[symbol];
                if (length != 0)
                    this.symbols[(length << 16) | nextCode[length]++] = symbol;
            }
        }

        /// <summary>
        /// Reads one code from the input and returns its symbol, or -1 when the input runs out
        /// first; nothing is consumed then.
        /// </summary>
        public int GetSymbol(BitReader input)
        {
            int code = 0;
            for (int length = 1; length <= this.maxLength; length++)
            {
                int bits = input.PeekBits(length);
                if (bits < 0)
                    return -1;

                // Codes are packed starting with their most significant bit.
                code = (code << 1) | ((bits >> (length - 1)) & 1);
                int symbol;
                if (this.symbols.TryGetValue((length << 16) | code, out symbol))
                {
                    input.DropBits(length);
                    return symbol;
                }
            }
            throw new InvalidDataException("Invalid Huffman code.");
        }
    }
}
