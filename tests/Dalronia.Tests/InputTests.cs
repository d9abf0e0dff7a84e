/*
 * Drives document input through a RenderContext whose FormatDispatcher picks a reader for each
 * ImageSource by MIME type, file extension or XML root element. Failing those, it tries the text
 * formats in registration order. Fake formats log each attempt, so the tests can assert the
 * dispatch order. Hand-built WMF bytes, their gzip form and generated PNGs check vector and raster
 * WMF pages, resource caching and the bitmap fallback. An XML page description checks resources,
 * layers, masks, text and forms.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Dalronia.Configuration;
using Dalronia.Document.Import;
using Dalronia.Drawing;
using Dalronia.Drawing.Colors;
using Dalronia.Export;
using Dalronia.Export.Output.Graphics;
using Dalronia.Export.Svg;
using Dalronia.IO;
using Dalronia.Imaging.Metafiles;
using Dalronia.Imaging.Metafiles.Wmf;
using Dalronia.Xml;
using Xunit;

namespace Dalronia.Tests
{
    public class InputTests
    {
        /// <summary>
        /// RasterWmf is stored in the configuration's general input options; with it set, the WMF
        /// test gets one bitmap element instead of paths. storage is the base location against
        /// which the page description's relative URIs resolve.
        /// </summary>
        private static RenderContext NewContext(bool rasterWmf = false, BaseLocation storage = null)
        {
            DocumentConfiguration config = new DocumentConfiguration();
            config[ConfigurationKey.GeneralInput] = new GeneralInputOptions { RasterWmf = rasterWmf };
            FormatDispatcher dispatcher = new FormatDispatcher(false, storage, new FontSource());
            dispatcher.Register(new WmfConverter(new WmfFallbackConverter()));
            dispatcher.Register(new ZImageConverter());
            return new RenderContext(dispatcher, config);
        }

        private static ImageSource Source(byte[] data, string uri, string contentType = null, bool cacheable = true)
        {
            // A null uri gives a source with no name, leaving dispatch to the content type or the
            // bytes; cacheable decides whether the resolver may hand back an earlier result for
            // the same URI.
            return new ImageSource(new MemoryStream(data), uri == null ? null : new Uri(uri), contentType, null, "k", cacheable, true, null);
        }

        /// <summary>
        /// Flattens one level only: every top-level child is cast to GroupElement.
        /// </summary>
        private static List<DisposableGraphics> Elements(StatefulGraphics page)
        {
            // Elements drawn under one transform and clip share a group.
            return page.ActiveState.Content.Children.SelectMany(g => ((GroupElement)g).Children).ToList();
        }

        /// <summary>
        /// Records the end points of moves and lines in order, so tests can compare coordinates.
        /// </summary>
        private class Points : GlyphPathSink
        {
            public readonly List<Point2> List = new List<Point2>();

            public override void MoveTo(double x, double y) { List.Add(new Point2(x, y)); }

            public override void LineTo(double x, double y) { List.Add(new Point2(x, y)); }
        }

        /// <summary>
        /// Replays each path segment into a fresh Points sink and returns what it collected.
        /// </summary>
        private static List<Point2> PointsOf(PathElement path)
        {
            Points points = new Points();
            foreach (var segment in path.Path.Segments)
                segment.Replay(points);
            return points.List;
        }

        /// <summary>
        /// A text format that takes sources whose text starts with its letter, and notes each try.
        /// </summary>
        private class Fake : InputFormat
        {
            private readonly List<string> calls;
            private readonly char letter;

            public Fake(string name, List<string> calls, string[] extensions, string[] mimeTypes)
            {
                Name = name;
                // Only the name's first letter, lowered, is matched, so A accepts text starting
                // with a lowercase a.
                letter = char.ToLowerInvariant(name[0]);
                this.calls = calls;
                FileExtensions = extensions;
                MimeTypes = mimeTypes;
            }

            public string Name { get; private set; }
            public string[] FileExtensions { get; private set; }
            public string[] MimeTypes { get; private set; }

            public FormattedResult Read(ImageSource source, ReadOptions options, Log log, BoundingBox bounds)
            {
                // Rewinding matters because formats tried earlier on the same source may already
                // have read from it.
                source.Rewind();
                // An empty stream gives −1 from ReadByte, which matches no letter.
                bool mine = source.GetStream().ReadByte() == letter;
                calls.Add(Name + (mine ? "+" : "-"));
                // Returning null declines the source, and the dispatcher moves on to the next
                // format.
                return mine ? new FormattedResult(source) : null;
            }
        }

        private class FakeXml : XmlInputFormat
        {
            private readonly List<string> calls;

            public FakeXml(RootElement root, List<string> calls)
            {
                RootElements = new[] { root };
                this.calls = calls;
            }

            public string Name { get { return "X"; } }
            public IEnumerable<RootElement> RootElements { get; private set; }
            public IEnumerable<KeyValuePair<Tag, Tag>> TagMap { get { return new KeyValuePair<Tag, Tag>[0]; } }
            public IEnumerable<string> MimeTypes { get { return null; } }

            public FormattedResult Read(XmlNode root, XmlReadOptions xmlOptions, ReadOptions options, Log log, BoundingBox bounds)
            {
                // Logs the root's child count, which shows that a parsed tree arrived rather than
                // raw text.
                calls.Add("X:" + ((XmlElement)root).Children.Count);
                return new FormattedResult(null);
            }
        }

        [Fact]
        public void DispatchPicksByMimeThenExtensionThenRootThenTrial()
        {
            List<string> calls = new List<string>();
            FormatDispatcher dispatcher = new FormatDispatcher(false, null, new FontSource());
            dispatcher.Register(new Fake("A", calls, new[] { ".a" }, new[] { "text/x-a" }));
            dispatcher.Register(new Fake("B", calls, new[] { ".b" }, new[] { "text/x-b" }));
            // Both claim ".dup" and "text/x-dup", which are then ambiguous.
            dispatcher.Register(new Fake("D", calls, new[] { ".dup" }, new[] { "text/x-dup" }));
            dispatcher.Register(new Fake("E", calls, new[] { ".dup" }, new[] { "text/x-dup" }));
            dispatcher.Register(new FakeXml(new RootElement("urn:t", dispatcher.XmlContext.GetName("doc")), calls));
            RenderContext context = new RenderContext(dispatcher, new DocumentConfiguration());
            Log log = new Log();
            // Each call clears the log, appends one source and returns the attempts as
            // space-separated tokens.
            Func<string, string, string, string> read = (text, uri, type) =>
            {
                calls.Clear();
                context.Append(Source(Encoding.UTF8.GetBytes(text), uri, type), log, null);
                return string.Join(" ", calls);
            };

            // The MIME type names A while the extension names B; only A is tried, so the content
            // type wins, and its charset parameter does not prevent the match.
            Assert.Equal("A+", read("a1", "file:///d/f.b", "text/x-a; charset=utf-8"));
            // Extensions match regardless of case: .B finds B.
            Assert.Equal("B+", read("b1", "file:///d/f.B", null));
            // The root's namespace and name select the XML format; the count 1 is the single p
            // child.
            Assert.Equal("X:1", read("<doc xmlns='urn:t'><p/></doc>", null, null));
            // With no hints, each text format is tried in registration order until B accepts.
            Assert.Equal("A- B+", read("b2", null, null));
            // Hints claimed by two formats select neither, so the source goes to trial as if
            // unhinted.
            Assert.Equal("A- B+", read("b3", "file:///d/f.dup", "text/x-dup"));
            // A root no XML format claims (no namespace here) is tried as text; then the fallback
            // fails, as it does at once for an empty source.
            Assert.Throws<InvalidDataException>(() => read("<doc/>", null, null));
            Assert.Equal("A- B- D- E-", string.Join(" ", calls));
            Assert.Throws<InvalidDataException>(() => read("", null, null));
            Assert.Empty(calls);
            // SplitMime returns the type without its parameters and, as the helper checks, the
            // charset utf-8.
            Assert.Equal("text/xml", Mime("text/xml; charset=utf-8"));
        }

        private static string Mime(string contentType)
        {
            string mime, charset;
            FormatDispatcher.SplitMime(contentType, out mime, out charset);
            // The appended ? flags a charset other than utf-8, so a wrong split shows in the
            // expected string.
            return mime + (charset == "utf-8" ? "" : "?");
        }

        /// <summary>
        /// A placeable WMF of 200 x 100 units at 72 per inch: a red rectangle and an ellipse with
        /// a 2-unit blue pen, a line with the pen alone, and green text in a 20-unit Arial.
        /// </summary>
        internal static byte[] Wmf()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(0x9AC6CDD7u);
            w.Write((ushort)0);
            foreach (short v in new short[] { 0, 0, 200, 100, 72 })
                w.Write(v);
            w.Write(0u);
            w.Write((ushort)0);
            // The header's start is kept so its size, unknown until every record is written, can
            // be filled in afterwards.
            long header = ms.Position;
            // Three words, 1, 9 and 0x300, then a zero double word, the word 3, another zero
            // double word and a zero word; the zero double words are overwritten below.
            w.Write((ushort)1); w.Write((ushort)9); w.Write((ushort)0x300); w.Write(0u); w.Write((ushort)3); w.Write(0u); w.Write((ushort)0);
            // Each record's size counts 16-bit words: two for the size itself, one for the
            // function and one per parameter, so the rectangle's four parameters give 7.
            Action<int, short[]> rec = (f, p) => { w.Write((uint)(3 + p.Length)); w.Write((ushort)f); foreach (short v in p) w.Write(v); };
            rec(0x020B, new short[] { 0, 0 });
            rec(0x020C, new short[] { 100, 200 });
            rec(0x02FA, new short[] { 0, 2, 0, 0, 0xFF });               // pen: solid, width 2, blue
            rec(0x02FC, new short[] { 0, 0xFF, 0, 0 });                  // brush: solid red
            byte[] face = new byte[32];
            Encoding.ASCII.GetBytes("Arial").CopyTo(face, 0);
            // The font record is written by hand because it mixes nine words with a 32-byte name:
            // 3 + 9 + 16 words.
            w.Write(3u + 9 + 16); w.Write((ushort)0x02FB);
            foreach (short v in new short[] { -20, 0, 0, 0, 400, 0, 0, 0, 0 })
                w.Write(v);
            w.Write(face);
            rec(0x012D, new short[] { 0 });
            rec(0x012D, new short[] { 1 });
            rec(0x012D, new short[] { 2 });
            rec(0x041B, new short[] { 90, 190, 10, 10 });                // rectangle 10,10 - 190,90
            // Parameters run in reverse, as the rectangle's comment shows, so this box spans x 40
            // to 100 and y 20 to 80.
            rec(0x0418, new short[] { 80, 100, 20, 40 });                // ellipse
            rec(0x0214, new short[] { 50, 0 });
            rec(0x0213, new short[] { 50, 200 });
            rec(0x0209, new short[] { 0x7F00, 0 });                      // text colour green
            rec(0x012E, new short[] { 24 });                             // baseline alignment
            rec(0x0521, new short[] { 2, 0x6948, 60, 20 });              // "Hi" at 20,60
            // A record with function 0 and no parameters ends the record list.
            rec(0, new short[0]);
            long end = ms.Position;
            // header + 6 skips the three leading words and lands on the zero size written above.
            ms.Position = header + 6;
            // The size counts words from the header's start, leaving out the 22 bytes written
            // before it.
            w.Write((uint)((end - header) / 2));
            w.Write((ushort)3);
            w.Write(25u);
            return ms.ToArray();
        }

        [Fact]
        public void WmfBecomesVectorPageOrBitmapPage()
        {
            RenderContext context = NewContext();
            FormattedResult result = context.Append(Source(Wmf(), "file:///d/pic.wmf"), new Log(), null);
            Assert.Single(result.Pages);
            StatefulGraphics page = result.Pages[0].Dest;
            // The appended page is also the context's first page.
            Assert.Same(page, context.Pages[0]);
            Assert.Equal(200, page.BBox.Width, 6);
            Assert.Equal(100, page.BBox.Height, 6);
            List<DisposableGraphics> items = Elements(page);
            // There is one element per drawing record: rectangle, ellipse and line as paths, then
            // the text.
            Assert.Equal(new[] { GraphicsKind.Path, GraphicsKind.Path, GraphicsKind.Path, GraphicsKind.Text }, items.Select(i => i.Kind).ToArray());

            PathElement rect = (PathElement)items[0];
            Assert.Equal(new double[] { 1, 0, 0 }, rect.Fill.color.Components);
            Assert.Equal(new double[] { 0, 0, 1 }, rect.Stroke.color.Components);
            Assert.Equal(2, rect.Stroke.Width, 6);
            // Logical y grows downwards; the page's grows upwards.
            Assert.Equal(new[] { 10.0, 90, 190, 90, 190, 10, 10, 10 }, PointsOf(rect).SelectMany(p => new[] { p.X, p.Y }).ToArray());
            List<Point2> ellipse = PointsOf((PathElement)items[1]);
            // The ellipse's box is x 40 to 100 and y 20 to 80, so its path starts at its right
            // end, x 100, at the middle height 50, which flips to 100 − 50 = 50.
            Assert.Equal(100, ellipse[0].X, 6);
            Assert.Equal(50, ellipse[0].Y, 6);
            PathElement line = (PathElement)items[2];
            // The line is drawn with the pen alone, so it has no fill.
            Assert.Null(line.Fill);
            Assert.Equal(50, PointsOf(line)[1].Y, 6);
            TextElement text = (TextElement)items[3];
            // Only the green byte of the colour is set, 0x7F, which is 127 of 255.
            Assert.Equal(new double[] { 0, 127 / 255.0, 0 }, text.Fill.color.Components);
            Assert.Equal(20, text.Transform.Transform(0, 0).X, 6);
            // The baseline point (20, 60) flips to y 100 − 60 = 40.
            Assert.Equal(40, text.Transform.Transform(0, 0).Y, 6);
            Assert.Equal('H', text.Text.Start.Owner.Glyphs[0].Character);

            // The same bytes with RasterWmf set give a single bitmap at the same page width.
            RenderContext raster = NewContext(true);
            result = raster.Append(Source(Wmf(), "file:///d/pic.wmf"), new Log(), null);
            Assert.Equal(GraphicsKind.Bitmap, Elements(result.Pages[0].Dest).Single().Kind);
            Assert.Equal(200, result.Pages[0].Dest.BBox.Width, 6);
        }

        internal static byte[] Wmz()
        {
            MemoryStream compressed = new MemoryStream();
            // leaveOpen keeps the memory stream usable, and the using block closes the gzip stream
            // before ToArray, so its last block is written out first.
            using (GZipStream gzip = new GZipStream(compressed, CompressionMode.Compress, true))
                gzip.Write(Wmf(), 0, Wmf().Length);
            return compressed.ToArray();
        }

        [Fact]
        public void WmzIsReadAsItsWmf()
        {
            RenderContext context = NewContext();
            FormattedResult result = context.Append(Source(Wmz(), "file:///d/pic.wmz"), new Log(), null);
            // The gzip form yields the same four elements as the plain WMF.
            Assert.Equal(4, Elements(result.Pages.Single().Dest).Count);
        }

        internal static byte[] Png(int width, int height)
        {
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                // 72 per inch, the same as the WMF above.
                bitmap.SetResolution(72, 72);
                MemoryStream ms = new MemoryStream();
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return ms.ToArray();
            }
        }

        [Fact]
        public void LoadCachesByUriUntilDisposed()
        {
            RenderContext context = NewContext();
            SourceResolver resolver = context.Resources;
            Log log = new Log();
            ImageSource first = Source(Png(4, 2), "file:///d/a.png");
            FormattedResult loaded = resolver.Load(first, log, null);
            // A second cacheable source with the same URI returns the first result itself.
            Assert.Same(loaded, resolver.Load(Source(Png(4, 2), "file:///d/a.png"), log, null));
            Assert.NotSame(loaded, resolver.Load(Source(Png(4, 2), "file:///d/b.png", null, false), log, null));
            // Non-cacheable sources are loaded afresh each time, even with an identical URI.
            Assert.NotSame(resolver.Load(Source(Png(4, 2), "file:///d/b.png", null, false), log, null), resolver.Load(Source(Png(4, 2), "file:///d/b.png", null, false), log, null));
            // Loaded as a resource: a form, not a page of the document.
            Assert.Empty(context.Pages);
            // Disposing the resolver closes the streams of the sources it loaded, as the next line
            // checks, and later loads throw.
            resolver.Dispose();
            Assert.False(first.GetStream().CanRead);
            Assert.Throws<InvalidOperationException>(() => resolver.Load(first, log, null));
        }

        [Fact]
        public void FallbackReadsBitmapsAndReportsTheRest()
        {
            RenderContext context = NewContext();
            FormattedResult result = context.Append(Source(Png(4, 2), "file:///d/a.png"), new Log(), null);
            StatefulGraphics page = result.Pages.Single().Dest;
            BitmapElement bitmap = (BitmapElement)Elements(page).Single();
            // The page is the image's size at its resolution.
            Assert.Equal(page.BBox, bitmap.Position);
            // Drawing past the page grows the page's bounds, not the image's.
            page.MoveTo(-10, 0);
            page.LineTo(0, 0);
            page.StrokePath();
            // The 4 × 2 image keeps its width at twice its height, although the page now reaches
            // to x −10.
            Assert.Equal(2 * bitmap.Position.Height, bitmap.Position.Width, 6);

            Log log = new Log();
            byte[] noise = new byte[64];
            // A fixed seed keeps the noise the same on every run.
            new Random(1).NextBytes(noise);
            Assert.Throws<InvalidDataException>(() => context.Append(Source(noise, "file:///d/x.bin"), log, null));
            // The error sits inside a log stage, so Messages searches nested stages too.
            Assert.Contains("Unknown input format.", Messages(log.Root));
        }

        [Fact]
        public void ImporterAppliesResourcesAndLayersOfAPageDescription()
        {
            // A font and an image given by paths relative to the document's folder.
            string dir = Directory.CreateTempSubdirectory().FullName;
            // The file font is Courier, while the inline font f below is Helvetica, which tells
            // the two apart in the glyph check.
            File.WriteAllText(Path.Combine(dir, "g.afm"), "StartFontMetrics 4.1\nFontName Courier\nEndFontMetrics\n");
            File.WriteAllBytes(Path.Combine(dir, "j.png"), Png(2, 2));
            // With this base location, the relative URIs g.afm and j.png resolve inside the
            // temporary folder.
            RenderContext context = NewContext(false, new BaseLocation(dir));
            FormatDispatcher dispatcher = context.Resources.loader;
            // The reader is registered on the dispatcher the context already holds, and is given
            // that same dispatcher.
            dispatcher.Register(new PageDescriptionReader(dispatcher));
            string afm = Convert.ToBase64String(Encoding.ASCII.GetBytes("StartFontMetrics 4.1\nFontName Helvetica\nEndFontMetrics\n"));
            string xml = "<page xmlns='urn:page'><resources>" +
                "<calgray name='g' white-point='0.95 1 1.09' black-point='0 0 0' gamma='2'/>" +
                "<image name='i'>" + Convert.ToBase64String(Png(4, 2)) + "</image>" +
                "<font name='f'>" + afm + "</font><font name='g' uri='g.afm'/><image name='j' uri='j.png'/>" +
                "<form name='fm' bounds='0 0 10 10'><layer z-index='1'><group><path d='M 0 0 L 10 10' stroke='sRGB(0,0,1)'/></group></layer></form>" +
                "<form name='fm2' bounds='20 0 10 10'><layer z-index='1'><group/></layer></form>" +
                "<gradient name='gr' transform='1 0 0 1 0 0' shading-type='0' extend='1' start='0 0 0' end='10 0 0' " +
                "stops='0 sRGB(1,0,0) sRGB(1,0,0);1 sRGB(0,0,1) sRGB(0,0,1)'/>" +
                "</resources><layers><layer z-index='1'><group transform='1 0 0 1 5 5'>" +
                "<path d='M 0 0 L 100 0 L 100 50 Z' fill='{g}(0.5)' stroke='sRGB(1,0,0)' stroke-width='2' stroke-dasharray='3 1' stroke-dashoffset='1'/>" +
                "<group clip='M 0 0 L 9 0 L 9 9 Z' mask='{fm;fm2}'><path d='M 0 0 Q 5 10 10 0 R 50 50 10' fill='{gr}'/></group>" +
                "<text transform='1 0 0 1 30 40' fill='sRGB(0,0,0)' glyphs='Hi' fonts='{f}' advances='10;5'/>" +
                "<bitmap id='i' bounds='0 0 20 10'/>" +
                "<form form='{fm}' bounds='0 0 10 10'/>" +
                "</group></layer></layers></page>";
            // The last argument is the bounding box passed to the reader, here 200 by 100.
            FormattedResult result = context.Append(Source(Encoding.UTF8.GetBytes(xml), null), new Log(), new BoundingBox(0, 0, 200, 100));

            GroupElement root = Single(result).ActiveState.Content;
            // The group transform 1 0 0 1 5 5 moves the origin to x 5.
            Assert.Equal(5, root.Transform.Transform(0, 0).X);
            List<DisposableGraphics> items = root.Children;
            // Children come in document order: the path, the clipped group, text, bitmap and form.
            Assert.Equal(new[] { GraphicsKind.Path, GraphicsKind.Group, GraphicsKind.Text, GraphicsKind.Bitmap, GraphicsKind.Form }, items.Select(i => i.Kind).ToArray());

            PathElement shape = (PathElement)items[0];
            // The name g labels both a CalGray space and a font; in fill='{g}(0.5)' it picks the
            // colour space, with one component of 0.5.
            Assert.IsType<CalGray>(shape.Fill.color.ColorSpace);
            Assert.Equal(new double[] { 0.5 }, shape.Fill.color.Components);
            Assert.Equal(new double[] { 1, 0, 0 }, shape.Stroke.color.Components);
            Assert.Equal(2, shape.Stroke.Width);
            // The dash array 3 1 is followed by the dash offset 1.
            Assert.Equal(new double[] { 3, 1, 1 }, shape.Stroke.DashStyle.Dashes);
            // Z closes the path without adding a point, so three points remain.
            Assert.Equal(new[] { 0.0, 0, 100, 0, 100, 50 }, PointsOf(shape).SelectMany(p => new[] { p.X, p.Y }).ToArray());

            GroupElement clipped = (GroupElement)items[1];
            Assert.Single(clipped.Clip.Items);
            // A mask of two forms draws both, over both boxes.
            Assert.Equal(2, clipped.Mask.ActiveState.Content.Children.Count);
            // fm2's bounds 20 0 10 10 reach x 30, and the mask's box takes them in beside fm's 0
            // to 10.
            Assert.Equal(30, clipped.Mask.BBox.Right);
            PathElement curves = (PathElement)clipped.Children.Single();
            Assert.Equal(2, ((GradientBrush)curves.Fill.color.ColorSpace).Stops.Count);
            // The circle starts on its right.
            Assert.Equal(new Point2(60, 50), PointsOf(curves)[1]);

            TextElement text = (TextElement)items[2];
            Assert.Equal(new Point2(30, 40), text.Transform.Transform(0, 0));
            List<Dalronia.Text.TextObject.GlyphInfo> glyphs = text.Text.Start.Owner.Glyphs;
            Assert.Equal("Hi", new string(glyphs.Select(g => g.Character).ToArray()));
            // Advances come from advances='10;5', one per glyph.
            Assert.Equal(new[] { 10.0, 5 }, glyphs.Select(g => g.Advance).ToArray());
            // The glyphs use the inline Helvetica font named f, not the Courier file.
            Assert.Equal("Helvetica", glyphs[0].Font.FontName);

            BitmapElement bitmap = (BitmapElement)items[3];
            Assert.IsType<Dalronia.Drawing.Graphics.ImageSource>(bitmap.Bitmap);
            // The width comes from the bitmap's bounds, 20, not from the 4-pixel image.
            Assert.Equal(20, bitmap.Position.Width);
            FormGraphics form = (FormGraphics)items[4];
            // The form element refers to fm, whose content holds its single path.
            Assert.Equal(GraphicsKind.Path, ((GroupElement)form.Form.Content).Children.Single().Kind);
            Directory.Delete(dir, true);
        }

        private static StatefulGraphics Single(FormattedResult result)
        {
            return result.Pages.Single().Dest;
        }

        private static string Messages(LogStage stage)
        {
            StringBuilder text = new StringBuilder();
            // Walks the children in order, adding each error's message on its own line and
            // descending into nested stages.
            foreach (LogEntry entry in stage.Children)
            {
                if (entry is LogError)
                    text.Append(((LogError)entry).Message).Append('\n');
                if (entry is LogStage)
                    text.Append(Messages((LogStage)entry));
            }
            return text.ToString();
        }
    }
}
