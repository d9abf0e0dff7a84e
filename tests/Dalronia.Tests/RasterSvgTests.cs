using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Dalronia.Configuration;
using Dalronia.Drawing;
using Dalronia.Drawing.Colors;
using Dalronia.Drawing.Fonts;
using Dalronia.Drawing.OptionalContent;
using Dalronia.Export;
using Dalronia.Export.Svg;
using Dalronia.Mapping;
using Dalronia.Text;
using Xunit;
using FontStyle = Dalronia.Mapping.FontStyle;

namespace Dalronia.Tests
{
    public class RasterSvgTests
    {
        private static readonly Color2 Red = Rgb(1, 0, 0), Blue = Rgb(0, 0, 1), Yellow = Rgb(1, 1, 0);

        private static Color2 Rgb(double r, double g, double b)
        {
            return new Color2(sRGB.Instance, new[] { r, g, b });
        }

        /// <summary>
        /// Rasters are made at 72 dpi: libgdiplus places DrawString text right only where a point
        /// is a pixel (elsewhere it leaves out the page unit's scale).
        /// </summary>
        private static RenderContext NewContext()
        {
            DocumentConfiguration config = new DocumentConfiguration();
            config[ConfigurationKey.DocumentOptions] = new Dalronia.Configuration.DocumentOptions { MaxResolution = 72 };
            return new RenderContext(new FormatDispatcher(false, null, new FontSource()), config);
        }

        private static void Fill(StatefulGraphics g, Color2 color, double l, double b, double r, double t)
        {
            g.SetFillColor(color);
            g.Rect(l, b, r, t);
            g.FillPath();
        }

        private static TextLayout Layout(string text, double size)
        {
            TextBuilder builder = new TextBuilder();
            TextRun start = builder.Mark;
            builder.Append(text, new TextStyle(new FontDescriptor(new FontFamily2("Helvetica"), 400, FontStyle.Regular, 100, FontWeight.Normal, FontSlant.Normal, false), size));
            TextLayout layout = new TextLayout(start, builder.Mark);
            builder.Finish(0, false, new FontSource());
            return layout;
        }

        /// <summary>
        /// A 100 x 100 page: red square lower left, a 2 x 2 blue image lower right, yellow clipped
        /// to the left third of the top half, a hidden layer's magenta square and green text.
        /// </summary>
        private static Page DrawPage(RenderContext context)
        {
            Page page = context.Pages.Add(new BoundingBox(0, 0, 100, 100));
            Fill(page, Red, 10, 10, 40, 40);
            Bitmap image = new Bitmap(2, 2);
            using (Graphics g = Graphics.FromImage(image))
                g.Clear(Color.Blue);
            page.DrawImage(new Dalronia.Drawing.Graphics.ImageSource(image), new BoundingBox(60, 10, 90, 40));
            int level = page.Save();
            page.Rect(0, 50, 30, 100);
            page.IntersectClip();
            Fill(page, Yellow, 0, 50, 100, 100);
            page.Restore(level);
            OptionalContentEntry hidden = context.OC.Add("Hidden", null);
            context.OC.Default.States[hidden] = false;
            int section = page.BeginOptionalContent(hidden);
            Fill(page, Rgb(1, 0, 1), 60, 42, 90, 58);
            page.RestoreTo(section);
            page.SetFillColor(Rgb(0, 0.5, 0));
            page.DrawText(Layout("HH", 30), 40, 60, TextFormat.Normal);
            return page;
        }

        private static void AssertPage(Bitmap bitmap, int scale = 1)
        {
            Func<int, int, Color> at = (x, y) => bitmap.GetPixel(x * scale, (100 - y) * scale);
            Assert.Equal(Color.Red.ToArgb(), at(25, 25).ToArgb());
            Assert.Equal(Color.Blue.ToArgb(), at(75, 25).ToArgb());
            Assert.Equal(Color.Yellow.ToArgb(), at(15, 75).ToArgb());
            Assert.NotEqual(Color.Yellow.ToArgb(), at(45, 75).ToArgb());
            Assert.NotEqual(Color.Magenta.ToArgb(), at(75, 50).ToArgb());
            // The text, right of x 40 in the top half (on a 96 dpi target libgdiplus sets it higher).
            Assert.Contains(Enumerable.Range(40 * scale, 60 * scale).SelectMany(x => Enumerable.Range(0, 50 * scale).Select(y => bitmap.GetPixel(x, y))),
                c => c.G > 100 && c.R < 80 && c.B < 80);
        }

