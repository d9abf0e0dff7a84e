/*
 * xUnit tests that build small documents in a RenderContext, write them with PdfDocumentWriter and
 * read the bytes back through CosDocument to check the catalog, page and trailer objects. Every
 * save goes through the Save helper. Save hands the bytes to qpdf when it is installed, and Render
 * turns page 1 into an RGB lookup through pdftoppm, so pixel checks run only where poppler exists
 * and are skipped otherwise. The out PdfOutputSettings from NewContext is the same object stored
 * in the context's configuration, so tests change security and conformance on it before the writer
 * is created. Navigation helpers such as Catalog, Page, Get and String cast directly and throw
 * when the structure differs from what a test expects.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Dalronia.Configuration;
using Dalronia.Drawing;
using Dalronia.Drawing.Colors;
using Dalronia.Drawing.Destinations;
using Dalronia.Drawing.Jumps;
using Dalronia.Drawing.OptionalContent;
using Dalronia.Export;
using Dalronia.Export.Output.Graphics;
using Dalronia.Export.Svg;
using Dalronia.Mapping;
using Dalronia.PDF;
using Dalronia.PDF.Cos;
using Dalronia.Text;
using Xunit;

namespace Dalronia.Tests
{
    public class PdfWriterTests
    {
        private static RenderContext NewContext(out PdfOutputSettings settings)
        {
            // The settings and options objects are each put into Config under their own key. A
            // test that mutates settings afterwards therefore changes what the writer reads. The
            // creation date is fixed rather than taken from the clock.
            RenderContext context = new RenderContext(new FormatDispatcher(false, null, new FontSource()), new DocumentConfiguration());
            Configuration.DocumentOptions options = new Configuration.DocumentOptions { CreationDate = "2024-01-31 14:25:00" };
            settings = new PdfOutputSettings(new SecuritySettings(), options);
            context.Config[ConfigurationKey.PdfOutput] = settings;
            context.Config[ConfigurationKey.DocumentOptions] = options;
            return context;
        }

        // A page with a red square, a line of text and a link.
        private static RenderContext TextPage(out PdfOutputSettings settings)
        {
            // Page size is 200 by 200 points, so the square, the text baseline at y 150 and the
            // link box all fall inside it.
            RenderContext context = NewContext(out settings);
            Page page = NewPage(context);
            Fill(page, Rgb(1, 0, 0), 10, 10, 40, 40);
            Text(page, "Secret", 10, 150);
            page.Layers.Add(new Link(new BoundingBox(10, 70, 60, 90), null, new UriAction("http://example.com/"), null));
            return context;
        }

        private static Page NewPage(RenderContext context)
        {
            // A 200 by 200 box, which pdftoppm at 72 dpi renders as 200 by 200 pixels. That
            // one-to-one scale is what lets the pixel checks use point coordinates directly.
            return context.Pages.Add(new BoundingBox(0, 0, 200, 200));
        }

        /// <summary>
        /// The four numbers are corner coordinates, not a width and height: 10, 10, 40, 40 is a
        /// 30-point square. The fill color must be set before the path is filled.
        /// </summary>
        private static void Fill(StatefulGraphics graphics, Color2 color, double left, double bottom, double right, double top)
        {
            graphics.SetFillColor(color);
            graphics.Rect(left, bottom, right, top);
            graphics.FillPath();
        }

        private static Color2 Rgb(double r, double g, double b, double alpha = 1)
        {
            // Alpha comes first in Color2's constructor. With the default alpha of 1 the fill is
            // opaque, and an alpha below 1 gives a translucent fill.
            return new Color2(alpha, DeviceRGB.Instance, new double[] { r, g, b });
        }

        private static void Text(Page page, string text, double x, double y, DrawingDefaults mode = DrawingDefaults.Fill)
        {
            TextStyle style = new TextStyle(new FontDescriptor(new FontFamily2("Helvetica"), 400, FontStyle.Regular, 100, FontWeight.Normal, FontSlant.Normal, false), 20);
            TextBuilder builder = new TextBuilder();
            // The text layout spans the builder's marks before and after the append. DrawText is
            // called before builder.Finish.
            TextRun start = builder.Mark;
            builder.Append(text, style);
            page.DrawText(new TextLayout(start, builder.Mark), new AffineTransform(1, 0, 0, 1, x, y), TextFormat.Normal, mode);
            builder.Finish(0, false, new FontSource());
        }

        // Saves and, where qpdf is installed, checks the file (0: clean; -1: no qpdf).
        private static byte[] Save(PdfDocumentWriter writer, Log log = null)
        {
            // Saved at level 1 into memory. The bytes are also copied to a temp file because qpdf
            // only reads from a path.
            MemoryStream output = new MemoryStream();
            writer.Save(output, log ?? new Log(), 1);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, output.ToArray());
            int check = Run("qpdf", "--check " + path);
            File.Delete(path);
            // Any other exit code fails the test, including qpdf's warning and error codes.
            Assert.True(check == 0 || check == -1, "qpdf --check: " + check);
            return output.ToArray();
        }

        private static int Run(string tool, string arguments)
        {
            try
            {
                // Standard output is drained before WaitForExit so the child process does not
                // stall on a full pipe.
                using (Process process = Process.Start(new ProcessStartInfo(tool, arguments) { RedirectStandardOutput = true, RedirectStandardError = true }))
                {
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Win32Exception)
            {
                // Process.Start throws Win32Exception when the tool cannot be found, and this
                // becomes the -1 that callers treat as a missing tool.
                return -1;
            }
        }

        // Page 1 as pdftoppm renders it at a pixel a point: the RGB at a point (origin bottom
        // left). Null without poppler.
        private static Func<double, double, int[]> Render(byte[] pdf)
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            try
            {
                File.WriteAllBytes(Path.Combine(dir, "a.pdf"), pdf);
                // Renders only page 1 at 72 dpi. A nonzero exit, including -1 when pdftoppm is
                // absent, makes the caller skip its pixel checks.
                if (Run("pdftoppm", "-r 72 -f 1 -l 1 " + Path.Combine(dir, "a.pdf") + " " + Path.Combine(dir, "p")) != 0)
                    return null;
                byte[] ppm = File.ReadAllBytes(Directory.GetFiles(dir, "p*.ppm")[0]);
                // The PPM header holds a magic word, width, height and maximum value separated by
                // spaces or newlines. Only the width and height fields are parsed.
                string[] header = Encoding.ASCII.GetString(ppm, 0, 20).Split(new[] { ' ', '\n' }, 5);
                // Pixel data is taken to be the last width*height*3 bytes, so data is the header
                // length however many digits the size fields have.
                int width = int.Parse(header[1]), height = int.Parse(header[2]), data = ppm.Length - width * height * 3;
                // PPM rows run top down, so y is flipped. For example, pixel(25, 25) on a
                // 200-pixel page reads row 175, column 25, at byte data + (175*200+25)*3. The
                // lambda holds the byte array, so deleting the directory afterwards does not
                // affect it.
                return (x, y) => ppm.Skip(data + ((height - (int)y) * width + (int)x) * 3).Take(3).Select(b => (int)b).ToArray();
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        private static bool Near(int[] rgb, int r, int g, int b)
        {
            // Each channel must differ by less than 40, which absorbs anti-aliasing and color
            // conversion. For example, a 50% gray renders as about 128 and passes for 128, 128,
            // 128.
            return Math.Abs(rgb[0] - r) < 40 && Math.Abs(rgb[1] - g) < 40 && Math.Abs(rgb[2] - b) < 40;
        }

        private static PDFDict Catalog(CosDocument cos)
        {
            return (PDFDict)cos.Trailer.Get("Root");
        }

        private static PDFDict Page(CosDocument cos, int index)
        {
            // Indexes the root Pages node's Kids array directly, so it addresses pages only while
            // the page tree has a single level.
            return (PDFDict)((PDFArray)((PDFDict)Catalog(cos).Get("Pages")).Get("Kids")).Get(index);
        }

        private static string Content(PDFDict page)
        {
            // Expects Contents to be a single stream. The decoded bytes go through Latin-1 so each
            // byte maps to one character and operators can be matched as text.
            return Encoding.Latin1.GetString(((PDFStream)page.Get("Contents")).GetDecodedData());
        }

        private static string String(PDFObject value)
        {
            // The value is resolved before the cast, so both a direct string and a reference to
            // one are accepted.
            return Encoding.Latin1.GetString(((PDFString)value.Resolve()).Value);
        }

        private static PDFObject Get(PDFObject value, params object[] path)
        {
            foreach (object step in path)
                value = step is string ? ((PDFDict)value).Get((string)step) : ((PDFArray)value).Get((int)step);
            return value;
        }

        /// <summary>
        /// Draws one feature per region of a 200 by 200 page, then checks the content stream for
        /// operators and, when pdftoppm is available, the rendered colors at the middle of each
        /// region.
        /// </summary>
        [Fact]
        public void WritesPagesThatRenderAsDrawn()
        {
            PdfOutputSettings settings;
            RenderContext context = NewContext(out settings);
            Page page = NewPage(context);
            Color2[] colors =
            {
                new Color2(DeviceGray.Instance, new double[] { 0.5 }), Rgb(1, 0, 0),
                new Color2(DeviceCMYK.Instance, new double[] { 1, 0, 0, 0 }), new Color2(sRGB.Instance, new double[] { 0, 1, 0 })
            };
            // Four squares with centers at x 25, 65, 105 and 145, in gray, RGB, CMYK and sRGB. The
            // gray renders near 128 and the CMYK cyan renders low in red and high in blue.
            for (int i = 0; i < 4; i++)
                Fill(page, colors[i], 10 + 40 * i, 10, 40 + 40 * i, 40);
            // Half-transparent blue over white renders near 128, 128, 255.
            Fill(page, Rgb(0, 0, 1, 0.5), 10, 50, 40, 80);
            // A gradient from black at x 50 to white at x 120, so x 55 must be dark and x 115
            // bright.
            GradientBrush gradient = new GradientBrush(new GradientOrigin(50, 0), Rgb(0, 0, 0), new GradientOrigin(120, 0), Rgb(1, 1, 1), default(ShadingParams.ShadingType), null);
            Fill(page, new ShadingParams(gradient, 1), 50, 50, 120, 80);
            // The clip is bracketed by Save and Restore. The red fill, which spans x 120 to 170,
            // shows only inside 130 to 160, so x 125 stays white and x 145 is red.
            int level = page.Save();
            page.Rect(130, 50, 160, 80);
            page.IntersectClip();
            Fill(page, Rgb(1, 0, 0), 120, 45, 170, 85);
            page.Restore(level);
            // The inner rectangle is still on the path when the outer square is filled with the
            // even-odd rule. This leaves a white hole at x 30 inside the black square at x 15.
            page.Rect(20, 100, 40, 120);
            page.SetEvenOddFillMode();
            Fill(page, Rgb(0, 0, 0), 10, 90, 50, 130);
            // A form drawing a 10 by 10 blue square is applied into the 60-100 by 90-130 box, and
            // the blue is checked at pixel (80, 110).
            StatefulGraphics form = context.Forms.Add(null);
            Fill(form, Rgb(0, 0, 1), 0, 0, 10, 10);
            page.ApplyState(form.ActiveState, new BoundingBox(60, 90, 100, 130));
            // A 2 by 1 bitmap stretched over x 110 to 150, so its left half is red at x 120 and
            // its right half blue at x 140.
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(2, 1);
            bitmap.SetPixel(0, 0, System.Drawing.Color.Red);
            bitmap.SetPixel(1, 0, System.Drawing.Color.Blue);
            page.DrawImage(new Dalronia.Drawing.Graphics.ImageSource(bitmap), new BoundingBox(110, 90, 150, 130));
            page.SetStrokeColor(Rgb(0, 0, 0));
            page.SetLineWidth(6);
            page.SetLineJoin(LineCap2.Round);
            // A 6-point dashed line with round caps. The rendered check accepts black at either x
            // 50 or x 55 so that one of them lands on a dash.
            page.SetDashArray(10, 5);
            page.State.Stroke.LineCap = LineCap2.Round;
            page.MoveTo(10, 145);
            page.LineTo(100, 145);
            page.LineTo(100, 155);
            page.StrokePath();
            Text(page, "Hello", 10, 170);
            // A visible fill under a fully transparent stroke still shows.
            page.SetStrokeColor(Rgb(0, 0, 0, 0));
            Text(page, "Ghost", 110, 170, DrawingDefaults.FillStroke);
            // A form copied from another file, under a group's transform.
            PDFStream copied = new PDFStream(new CosDocument(), new byte[0]);
            copied["Subtype"] = new PDFName("Form");
            PDFArray box = new PDFArray();
            foreach (int corner in new[] { 0, 0, 10, 10 })
                box.Add(new PDFNumber(corner));
            copied["BBox"] = box;
            page.ActiveState.Content.Children.Add(new Dalronia.PDF.Cos.PDFProcessor.PDFGrCustomObj(new AffineTransform(1, 0, 0, 1, 3, 4), copied));
            // A group under a soft mask of 50% gray, holding a square and a group without a mask.
            StatefulGraphics mask = context.Forms.Add(new BoundingBox(0, 0, 200, 200));
            Fill(mask, new Color2(DeviceGray.Instance, new double[] { 0.5 }), 0, 0, 200, 200);
            StatefulGraphics squares = context.Forms.Add(null);
            Fill(squares, Rgb(1, 0, 0), 170, 90, 190, 110);
            // The mask is a 200 by 200 form of 50% gray. The red square at 170-190 by 90-110
            // therefore shows half strength over white, near 255, 128, 128.
            GroupElement outer = new GroupElement(AffineTransform.Identity, null, null) { Mask = mask };
            GroupElement inner = new GroupElement(AffineTransform.Identity, null, null);
            // The square's drawing element is taken from the first group of the squares form and
            // moved into outer, next to the empty inner group.
            outer.Children.Add(((GroupElement)squares.ActiveState.Content.Children[0]).Children[0]);
            outer.Children.Add(inner);
            page.ActiveState.Content.Children.Add(outer);

            Log log = new Log();
            byte[] pdf = Save(new PdfDocumentWriter(context), log);
            // A default save finds the bundled sRGB profile and logs nothing.
            Assert.Empty(((LogStage)log.Root.Children[0]).Children);
            string content = Content(Page(new CosDocument(pdf), 0));
            // Each expected operator must appear somewhere in the stream. The hex strings before
            // Tj are the glyph codes of the two text runs.
            foreach (string op in new[] { "0.5 g", "1 0 0 rg", "1 0 0 0 k", "/CS0 cs", "/Pattern cs", "W n", "f*", "[10 5 ] 0 d", "1 J", "1 j", "/X0 Do", "<48656C6C6F> Tj", "<47686F7374> Tj" })
                Assert.Contains(op, content);
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(content, "1 0 0 1 3 4 cm"));
            // Save and restore operators must pair up: lines that are exactly q equal lines that
            // are exactly Q.
            Assert.Equal(content.Split('\n').Count(l => l == "q"), content.Split('\n').Count(l => l == "Q"));

            Func<double, double, int[]> pixel = Render(pdf);
            if (pixel == null)
                return;
            Assert.True(Near(pixel(25, 25), 128, 128, 128) && Near(pixel(65, 25), 255, 0, 0) && Near(pixel(145, 25), 0, 255, 0));
            Assert.True(pixel(105, 25)[0] < 40 && pixel(105, 25)[2] > 200);
            Assert.True(Near(pixel(25, 65), 128, 128, 255));
            Assert.True(pixel(55, 65)[0] < 60 && pixel(115, 65)[0] > 200);
            Assert.True(Near(pixel(125, 65), 255, 255, 255) && Near(pixel(145, 65), 255, 0, 0));
            Assert.True(Near(pixel(15, 110), 0, 0, 0) && Near(pixel(30, 110), 255, 255, 255));
            Assert.True(Near(pixel(80, 110), 0, 0, 255));
            Assert.True(Near(pixel(120, 110), 255, 0, 0) && Near(pixel(140, 110), 0, 0, 255));
            Assert.True(Near(pixel(180, 100), 255, 128, 128));
            Assert.True(Near(pixel(50, 145), 0, 0, 0) || Near(pixel(55, 145), 0, 0, 0));
            // Some pixel of each text run's row is dark. The Ghost run must show through its fully
            // transparent stroke.
            Assert.Contains(Enumerable.Range(10, 50), x => pixel(x, 175)[0] < 100);
            Assert.Contains(Enumerable.Range(110, 50), x => pixel(x, 175)[0] < 100);
        }

        /// <summary>
        /// Exercises catalog-level output across three pages: page labels, outlines, named
        /// destinations, links, optional content, embedded files and document info, with one render
        /// check for layer visibility.
        /// </summary>
        [Fact]
        public void WritesOutlinesDestinationsLinksLabelsLayersFilesAndInfo()
        {
            PdfOutputSettings settings;
            RenderContext context = NewContext(out settings);
            Page[] pages = { NewPage(context), NewPage(context), NewPage(context) };
            pages[0].Numbering = new FormattedNumber.RomanFormat(1, null, null, false);
            pages[1].Numbering = new FormattedNumber.DecimalFormat(1, "A-", null);
            pages[2].Numbering = new FormattedNumber.RepeatedLetterFormat(1, null, null, "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
            // Resolving the fragment creates a named target "intro". Its position on page 2 (box
            // top 150) becomes the named destination checked later.
            GotoPair intro = (GotoPair)context.Names.ResolveUri("#intro", null, false, null);
            ((TagLayout)intro.Label).AddPosition(pages[1], new BoundingBox(0, 100, 50, 150));
            GotoPair fit = new GotoPair(new PageDestination(PageDestination.DestinationMode.FitH, pages[2], 0, 0, 0, 120, 0), null);
            LegendEntry chapter = new LegendEntry("Chapter", BookmarkStyle.Bold, Rgb(1, 0, 0), null, intro, true, context);
            chapter.Entries.Items.Add(new LegendEntry("Section", BookmarkStyle.Italic, null, null, fit, true, context));
            context.Bookmarks.Items.Add(chapter);
            context.Bookmarks.Items.Add(new LegendEntry("Web", (BookmarkStyle)0, null, null, new UriAction("http://example.com/"), true, context));
            pages[0].Layers.Add(new Link(new BoundingBox(10, 10, 60, 30), null, intro, null));
            pages[0].Layers.Add(new Link(new BoundingBox(10, 40, 60, 60), null, fit, null));
            pages[0].Layers.Add(new Link(new BoundingBox(10, 70, 60, 90), null, new UriAction("http://example.com/"), null));
            OptionalContentEntry notes = context.OC.Add("Notes", null);
            OptionalContentEntry draft = context.OC.Add("Draft", null);
            context.OC.Default.BaseState = true;
            context.OC.Default.States[draft] = false;
            context.OC.Default.Order = new OrderEntry { Label = "Layers" };
            context.OC.Default.Order.Items.Add(new OrderEntry { Group = notes });
            // One rule per blue box, in bands y 130-170, 80-120 and 30-70. With Notes on and Draft
            // off, AnyOn and the Or with AllOff(draft) are true, and the bare Draft rule is false.
            OptionalContentExpression[] rules = { context.OC.AnyOn(notes, draft), context.OC.Or(notes, context.OC.AllOff(draft)), draft };
            for (int i = 0; i < 3; i++)
            {
                // Each box is drawn between BeginOptionalContent and RestoreTo, so each sits in
                // its own marked section with its own property name, OC0 to OC2.
                int section = pages[0].BeginOptionalContent(rules[i]);
                Fill(pages[0], Rgb(0, 0, 1), 100, 130 - 50 * i, 150, 170 - 50 * i);
                pages[0].RestoreTo(section);
            }
            // A bookmark and a destination copied from another file, with an indirect action.
            CosDocument source = new CosDocument();
            PDFDict imported = new PDFDict(source), action = new PDFDict(source);
            imported["Title"] = new PDFString(Encoding.ASCII.GetBytes("Imported"));
            action["S"] = new PDFName("URI");
            action["URI"] = new PDFString(Encoding.ASCII.GetBytes("http://example.org/"));
            // The action is added as an indirect object of the source document, so the bookmark
            // refers to it by reference rather than containing it.
            imported["A"] = source.AddIndirect(action);
            context.Bookmarks.Items.Add(new Dalronia.PDF.Cos.CosLevel.CosBookmark(imported, context));
            context.Bookmarks.Items.Add(new LegendEntry("Plain", (BookmarkStyle)0, null, null, null, true, context));
            PDFArray fitFirst = new PDFArray();
            fitFirst.Add(new PDFNumber(0));
            fitFirst.Add(new PDFName("Fit"));
            // The copied destination array uses the integer 0 in place of a page object.
            context.NamedDestinations.Destinations.Add(new Dalronia.PDF.Cos.CosLevel.CosDestination(new Tag(0, "copied"), fitFirst));
            context.EmbeddedFiles.Items.Add(new EmbeddedFile("notes.txt", "Notes", new MemoryStream(Encoding.ASCII.GetBytes("embedded text"))));
            context.Config[ConfigurationKey.Metadata] = new MetadataOptions { Enabled = true, Title = "Report", Author = "Ann" };

            byte[] pdf = Save(new PdfDocumentWriter(context));
            CosDocument cos = new CosDocument(pdf);
            PDFDict catalog = Catalog(cos);
            PDFArray labels = (PDFArray)Get(catalog, "PageLabels", "Nums");
            // Nums alternates page index and label dictionary, so dictionaries sit at odd
            // positions 1, 3 and 5. The second page has the A- prefix, and the second and third
            // pages have start numbers 2 and 3.
            Assert.Equal(new object[] { "r", "D", "A-", 2.0, "A", 3.0 }, new object[] { ((PDFDict)labels.Get(1)).GetName("S"), ((PDFDict)labels.Get(3)).GetName("S"),
                String(Get(labels, 3, "P")), ((PDFDict)labels.Get(3)).GetNumber("St", 0), ((PDFDict)labels.Get(5)).GetName("S"), ((PDFDict)labels.Get(5)).GetNumber("St", 0) });

            PDFDict first = (PDFDict)Get(catalog, "Outlines", "First");
            // The chapter bookmark refers to the named destination by its string. Its F flags of 2
            // carry the bold style, and its red color is not checked.
            Assert.Equal(new object[] { "Chapter", "intro", 2.0 }, new object[] { String(first.Get("Title")), String(first.Get("Dest")), first.GetNumber("F", 0) });
            // A bookmark to an explicit destination gets its array.
            Assert.Same(Page(cos, 2), Get(first, "First", "Dest", 0));
            Assert.Equal("FitH", ((PDFName)Get(first, "First", "Dest", 1)).Value);
            Assert.Equal("http://example.com/", String(Get(first, "Next", "A", "URI")));
            PDFDict copied = (PDFDict)Get(first, "Next", "Next");
            Assert.Equal("http://example.org/", String(Get(copied, "A", "URI")));
            // The imported bookmark is linked back through Prev to the Web bookmark before it.
            Assert.Same(first.Get("Next"), copied.Get("Prev"));
            // A bookmark with no action has none.
            Assert.Equal("Plain", String(Get(copied, "Next", "Title")));
            Assert.Null(Get(copied, "Next", "A"));
            PDFArray dests = (PDFArray)Get(catalog, "Names", "Dests", "Names");
            // The Names array alternates key and value, so the keys sit at positions 0 and 2 and
            // each destination follows its key.
            Assert.Equal(new[] { "intro", "copied" }, new[] { String(dests.Get(0)), String(dests.Get(2)) });
            Assert.Equal("Fit", ((PDFName)Get(dests, 3, 1)).Value);
            Assert.Same(Page(cos, 1), Get(dests, 1, 0));
            // For the intro destination, index 0 is page 2's object and index 3 holds 150, the top
            // of the box registered for the tag.
            Assert.Equal(150, ((PDFNumber)Get(dests, 1, 3)).Value);

            // Each link once in /Annots.
            PDFArray annots = (PDFArray)Page(cos, 0).Get("Annots");
            // The three links each appear once. The first refers to the named destination and the
            // second keeps its rectangle as 10 40 60 60.
            Assert.Equal(3, annots.Count);
            Assert.Equal("intro", String(Get(annots, 0, "Dest")));
            Assert.Equal(new[] { 10.0, 40, 60, 60 }, ((PDFArray)Get(annots, 1, "Rect")).ToNumbers());

            PDFDict layers = (PDFDict)catalog.Get("OCProperties");
            // Two optional content groups in total. Only Draft is listed under the default
            // configuration's OFF array, and the Order array starts with the label string.
            Assert.Equal(2, ((PDFArray)layers.Get("OCGs")).Count);
            Assert.Equal("Draft", String(Get(layers, "D", "OFF", 0, "Name")));
            Assert.Equal("Layers", String(Get(layers, "D", "Order", 0)));
            PDFDict properties = (PDFDict)Get(Page(cos, 0), "Resources", "Properties");
            // The first section's membership dictionary carries the AnyOn policy. The second uses
            // a visibility expression whose first element is the Or operator.
            Assert.Equal("AnyOn", ((PDFDict)properties.Get("OC0")).GetName("P"));
            Assert.Equal("Or", ((PDFName)Get(properties, "OC1", "VE", 0)).Value);

            PDFArray files = (PDFArray)Get(catalog, "Names", "EmbeddedFiles", "Names");
            Assert.Equal("notes.txt", String(files.Get(0)));
            // The Names array is the file name followed by its file specification, whose EF/F
            // stream holds the unfiltered bytes.
            Assert.Equal("embedded text", Encoding.ASCII.GetString(((PDFStream)Get(files, 1, "EF", "F")).Data));

            Assert.Equal("Ann", String(Get(cos.Trailer, "Info", "Author")));
            string text = Encoding.Latin1.GetString(pdf);
            // Searches the raw bytes for the Info dictionary starting at its Producer key and cuts
            // it at the first closing bracket. The Title must be written as a literal string.
            string info = text.Substring(text.IndexOf("<</Producer"));
            Assert.Equal("/Title (Report)", System.Text.RegularExpressions.Regex.Match(info.Substring(0, info.IndexOf(">>")), "/Title.*? \\(.*?\\)").Value);

            Func<double, double, int[]> pixel = Render(pdf);
            // Notes is on and Draft off: the first two areas show, the last does not.
            Assert.True(pixel == null || (Near(pixel(125, 150), 0, 0, 255) && Near(pixel(125, 100), 0, 0, 255) && Near(pixel(125, 50), 255, 255, 255)));
        }

        /// <summary>
        /// Writes the text page with user and owner passwords and checks the Encrypt dictionary,
        /// that plain text is absent from the raw bytes, and, when qpdf exists, that each password
        /// opens the file.
        /// </summary>
        [Fact]
        public void EncryptsStringsAndStreamsForTheUserAndOwnerPasswords()
        {
            PdfOutputSettings settings;
            RenderContext context = TextPage(out settings);
            settings.Security.UserPassword = "user";
            settings.Security.OwnerPassword = "owner";
            settings.Security.Permissions = 4;
            string path = Path.GetTempFileName();
            // Written straight to a file rather than through Save, because Save's qpdf check would
            // need a password.
            using (FileStream file = File.Create(path))
                new PdfDocumentWriter(context).Save(file, new Log(), 1);
            try
            {
                byte[] pdf = File.ReadAllBytes(path);
                PDFDict encrypt = (PDFDict)new CosDocument(pdf).Trailer.Get("Encrypt");
                // The Encrypt dictionary must read V 2, R 3, a 128-bit key length and the P value
                // derived from Permissions of 4.
                Assert.Equal(new[] { 2.0, 3, 128, -3900 }, new[] { "V", "R", "Length", "P" }.Select(k => encrypt.GetNumber(k, 0)));
                string text = Encoding.Latin1.GetString(pdf);
                // The producer string and the link URI must not appear in the raw bytes, which
                // shows that strings are encrypted.
                Assert.DoesNotContain("Dalronia XML2PDF", text);
                Assert.DoesNotContain("example.com", text);
                // A -1 exit means qpdf is missing, and everything after this line needs it.
                if (Run("qpdf", "--password=user --check " + path) == -1)
                    return;
                // A wrong password must fail with exit code 2, while the owner password must be
                // accepted with exit code 0.
                Assert.Equal(2, Run("qpdf", "--password=wrong --check " + path));
                Assert.Equal(0, Run("qpdf", "--password=owner --check " + path));
                // The decrypted copy is written in QDF form without object streams, so its objects
                // and streams can be searched as plain text.
                Assert.Equal(0, Run("qpdf", "--password=user --decrypt --qdf --object-streams=disable " + path + " " + path + ".out"));
                string plain = File.ReadAllText(path + ".out", Encoding.Latin1);
                foreach (string part in new[] { "(Dalronia XML2PDF", "(http://example.com/)", "(Secret) Tj", "/N 3" })
                    Assert.Contains(part, plain);
            }
            finally
            {
                File.Delete(path);
                File.Delete(path + ".out");
            }
        }

        /// <summary>
        /// Creates a self-signed 2048-bit RSA certificate valid from one day before to one day
        /// after now. It is exported as a PKCS#12 file protected by the password secret, and the
        /// caller deletes the file.
        /// </summary>
        private static string Certificate()
        {
            string path = Path.GetTempFileName();
            using (RSA key = RSA.Create(2048))
            {
                CertificateRequest request = new CertificateRequest("CN=Dalronia Test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
                    File.WriteAllBytes(path, certificate.Export(X509ContentType.Pkcs12, "secret"));
            }
            return path;
        }

        /// <summary>
        /// Saves the text page at one conformance level with the given registry name and ICC
        /// profile path, and returns the parsed result.
        /// </summary>
        private static CosDocument Save(PdfConformance level, string registry, string profile)
        {
            PdfOutputSettings settings;
            RenderContext context = TextPage(out settings);
            settings.Conformance = level;
            settings.RegistryName = registry;
            settings.IccProfile = profile;
            return new CosDocument(Save(new PdfDocumentWriter(context)));
        }

        [Fact]
        public void ConformanceWritesOutputIntentAndXmpAndRefusesSigningAndEncryption()
        {
            // A profile from a file, which the save closes again.
            string profile = Path.GetTempFileName();
            File.WriteAllBytes(profile, IccProfile.Srgb.Data);
            CosDocument cos = Save(PdfConformance.PdfA1b, "custom", profile);
            // Opening the file with FileShare.None throws if the writer still holds it open, so
            // getting past this line proves the profile stream was closed.
            using (new FileStream(profile, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
            }
            File.Delete(profile);
            PDFDict catalog = Catalog(cos);
            // The PDF/A-1b output intent embeds the profile byte for byte and names the condition
            // GTS_PDFA1. The level is also recorded in the XMP part and conformance fields.
            Assert.Equal("GTS_PDFA1", ((PDFDict)Get(catalog, "OutputIntents", 0)).GetName("S"));
            Assert.Equal(IccProfile.Srgb.Data, ((PDFStream)Get(catalog, "OutputIntents", 0, "DestOutputProfile")).GetDecodedData());
            string xmp = Encoding.UTF8.GetString(((PDFStream)catalog.Get("Metadata")).Data);
            Assert.Contains("<pdfaid:part>1</pdfaid:part>", xmp);
            Assert.Contains("<pdfaid:conformance>B</pdfaid:conformance>", xmp);
            // At this level the document is written without an Info dictionary and without a page
            // Group.
            Assert.Null(cos.Trailer.Get("Info"));
            Assert.Null(Page(cos, 0).Get("Group"));
            // Device RGB becomes ICC-based sRGB.
            Assert.Contains("/CS0 cs", Content(Page(cos, 0)));
            Assert.DoesNotContain(" rg", Content(Page(cos, 0)));

            // An empty profile path at PDF/X-4 still produces an output intent. The XMP carries
            // the version and a creation date in full ISO form.
            catalog = Catalog(Save(PdfConformance.PdfX4, "custom", ""));
            Assert.Equal("GTS_PDFX", ((PDFDict)Get(catalog, "OutputIntents", 0)).GetName("S"));
            xmp = Encoding.UTF8.GetString(((PDFStream)catalog.Get("Metadata")).Data);
            Assert.Contains("<pdfxid:GTS_PDFXVersion>PDF/X-4</pdfxid:GTS_PDFXVersion>", xmp);
            Assert.Matches("<xmp:CreateDate>\\d{4}-\\d\\d-\\d\\dT\\d\\d:\\d\\d:\\d\\d", xmp);

            // A registered printing condition is named, not embedded; PDF/X-1a paints in CMYK.
            cos = Save(PdfConformance.PdfX1a2003, "FOGRA39", "");
            PDFDict intent = (PDFDict)Get(Catalog(cos), "OutputIntents", 0);
            Assert.Equal("FOGRA39", String(intent.Get("OutputConditionIdentifier")));
            Assert.Null(intent.Get("DestOutputProfile"));
            Assert.Equal("PDF/X-1a:2003", String(Get(cos.Trailer, "Info", "GTS_PDFXVersion")));
            // The red square must be written in CMYK as 0 1 1 0 k, and the link annotation is not
            // written at this level.
            Assert.Contains("0 1 1 0 k", Content(Page(cos, 0)));
            Assert.Null(Page(cos, 0).Get("Annots"));

            PdfOutputSettings settings;
            RenderContext context = TextPage(out settings);
            settings.Conformance = PdfConformance.PdfX4;
            settings.Security.UserPassword = "user";
            // Both refusals throw InvalidOperationException with messages naming the level. The
            // second test also deletes the temporary certificate.
            Assert.Equal("Encryption is not allowed in PdfX4", Assert.Throws<InvalidOperationException>(() => Save(new PdfDocumentWriter(context))).Message);
            context = TextPage(out settings);
            settings.Conformance = PdfConformance.PdfA1a;
            settings.Security.CertificatePath = Certificate();
            settings.Security.CertificatePassword = "secret";
            Assert.Equal("Signature is not allowed in PdfA1a", Assert.Throws<InvalidOperationException>(() => Save(new PdfDocumentWriter(context))).Message);
            File.Delete(settings.Security.CertificatePath);
        }

        /// <summary>
        /// Signs the text page with a certification level and verifies the CMS signature against
        /// the bytes that /ByteRange covers. It then checks how the signature field is wired into
        /// the page, AcroForm and Perms.
        /// </summary>
        [Fact]
        public void SignsACertifiedDocumentOverTheByteRange()
        {
            PdfOutputSettings settings;
            RenderContext context = TextPage(out settings);
            settings.Security.CertificatePath = Certificate();
            settings.Security.CertificatePassword = "secret";
            settings.Security.CertificationLevel = PdfSigner.CertificationLevel.FormFilling;
            byte[] pdf = Save(new PdfDocumentWriter(context));
            File.Delete(settings.Security.CertificatePath);
            string text = Encoding.Latin1.GetString(pdf);
            // The offset of 12 is the length of "/ByteRange [", so parsing starts at the first
            // number.
            int start = text.IndexOf("/ByteRange [") + 12;
            long[] range = Array.ConvertAll(text.Substring(start, text.IndexOf(']', start) - start).Split(' ', StringSplitOptions.RemoveEmptyEntries), long.Parse);
            // The second range must run to the end of the file.
            Assert.Equal(pdf.Length, range[2] + range[3]);
            // The signed bytes are everything except the gap between the two ranges. For example,
            // with a range of 0 1000 9194 500, bytes 0 to 999 and 9194 to 9693 are signed.
            byte[] signed = pdf.Take((int)range[1]).Concat(pdf.Skip((int)range[2])).ToArray();
            SignedCms cms = new SignedCms(new ContentInfo(signed), true);
            // The gap holds the Contents hex string. Skipping one character at each end removes
            // its angle brackets: with the example range, that is hex from byte 1001 through 9192.
            cms.Decode(Convert.FromHexString(text.Substring((int)range[1] + 1, (int)(range[2] - range[1] - 2))));
            // Passing true checks the signature only. The self-signed certificate's chain is not
            // validated.
            cms.CheckSignature(true);

            CosDocument cos = new CosDocument(pdf);
            PDFDict widget = (PDFDict)Get(Page(cos, 0), "Annots", 0);
            Assert.Equal("Sig", widget.GetName("FT"));
            Assert.Same(Page(cos, 0), widget.Get("P"));
            Assert.Same(widget, Get(Catalog(cos), "AcroForm", "Fields", 0));
            // The signature value is shared with Perms/DocMDP, and its transform parameters carry
            // P 2 for the FormFilling level.
            Assert.Same(widget.Get("V"), Get(Catalog(cos), "Perms", "DocMDP"));
            Assert.Equal(2, ((PDFNumber)Get(widget, "V", "Reference", 0, "TransformParams", "P")).Value);
        }

        /// <summary>
        /// With FlattenPages set, the text page gains a drawn branding line and a link annotation
        /// to the vendor URI at index 2 of Annots.
        /// </summary>
        [Fact]
        public void FlattenPagesDrawsTheBranding()
        {
            PdfOutputSettings settings;
            PdfDocumentWriter writer = new PdfDocumentWriter(TextPage(out settings)) { FlattenPages = true };
            PDFDict page = Page(new CosDocument(Save(writer)), 0);
            // "Produced by " in the standard font's codes, and the vendor link after the page's own.
            Assert.Contains("<50726F647563656420627920> Tj", Content(page));
            Assert.Equal(3, ((PDFArray)page.Get("Annots")).Count);
            Assert.Equal("http://www.vendor.example/", String(Get(page, "Annots", 2, "A", "URI")));
        }
    }
}
