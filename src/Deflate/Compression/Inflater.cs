/*
 * Decodes the header of a dynamic-Huffman Deflate block: the literal, distance and code-length
 * counts, the lengths of the code-length code, and the run-length-coded code lengths for the
 * literal/length and distance alphabets. Decode is a resumable state machine. When the BitReader
 * cannot supply enough bits it returns false and keeps its state, index and partial arrays, so a
 * later call with more input continues at the same field. Once Decode returns true,
 * GetLiteralTable and GetDistanceTable split the single lengths array into two HuffmanTrees.
 */
namespace Dalronia.Deflate.Compression
{
    internal class Inflater
    {
        /// <summary>
        /// The states follow the order in which the header fields appear in the stream.
        /// </summary>
        private const int StateLiteralCount = 0;
        private const int StateDistanceCount = 1;
        private const int StateCodeLengthCount = 2;
        private const int StateCodeLengths = 3;
        private const int StateLengths = 4;
        private const int StateRepeat = 5;

        /// <summary>
        /// Both tables are indexed by symbol - 16. Symbol 16 repeats the previous length 3 to 6
        /// times using 2 extra bits, 17 repeats zero 3 to 10 times using 3 bits, and 18 repeats
        /// zero 11 to 138 times using 7 bits.
        /// </summary>
        private static readonly int[] repeatMin = { 3, 3, 11 };
        private static readonly int[] repeatBits = { 2, 3, 7 };
        /// <summary>
        /// The Deflate order in which code-length code lengths are sent: the i-th 3-bit value read
        /// is stored at codeLengthOrder[i].
        /// </summary>
        private static readonly int[] codeLengthOrder =
            { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 
            11, 4, 12, 3, 13, 2, 14, 1, 15 };

        private byte[] codeLengthLengths;
        private byte[] lengths;
        private HuffmanTree codeLengthTree;
        private int state;
        private int literalCount;
        private int distanceCount;
        private int codeLengthCount;
        private int totalCount;
        private int repeatIndex;
        /// <summary>
        /// The length that symbol 16 repeats; symbols 17 and 18 set it to 0.
        /// </summary>
        private byte lastLength;
        /// <summary>
        /// The write position in whichever array is being filled. It survives between Decode calls
        /// so partial progress is kept.
        /// </summary>
        private int index;


        public Inflater()
        {
        }

        /// <summary>
        /// Returns true when all totalCount lengths are filled and false when input runs out. It
        /// throws on a repeat with no previous length and on a run that overflows the array.
        /// </summary>
        public bool Decode(Dalronia.Deflate.Compression.Streams.BitReader input)
        {
            while (true)
            {
                switch (state)
                {
                    case StateLiteralCount:
                        // A negative peek means too few bits are buffered. Bits are dropped only
                        // after a successful peek, so a later call re-reads the same field.
                        literalCount = input.PeekBits(5);
                        if (literalCount < 0)
                            return false;

                        // The 5-bit field gives 257 to 288 literal/length codes; for example, a
                        // value of 29 gives 286.
                        literalCount += 257;
                        input.DropBits(5);
                        state = StateDistanceCount;
                        goto case StateDistanceCount;

                    case StateDistanceCount:
                        distanceCount = input.PeekBits(5);
                        if (distanceCount < 0)
                            return false;

                        // Gives 1 to 32 distance codes.
                        distanceCount++;
                        input.DropBits(5);

                        totalCount = literalCount + distanceCount;
                        // Literal and distance lengths share one array because repeat runs are
                        // filled without regard to the boundary between the two alphabets.
                        lengths = new byte[totalCount];

                        state = StateCodeLengthCount;
                        goto case StateCodeLengthCount;

                    case StateCodeLengthCount:
                        codeLengthCount = input.PeekBits(4);
                        if (codeLengthCount < 0)
                            return false;

                        // Gives 4 to 19 code-length codes. Any of the 19 slots not read stays 0,
                        // meaning that code is unused.
                        codeLengthCount += 4;
                        input.DropBits(4);

                        codeLengthLengths = new byte[19];
                        index = 0;

                        state = StateCodeLengths;
                        goto case StateCodeLengths;

                    case StateCodeLengths:
                        {
                            while (index < codeLengthCount)
                            {
                                int len = input.PeekBits(3);
                                if (len < 0)
                                    return false;

                                input.DropBits(3);
                                codeLengthLengths[codeLengthOrder[index]] = (byte)len;
                                index++;
                            }

                            codeLengthTree = new HuffmanTree(codeLengthLengths);
                            // The tree now holds what is needed, so the raw lengths are released.
                            codeLengthLengths = null;
                            index = 0;

                            state = StateLengths;
                            // The break leaves the switch, and the outer loop re-enters it in
                            // StateLengths.
                            break;
                        }
                    case StateLengths:
                        {
                            int symbol;
                            // Masking with ~15 is zero only for 0 to 15, which are literal code
                            // lengths. A negative result (for example -1 & ~15) or 16 to 18 leaves
                            // the loop.
                            while (((symbol = codeLengthTree.GetSymbol(input)) & ~15) == 0)
                            {
                                lengths[index++] = lastLength = (byte)symbol;
                                if (index == totalCount)
                                    return true;
                            }

                            // A negative symbol means more input is needed. Symbols 17 and 18
                            // repeat zero. Symbol 16 at index 0 has no previous length to copy, so
                            // it throws.
                            if (symbol < 0)
                                return false;
                            else if (symbol >= 17)
                                lastLength = 0;
                            else if (index == 0)
                                throw new System.Exception();

                            // Maps symbols 16, 17 and 18 to table rows 0, 1 and 2.
                            repeatIndex = symbol - 16;

                            state = StateRepeat;
                            goto case StateRepeat;
                        }

                    case StateRepeat:
                        {
                            // If the extra bits are missing, state stays StateRepeat with
                            // repeatIndex saved, so the next call reads only the count and not the
                            // symbol again.
                            int bits = repeatBits[repeatIndex];
                            int count = input.PeekBits(bits);
                            if (count < 0)
                                return false;

                            input.DropBits(bits);

                            // For example, symbol 18 with extra bits 5 gives 5 + 11 = 16 zeros.
                            count += repeatMin[repeatIndex];
                            // A run that would pass the end of lengths is rejected before anything
                            // is written.
                            if (index + count > totalCount)
                                throw new System.Exception();

                            while (count-- > 0)
                                lengths[index++] = lastLength;

                            if (index == totalCount)
                                return true;

                            state = StateLengths;
                            break;
                        }
                }
            }
        }

        public HuffmanTree GetLiteralTable()
        {
            // The first literalCount entries of lengths are the literal/length code lengths.
            byte[] literalLengths = new byte[literalCount];
            System.Array.Copy(lengths, 0, literalLengths, 0, literalCount);

            return new HuffmanTree(literalLengths);
        }

        public HuffmanTree GetDistanceTable()
        {
            byte[] distanceLengths = new byte[distanceCount];
            // The distance lengths directly follow the literal lengths in the shared array.
            System.Array.Copy(lengths, literalCount, distanceLengths, 0, distanceCount);

            return new HuffmanTree(distanceLengths);
        }
    }
}