        [Fact]
        public void CapsAreDrawnAsAskedAndTextWithoutAFillColourIsBlack()
        {
            RenderContext context = NewContext();
            Page page = context.Pages.Add(new BoundingBox(0, 0, 100, 100));
            page.SetStrokeColor(Red);
            foreach (var line in new[] { (Cap: LineCap2.Cut, Y: 20.0), (Cap: LineCap2.Projecting, Y: 50.0) })
            {
                page.SetLineWidth(10);
                page.State.Stroke.LineCap = line.Cap;
                page.MoveTo(20, line.Y);
                page.LineTo(80, line.Y);
                page.StrokePath();
            }
            // Text and a line without a colour are black; the text must leave the shared black
            // brush usable for the line.
            page.SetFillColor((Color2)null);
            page.DrawText(Layout("H", 20), 40, 70, TextFormat.Normal);
            // Text painted in no part (invisible text) leaves the page as it is.
            page.DrawText(Layout("HH", 20), new AffineTransform(1, 0, 0, 1, 65, 60), TextFormat.Normal, 0);
            page.SetStrokeColor((Color2)null);
            page.MoveTo(10, 90);
            page.LineTo(30, 90);
            page.StrokePath();
            MemoryStream stream = new MemoryStream();
            new GdiRenderer(context).Save(stream, ImageFormat.Png, new Log(), 1);
            using (Bitmap bitmap = new Bitmap(stream))
            {
                // A flat cap stops at the end of the line; a projecting one goes on by half the
                // width, square, so it fills the corner a round cap leaves out.
                Assert.Equal(0, bitmap.GetPixel(17, 80).A);
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(24, 80).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), bitmap.GetPixel(16, 46).ToArgb());
                Assert.Equal(Color.Black.ToArgb(), bitmap.GetPixel(20, 10).ToArgb());
                Assert.Contains(Enumerable.Range(40, 20).SelectMany(x => Enumerable.Range(0, 50).Select(y => bitmap.GetPixel(x, y))),
                    c => c.A == 255 && c.R + c.G + c.B < 100);
                Assert.DoesNotContain(Enumerable.Range(62, 38).SelectMany(x => Enumerable.Range(20, 25).Select(y => bitmap.GetPixel(x, y))),
                    c => c.A != 0);
            }
        }

        private class ProgramFont : Dalronia.Mapping.Font
        {
            public ProgramFont(byte[] program, string familyName) : base(program)
            {
                family = FontFamilyNames.Type1;
                boldBase = familyName;
            }

            public override void Close() { }
            internal override void WriteSubset(System.Collections.Generic.List<int> glyphs, FontSaveOptions options) { }
            public override Dalronia.Mapping.Instances.Encoding Encoding => null;
            public override GlyphMap Glyphs => null;
            public override IFontDescriptor Descriptor => null;
            public override int Ascent => 0;
            public override int Descent => 0;
            public override int CapHeight => 0;
            public override int XHeight => 0;
            public override int Width(int glyph) => 0;
            public override Rectangle BBox(int glyph) => Rectangle.Empty;
            public override Dalronia.Mapping.Font Clone() => this;
        }

        [Fact]
        public void FontCacheKeepsTheStyleAndTakesTheFamilyAProgramAdds()
        {
            using (GlyphFontCache cache = new GlyphFontCache())
            {
                // A standard font has no program and falls back to Arial, bold italic still.
                Dalronia.Drawing.Text.TextRenderer.TextRun run = new Dalronia.Drawing.Text.TextRenderer.TextRun { Font = new StandardFont(StandardFontKind.HelveticaBoldOblique), FontSize = new[] { 12.0 } };
                Assert.Equal(System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic, cache.GetFont(run).Style);
                // A program whose family GDI+ names otherwise (with a space) is used at every size.
                run.Font = new ProgramFont(File.ReadAllBytes("/usr/share/fonts/truetype/dejavu/DejaVuSerif.ttf"), "DejaVuSerif");
                Assert.Equal("DejaVu Serif", cache.GetFont(run).FontFamily.Name);
                run.FontSize = new[] { 20.0 };
                Assert.Equal("DejaVu Serif", cache.GetFont(run).FontFamily.Name);
            }
        }

        [Fact]
        public void TiffWriterWritesAPageInColourAndMakesItBitonal()
        {
            // libgdiplus has neither SaveAdd nor a 1-bit TIFF encoder: here a first page is
            // written, in colour, while the steps that append and flush pages (and so Save) and the
            // saving of bitonal pages throw NotImplementedException.
            RenderContext context = NewContext();
            Page page = context.Pages.Add(new BoundingBox(0, 0, 50, 50));
            // Dark yellow has no blue: it is dark, black when bitonal.
            Fill(page, Rgb(0.6, 0.6, 0), 0, 0, 25, 50);
            MemoryStream stream = new MemoryStream();
            TiffWriter writer = new TiffWriter(context);
            writer.BeginDocument(stream, new Log(), 1);
            writer.WritePage(page);
            stream.Position = 0;
            using (Bitmap tiff = new Bitmap(stream))
            {
                // The page as rendered has its resolution; libgdiplus keeps none in a TIFF.
                tiff.SetResolution(72, 72);
                using (Bitmap bitonal = writer.ToBitonal(tiff))
                {
                    Assert.Equal(ImageFormat.Tiff.Guid, tiff.RawFormat.Guid);
                    Assert.Equal(Color.FromArgb(153, 153, 0).ToArgb(), tiff.GetPixel(10, 25).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), tiff.GetPixel(40, 25).ToArgb());
                    Assert.Equal(PixelFormat.Format1bppIndexed, bitonal.PixelFormat);
                    Assert.Equal(Color.Black.ToArgb(), bitonal.GetPixel(10, 25).ToArgb());
                    Assert.Equal(Color.White.ToArgb(), bitonal.GetPixel(40, 25).ToArgb());
                }
            }
        }

        [Fact]
        public void SvgExporterWritesEachPageAsSvg()
        {
            RenderContext context = NewContext();
            Page page = DrawPage(context);
            // A form placed, scaled by 2, and a stroked, dashed path with an even-odd fill.
            StatefulGraphics form = context.Forms.Add(new BoundingBox(0, 0, 10, 10));
            Fill(form, Blue, 0, 0, 10, 10);
            page.ApplyState(form.ActiveState, new BoundingBox(50, 50, 70, 70));
            page.SetStrokeColor(Red);
            page.SetLineWidth(2);
            page.SetDashArray(3, 1);
            page.SetLineJoin(LineCap2.Round);
            page.State.Stroke.LineCap = LineCap2.Projecting;
            page.Concatenate(new AffineTransform(1, 0, 0, 1, 5, 0));
            page.Rect(0, 0, 10, 10);
            page.SetEvenOddFillMode();
            page.FillStrokePath();
            context.Pages.Add(new BoundingBox(0, 0, 50, 20));

            MemoryStream stream = new MemoryStream();
            new SvgExporter(context).Save(stream, new Log(), 1);
            stream.Position = 0;
            XNamespace ns = "http://www.w3.org/2000/svg";
            XElement svg = XDocument.Load(stream).Root;
            Func<XElement, string, string> a = (e, name) => (string)e.Attribute(name);
            XElement[] pages = svg.Elements(ns + "svg").ToArray();
            Assert.Equal(2, pages.Length);
            Assert.Equal(a(pages[0], "height"), a(pages[1], "y"));
            XElement[] paths = pages[0].Descendants(ns + "path").ToArray();
            Assert.Equal("M 10,90 L 40,90 L 40,60 L 10,60 Z", a(paths[0], "d"));
            Assert.Equal("#FF0000", a(paths[0], "fill"));
            // The page's y axis is flipped: the yellow fill, clipped to the left, is in the top half.
            XElement clipped = paths.Single(p => a(p, "fill") == "#FFFF00").Parent;
            string clip = a(clipped, "clip-path").Substring(5).TrimEnd(')');
            Assert.Equal("M 0,50 L 30,50 L 30,0 L 0,0 Z", a(pages[0].Descendants(ns + "clipPath").Single(c => a(c, "id") == clip).Element(ns + "path"), "d"));
            XElement stroked = paths.Single(p => a(p, "stroke") != null);
            Assert.Equal(new[] { "M 0,100 L 10,100 L 10,90 L 0,90 Z", "#FF0000", "round", "square", "2", "3,1", "evenodd", "matrix(1 0 0 1 5 0)" },
                new[] { "d", "stroke", "stroke-linejoin", "stroke-linecap", "stroke-width", "stroke-dasharray", "fill-rule" }.Select(n => a(stroked, n)).Append(a(stroked.Parent, "transform")));
            // The form is defined once and placed by a use element that maps its box on the page.
            XElement placed = pages[0].Descendants(ns + "use").Single(u => a(u, "transform") != "matrix(1 0 0 1 0 0)");
            Assert.Equal("matrix(2 0 0 2 50 -150)", a(placed, "transform"));
            Assert.Equal("#0000FF", a(pages[0].Descendants(ns + "g").Single(g => "#" + a(g, "id") == a(placed, "href")).Descendants(ns + "path").Single(), "fill"));
            XElement text = pages[0].Descendants(ns + "text").Single();
            Assert.Equal("matrix(1 0 0 1 40 -60)", a(text, "transform"));
            Assert.Equal(new[] { "HH", "0", "100", "Helvetica", "30" },
                new[] { text.Value }.Concat(new[] { "x", "y", "font-family", "font-size" }.Select(n => a(text.Element(ns + "tspan"), n))));
            Assert.StartsWith("data:image/png;base64,", a(pages[0].Descendants(ns + "image").Single(), "href"));
            Assert.DoesNotContain(paths, p => a(p, "fill") == "#FF00FF");
        }

        private class ArcExporter : SvgExporter
        {
            public ArcExporter(RenderContext context) : base(context)
            {
            }

            public string Arc(double x, double y, double r, double startAngle, double endAngle)
            {
                pathBuilder = new System.Text.StringBuilder();
                EllipticArc(x, y, r, r, startAngle, endAngle, false);
                return pathBuilder.ToString();
            }
        }

        [Fact]
        public void SvgArcRunsOnItsEllipseAroundTheCentre()
        {
            // A quarter of the circle of radius 5 around (10, 10), from angle 0 to a right angle.
            Assert.Equal("M 15,10 A 5 5 0 0 0 10 15 ", new ArcExporter(NewContext()).Arc(10, 10, 5, 0, Math.PI / 2));
        }

        [Fact]
        public void SaveWritesTheFirstPageAsPngBmpAndJpeg()
        {
            RenderContext context = NewContext();
            DrawPage(context);
            foreach (ImageFormat format in new[] { ImageFormat.Png, ImageFormat.Bmp, ImageFormat.Jpeg })
            {
                MemoryStream stream = new MemoryStream();
                new GdiRenderer(context).Save(stream, format, new Log(), 1);
                stream.Position = 0;
                using (Bitmap bitmap = new Bitmap(stream))
                {
                    Assert.Equal(format.Guid, bitmap.RawFormat.Guid);
                    Assert.Equal(100, bitmap.Width);
                    if (format != ImageFormat.Jpeg)
                        AssertPage(bitmap);
                    else
                        Assert.True(bitmap.GetPixel(25, 75).R > 200 && bitmap.GetPixel(25, 75).G < 60);
                }
            }
        }

        [Fact]
        public void RenderPageDrawsThePageIntoGraphics()
        {
            RenderContext context = NewContext();
            DrawPage(context);
            using (Bitmap bitmap = new Bitmap(200, 200))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    new GdiRenderer(context).RenderPage(g, new RectangleF(0, 0, 200, 200), 0);
                AssertPage(bitmap, 2);
            }
        }
    }
}
