/*
 * Tests utility codecs and geometry helpers with values traced by hand. These cover the range map,
 * bounding boxes, Adler-32, Ascii85 and the inflater's dynamic Huffman header. The Ascii85 probe
 * exposes the encoder's internal buffer, so Encode's output can be read before anything reaches
 * the stream. The inflater test builds real deflate data with the framework's DeflateStream and
 * reads its first block header bit by bit.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using Dalronia.Checksum;
using Dalronia.Collections;
using Dalronia.Deflate.Compression;
using Dalronia.Deflate.Compression.Streams;
using Dalronia.Security;
using Dalronia.Security.Compression;
using Xunit;

namespace Dalronia.Tests
{
    public class CodecAndGeometryTests
    {
        [Fact]
        public void RangeMapLooksUpContiguousRanges()
        {
            // Ranges are laid end to end from 10: "a" covers 10-14 and "b" covers 15-17. Another
            // range of 5 would run past 20, so it is refused.
            RangeMap<string> map = new RangeMap<string>(10, 20);
            Assert.True(map.AddRange(5, "a"));
            Assert.True(map.AddRange(3, "b"));
            Assert.False(map.AddRange(5, "c"));
            Assert.Equal("b", map[16, false]);
            // The length of the range that contains 17 is 3. Position 18 lies past every range, so
            // the lookup misses and sets LastLookupMissed.
            Assert.Equal(3, map.GetRangeLength(17, false));
            Assert.Null(map[18, false]);
            Assert.True(map.LastLookupMissed);
            Assert.Equal("b", map[2, true]);

            RangeMap<string> open = new RangeMap<string>(0, "x");
            Assert.Equal("x", open[1000, false]);
            Assert.Equal(1, open.Values.entries[0].value);
        }

        [Fact]
        public void BoundingBoxGrowsAndParses()
        {
            // An empty box counts as infinite until a point is added.
            BoundingBox box = BoundingBox.Empty();
            Assert.True(BoundingBox.IsInfinite(box));
            box.IncludePoint(new Point2(1, 2));
            box.IncludePoint(new Point2(-3, 5));
            // Points (1,2) and (-3,5) give left -3 and top 2, with width 4 and height 3, printed
            // as "x y width height".
            Assert.Equal("-3 2 4 3", box.ToString());

            BoundingBox segment = BoundingBox.Empty();
            // A width of 2 puts the edges 1 unit from the diagonal segment. That offset moves x
            // and y each by 1/sqrt(2) = 0.7071 past the ends.
            segment.ExpandAlongSegment(new Point2(10, 10), new Point2(0, 0), 2);
            Assert.Equal(-0.7071, segment.Left, 4);
            Assert.Equal(10.7071, segment.Top, 4);

            BoundingBox dot = BoundingBox.Empty();
            dot.ExpandAlongSegment(new Point2(5, 5), new Point2(5, 5), 2);
            // A zero-length segment still grows into a 2 by 2 square centred on the point.
            Assert.Equal("4 4 2 2", dot.ToString());

            BoundingBox parsed;
            // The four numbers are x, y, width and height (4e1 is 40), so the corners are 10,20
            // and 40.5,60. Three or five numbers, or a non-number, fail.
            Assert.True(BoundingBox.TryParse((DataSpan)" 10 20 30.5 4e1 ", out parsed));
            Assert.Equal(new BoundingBox(10, 20, 40.5, 60), parsed);
            Assert.False(BoundingBox.TryParse((DataSpan)"1 2 3", out parsed));
            Assert.False(BoundingBox.TryParse((DataSpan)"1 2 3 4 5", out parsed));
            Assert.False(BoundingBox.TryParse((DataSpan)"1 2 x 4", out parsed));
        }

        [Fact]
        public void Adler32GivesKnownChecksums()
        {
            Adler32 adler = new Adler32();
            // Adler-32 starts at 1. Feeding bytes one at a time must match feeding the whole
            // array.
            Assert.Equal(1, adler.Value);
            adler.Update(Encoding.ASCII.GetBytes("Wikipedia"));
            Assert.Equal(0x11E60398, adler.Value);

            adler.Reset();
            foreach (byte b in Encoding.ASCII.GetBytes("Wikipedia"))
                adler.Update(b);
            Assert.Equal(0x11E60398, adler.Value);

            adler.Reset();
            // With zero bytes the low sum stays 1, and the high sum adds 1 per byte: 100000 mod
            // 65521 = 34479 = 0x86AF.
            adler.Update(new byte[100000], 0, 100000);
            Assert.Equal(0x86AF0001, adler.Value);
        }

        private class Ascii85Probe : Ascii85Encoder
        {
            public Ascii85Probe(Stream stream) : base(stream) { }
            /// <summary>
            /// Reads the encoder's pending output buffer directly.
            /// </summary>
            public string Encoded(int count) { return Encoding.ASCII.GetString(this.encodedData, 0, count); }
        }

        [Fact]
        public void Ascii85EncodesGroupsZerosAndTail()
        {
            MemoryStream output = new MemoryStream();
            Ascii85Probe encoder = new Ascii85Probe(output);
            byte[] data = Encoding.ASCII.GetBytes("xxMan \0\0\0\0sur");
            // Bytes 2-9 are "Man " and four zero bytes. A whole zero group becomes the single "z".
            int count = encoder.Encode(data, 2, 8);
            Assert.Equal("9jqo^z", encoder.Encoded(count));
            // Three bytes do not fill a group, so nothing is encoded until Flush writes the short
            // group and the "~>" end marker.
            Assert.Equal(0, encoder.Encode(data, 10, 3));
            encoder.Flush();
            Assert.Equal("F*2L~>", Encoding.ASCII.GetString(output.ToArray()));

            // Input that ends on a whole group leaves only the end marker.
            MemoryStream whole = new MemoryStream();
            Ascii85Probe exact = new Ascii85Probe(whole);
            Assert.Equal("9jqo^", exact.Encoded(exact.Encode(data, 2, 4)));
            exact.Flush();
            Assert.Equal("~>", Encoding.ASCII.GetString(whole.ToArray()));
        }

        [Fact]
        public void InflaterDecodesADynamicHuffmanHeader()
        {
            string text = "Huffman headers describe the code lengths of a deflate block; " +
                "this sentence repeats words so that the compressor picks dynamic codes for it. ";
            MemoryStream packed = new MemoryStream();
            // leaveOpen is true, so the MemoryStream can still be read after the deflate stream is
            // disposed.
            using (DeflateStream deflate = new DeflateStream(packed, CompressionLevel.Optimal, true))
            {
                byte[] bytes = Encoding.ASCII.GetBytes(text + text.ToUpperInvariant());
                deflate.Write(bytes, 0, bytes.Length);
            }

            BitReader input = new BitReader(packed.ToArray());
            // Deflate's first bit is the final-block flag. The next two bits give the block type,
            // where 2 means dynamic Huffman codes.
            input.DropBits(1);
            Assert.Equal(2, input.PeekBits(2));
            input.DropBits(2);

            Inflater header = new Inflater();
            // Decode reads the code-length header. The literal table must then decode the block's
            // first literals as the original text.
            Assert.True(header.Decode(input));
            HuffmanTree literals = header.GetLiteralTable();
            header.GetDistanceTable();
            foreach (char c in "Huffman")
                Assert.Equal(c, literals.GetSymbol(input));

            // A header cut short asks for more input instead of failing.
            byte[] cut = new byte[4];
            System.Array.Copy(packed.ToArray(), cut, 4);
            BitReader shortInput = new BitReader(cut);
            // Four bytes cannot hold the full header, so Decode returns false instead of throwing.
            shortInput.DropBits(3);
            Assert.False(new Inflater().Decode(shortInput));
        }

        [Fact]
        public void ProtectedStringKeepsAnyText()
        {
            // Non-ASCII text comes back unchanged, and null becomes an empty string.
            Assert.Equal("Grüße, Привет €", new ProtectedString("Grüße, Привет €").ToString());
            Assert.Equal(string.Empty, new ProtectedString(null).ToString());
        }
    }
}
