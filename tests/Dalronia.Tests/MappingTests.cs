using System;
using System.Collections.Generic;
using System.IO;
using Dalronia.Drawing.Graphics;
using Dalronia.IO;
using Dalronia.Mapping;
using Dalronia.Mapping.Instances;
using Dalronia.Mapping;
using Xunit;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace Dalronia.Tests
{
    public class MappingTests
    {
        private static readonly System.Text.Encoding Latin = System.Text.Encoding.Latin1;

        /// <summary>
        /// Looks up each character's glyph through the font's encoding, appends it to the shared
        /// list and sums the glyph widths, so one list collects the glyph codes of every call in a
        /// test.
        /// </summary>
        private static int Measure(Dalronia.Mapping.Font font, string text, List<int> glyphs)
        {
            int width = 0;
            foreach (char c in text)
            {
                int glyph = font.Encoding.GetGlyph(c);
                glyphs.Add(glyph);
                width += font.Width(glyph);
            }
            return width;
        }

        [Fact]
        public void StandardFontsMeasureAndEncodeText()
        {
            List<int> glyphs = new List<int>();
            Assert.Equal(2278, Measure(new StandardFont(StandardFontKind.Helvetica), "Hello", glyphs));
            // Courier is fixed-pitch: "a", the space and "b" are three glyphs of 600 units each,
            // 1800 in all.
            Assert.Equal(1800, Measure(new StandardFont(StandardFontKind.CourierOblique), "a b", glyphs));
            StandardFont times = new StandardFont(StandardFontKind.TimesBold);
            Assert.Equal(1944, Measure(times, "W\u00e9\u20ac", glyphs));
            Assert.Equal(1344, Measure(new StandardFont(StandardFontKind.Symbol), "\u03b1\u2200", glyphs));
            Assert.Equal(1579, Measure(new StandardFont(StandardFontKind.ZapfDingbats), "\u2708\u2460", glyphs));
            // The list holds the glyphs of all five calls in order; the Times encoding maps the
            // euro sign to 128, and Symbol and ZapfDingbats map their characters to their own
            // codes rather than to the Unicode values.
            Assert.Equal(new[] { 72, 101, 108, 108, 111, 97, 32, 98, 87, 233, 128, 0x61, 0x22, 0x28, 0xAC }, glyphs);
            Assert.Equal(0x20AC, times.Encoding.GetCharCode(128));
            // A character the encoding cannot map yields -1 rather than an exception.
            Assert.Equal(-1, times.Encoding.GetGlyph(0x3B1));
            Assert.Equal(new Rectangle(83, 0, 561, 729), new StandardFont(StandardFontKind.Helvetica).BBox('H'));

            // Standard fonts are not embedded: no font program is written, only the descriptor.
            times.WriteSubset(glyphs, null);
            IFontDescriptor descriptor = times.Descriptor;
            Assert.Equal("Times-Bold", descriptor.FontName);
            Assert.Equal(new Rectangle(-168, -218, 1168, 1153), descriptor.FontBBox);
            Assert.Equal(683, descriptor.Ascent);
            Assert.Equal(718, new StandardFont(StandardFontKind.HelveticaOblique).Ascent);

            // origin is 2 for a font made by StandardFont.Create, against 0 for the font read from
            // storage in FontSourceResolvesFamiliesAndFallsBack.
            FontInstance instance = StandardFont.Create(StandardFontKind.TimesBoldItalic, null);
            Assert.Equal("Times-BoldItalic", instance.faceName);
            Assert.Equal(FontStyle.Bold | FontStyle.Italic, instance.style);
            Assert.True(instance.isStandard);
            Assert.Equal(2, instance.origin);
        }

        /// <summary>
        /// Builds the cipher the decoder must undo: each output byte is the plain byte XOR the
        /// key's high byte, and the key then advances from that cipher byte, so every byte depends
        /// on all before it; the ushort arithmetic wraps modulo 65536.
        /// </summary>
        private static byte[] Encrypt(byte[] plain, ushort key)
        {
            byte[] cipher = new byte[plain.Length];
            for (int i = 0; i < plain.Length; i++)
            {
                cipher[i] = (byte)(plain[i] ^ (key >> 8));
                key = (ushort)((cipher[i] + key) * 52845 + 22719);
            }
            return cipher;
        }

        /// <summary>
        /// One segment: a 128 marker, the segment type (1 text, 2 binary, 3 end in these tests),
        /// the data length as four bytes in BitConverter's machine byte order, then the data
        /// itself.
        /// </summary>
        private static byte[] Segment(int type, byte[] data)
        {
            byte[] segment = new byte[6 + data.Length];
            segment[0] = 128;
            segment[1] = (byte)type;
            BitConverter.GetBytes(data.Length).CopyTo(segment, 2);
            data.CopyTo(segment, 6);
            return segment;
        }

        [Fact]
        public void Type1DataDecryptsAndExpands()
        {
            // The decoder discards the four leading bytes, so only the text after them is checked.
            byte[] plain = Latin.GetBytes("\0\0\0\0/Private 8 dict");
            byte[] cipher = Encrypt(plain, 55665);
            string trailer = new string('0', 512) + "cleartomark";
            string hex = Convert.ToHexString(cipher);
            // The same cipher goes in once as raw bytes after a CRLF and once as hex text after a
            // space, broken by a CRLF; both forms must decode alike.
            foreach (byte[] input in new[] {
                Latin.GetBytes("\r\n" + Latin.GetString(cipher) + trailer),
                Latin.GetBytes(" " + hex.Substring(0, 9) + "\r\n" + hex.Substring(9) + trailer) })
            {
                MemoryStream stream = new MemoryStream(input);
                Stream decoded = StreamDecoder.DecodeStream(stream);
                byte[] text = new byte[16];
                // Sixteen bytes are read but only the first 15, the length of the plain text after
                // the four dropped bytes, are compared.
                decoded.ReadExactly(text, 0, 16);
                Assert.Equal("/Private 8 dict", Latin.GetString(text, 0, 15));
                // After decoding, the source stream must stand just past the 512 zeros, so reading
                // on yields only "cleartomark".
                Assert.Equal("cleartomark", new StreamReader(stream).ReadToEnd());
            }

            byte[] charstring = Latin.GetBytes("abcd\u008b\u000d");
            // The second argument is how many leading bytes to drop after decryption: "abcd" goes,
            // leaving 0x8B 0x0D; with -1 the string's Latin-1 bytes come back without decryption.
            Assert.Equal(new byte[] { 0x8B, 0x0D }, StreamDecoder.DecodeString(Latin.GetString(Encrypt(charstring, 4330)), 4));
            Assert.Equal(new byte[] { 0x41, 0xE9 }, StreamDecoder.DecodeString("A\u00e9", -1));

            // A text segment right after a binary one loses its leading CR and LF, even when it
            // holds nothing else.
            MemoryStream segmented = new MemoryStream();
            foreach (byte[] part in new[] { Segment(1, Latin.GetBytes("%!PS\n")), Segment(2, new byte[] { 0x01, 0xAB }),
                Segment(1, Latin.GetBytes(new string('\n', 2048))), Segment(3, new byte[0]) })
            {
                segmented.Write(part, 0, part.Length);
            }
            segmented.Position = 0;
            // The binary segment comes out as uppercase hex "01AB" followed by a CR; none of the
            // 2048 line feeds of the next text segment remain, and the end segment adds nothing.
            Assert.Equal("%!PS\n01AB\r", new StreamReader(StreamDecoder.ExpandStream(segmented)).ReadToEnd());
            MemoryStream flat = new MemoryStream(Latin.GetBytes("%!PS-AdobeFont"));
            // Data without segment headers is handed back as the same stream object, still at its
            // start.
            Assert.Same(flat, StreamDecoder.ExpandStream(flat));
            Assert.Equal(0, flat.Position);

            MemoryStream saved = new MemoryStream();
            // Save writes the payload bytes exactly as given.
            new BinaryPayload(new byte[] { 1, 2, 3 }).Save(saved);
            Assert.Equal(new byte[] { 1, 2, 3 }, saved.ToArray());
        }

        [Fact]
        public void FontObfuscationRestoresWithTheSameKey()
        {
            byte[] font = new byte[40];
            for (int i = 0; i < font.Length; i++)
            {
                font[i] = (byte)(i * 7);
            }
            Guid key = new Guid("01020304-0506-0708-090a-0b0c0d0e0f10");
            MemoryStream obfuscated = new MemoryStream();
            FontObfuscator.ObfuscateFont(new MemoryStream(font), obfuscated, key);
            byte[] result = obfuscated.ToArray();
            // The key is the GUID's bytes as written, last first: 10 0F ... 01, twice.
            for (int i = 0; i < font.Length; i++)
            {
                // Only the first 32 bytes change: byte i is XORed with 16 - i % 16, e.g. byte 0
                // with 0x10 and byte 17 with 0x0F, while bytes 32 to 39 pass through.
                Assert.Equal(i < 32 ? font[i] ^ (16 - i % 16) : font[i], result[i]);
            }
            MemoryStream restored = new MemoryStream();
            // The transform is an XOR with a fixed key, so applying it a second time restores the
            // input.
            FontObfuscator.ObfuscateFont(new MemoryStream(result), restored, key);
            Assert.Equal(font, restored.ToArray());

            MemoryStream alternate = new MemoryStream();
            FontObfuscator.ObfuscateFontAlternate(new MemoryStream(font), alternate, key);
            Assert.Equal(font[8] ^ 0x07, alternate.ToArray()[8]);
            Assert.Throws<Exception>(() => FontObfuscator.ObfuscateFont(new MemoryStream(new byte[31]), new MemoryStream(), key));
        }

        [Fact]
        public void GlyphPathBuilderPacksThePathPoints()
        {
            PathGeometry<int> path = new PathGeometry<int>();
            path.MoveTo(0, 0);
            path.LineTo(90, 0);
            path.LineTo(90, 100);
            // An exact quadratic (control 45,130) written as a cubic stays one piece.
            path.CurveTo(60, 120, 30, 120, 0, 100);
            // A LineTo back to the figure's start adds no point, so the first figure keeps five
            // distinct points.
            path.LineTo(0, 0);
            path.ClosePath();
            path.MoveTo(20, 20);
            path.LineTo(40, 20);
            path.LineTo(40, 40);
            path.LineTo(20, 20);
            path.ClosePath();
            Rectangle box = Rectangle.FromLTRB(0, 0, 90, 130);
            int maxFigures = 0, maxPoints = 0;
            // Compile raises maxFigures and maxPoints to the largest counts it sees, so one pair
            // of counters can track maxima across many glyphs.
            CompiledGlyph glyph = new GlyphPathBuilder(new GlyphSource(path, box)).Compile(ref maxFigures, ref maxPoints);

            Assert.Equal(box, glyph.BBox);
            // Each entry is the index of a figure's last point: the first figure holds points 0-4,
            // the second 5-7.
            Assert.Equal(new[] { 4, 7 }, glyph.FigureEnds);
            // Flag 1 marks an on-curve point, 0 the single off-curve control point (45,130)
            // recovered from the cubic.
            Assert.Equal(new byte[] { 1, 1, 1, 0, 1, 1, 1, 1 }, glyph.Flags);
            Assert.Equal(new[] { new Point(0, 0), new Point(90, 0), new Point(90, 100), new Point(45, 130), new Point(0, 100),
                new Point(20, 20), new Point(40, 20), new Point(40, 40) }, glyph.Points);
            Assert.Equal(2, maxFigures);
            Assert.Equal(8, maxPoints);

            // An empty path compiles to EmptyGlyph and leaves the running maxima as they were, as
            // the next line checks.
            Assert.IsType<EmptyGlyph>(new GlyphPathBuilder(new GlyphSource(new PathGeometry<int>(), box)).Compile(ref maxFigures, ref maxPoints));
            Assert.Equal(8, maxPoints);
        }

        [Fact]
        public void CurveSplitterKeepsPiecesNearTheCurve()
        {
            // The arguments are the cubic's four control points as x,y pairs; each returned piece
            // is a quadratic of three points.
            List<BezierPoints> pieces = CurveSplitter.Split(0, 0, 0, 1000, 1000, 1000, 1000, 0);
            Assert.True(pieces.Count > 1);
            Assert.Equal(new Point(0, 0), pieces[0][0]);
            Assert.Equal(new Point(1000, 0), pieces[pieces.Count - 1][2]);
            // Consecutive pieces share their joining point, so together they form one unbroken
            // outline.
            for (int i = 1; i < pieces.Count; i++)
            {
                Assert.Equal(pieces[i - 1][2], pieces[i][0]);
            }
            // The cubic's top is at (500, 750); the middle piece passes within a unit of it.
            BezierPoints middle = pieces[pieces.Count / 2];
            // A quadratic's midpoint is 0.25·P0 + 0.5·P1 + 0.25·P2; the cubic at t = 0.5 has y =
            // 0.375·1000 + 0.375·1000 = 750.
            Assert.InRange(0.25 * middle[0].Y + 0.5 * middle[1].Y + 0.25 * middle[2].Y, 749, 751);
        }

        [Fact]
        public void FontSourceResolvesFamiliesAndFallsBack()
        {
            // A unique temporary folder keeps test runs apart; the finally block deletes it with
            // everything in it.
            string folder = Path.Combine(Path.GetTempPath(), "dalronia-fonts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "type1"));
            try
            {
                MemoryStream pfb = new MemoryStream();
                foreach (byte[] part in new[] { Segment(1, Latin.GetBytes("%!PS-AdobeFont-1.0: Helvetica-Bold\n/FontName /Helvetica-Bold def\n")),
                    Segment(2, new byte[] { 1, 2 }), Segment(3, new byte[0]) })
                {
                    pfb.Write(part, 0, part.Length);
                }
                string file = Path.Combine(folder, "type1", "hvb.pfb");
                File.WriteAllBytes(file, pfb.ToArray());
                // A file with no usable font in it, which the lookup has to pass over without
                // failing.
                File.WriteAllText(Path.Combine(folder, "x.pfa"), "%!");

                FontSource source = new FontSource();
                source.Register(FontResolver.CreateStorageResolver(new BaseLocation(folder), source));
                source.Register(FontResolver.CreateSystemResolver(source));

                // The family is matched regardless of case against the name in the header of a
                // file in a subfolder of the registered location; the returned data is the whole
                // file as stored.
                FontInstance stored = source.GetFont("helvetica", FontStyle.Bold);
                Assert.Equal(0, stored.origin);
                Assert.Equal(pfb.ToArray(), stored.data);
                Assert.Equal(StandardFontKind.HelveticaBold, ((StandardFont)stored.font).Kind);

                // Families found nowhere map to a standard face of the same style: an unknown
                // family to Helvetica, Times New Roman to Times, Courier New to Courier.
                Assert.Equal("Helvetica-Oblique", source.GetFont("No Such Family", FontStyle.Italic).faceName);
                Assert.Equal("Times-BoldItalic", source.GetFont("Times New Roman", FontStyle.Bold | FontStyle.Italic).faceName);
                Assert.Equal("Courier", source.GetFont("Courier New", FontStyle.Regular).faceName);
                // Asking for Symbol in bold still yields plain Symbol, a standard font with origin
                // 2.
                FontInstance symbol = source.GetFont("Symbol", FontStyle.Bold);
                Assert.Equal("Symbol", symbol.faceName);
                Assert.Equal(2, symbol.origin);
                // A storage resolver with no location finds nothing and returns null.
                Assert.Null(FontResolver.CreateStorageResolver(null, source).Resolve("Helvetica", FontStyle.Bold));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
