/*
 * Runs DocumentConverter end to end on small inputs. Each input is appended by extension or MIME
 * type, and settings can optionally be loaded from a temporary file. The result is saved in the
 * requested format and read back for checks. PDF output is parsed with PDFDocument or CosDocument,
 * so tests can check page boxes, content operators, the catalog and XMP. SVG output is searched as
 * text and PNG output is opened as a bitmap. Drawn text is found through Hex, because content
 * streams here show strings in hexadecimal form.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Dalronia.ATXml;
using Dalronia.MergeSplitPDF;
using Dalronia.PDF.Cos;
using Dalronia.PDF.Documents;
using Xunit;

namespace Dalronia.Tests
{
    public class ConverterTests
    {
        private static byte[] Convert(string format)
        {
            return Convert(InputTests.Wmf(), ".wmf", format);
        }

        /// <summary>
        /// The settings text is written to a temporary file because LoadSettings takes a path. The
        /// file is deleted once loaded.
        /// </summary>
        private static byte[] Convert(byte[] input, string extension, string format, string settings = null)
        {
            using (DocumentConverter converter = new DocumentConverter())
            {
                PDFLog log = new PDFLog();
                if (settings != null)
                {
                    string path = Path.GetTempFileName();
                    File.WriteAllText(path, settings);
                    converter.LoadSettings(path);
                    File.Delete(path);
                }
                converter.Append(new MemoryStream(input), null, extension, log);
                MemoryStream output = new MemoryStream();
                converter.Save(output, format, log);
                return output.ToArray();
            }
        }

        private static string Hex(string text)
        {
            // "Hi" becomes "<4869>", the hexadecimal string form that appears in the page content.
            return "<" + string.Concat(Encoding.ASCII.GetBytes(text).Select(b => b.ToString("X2"))) + ">";
        }

        [Fact]
        public void ConvertsWithBrandingAndWatermark()
        {
            PDFDocument pdf = new PDFDocument(new MemoryStream(Convert(".pdf")));
            // The page must show the picture's own text and the "Produced by " branding.
            Assert.Equal(1, pdf.Count);
            string content = PdfDocumentTests.Content(pdf, 0);
            Assert.Contains(Hex("Hi"), content);
            Assert.Contains(Hex("Produced by "), content);
            PDFDict forms = (PDFDict)((PDFDict)pdf.Pages[0].Get("Resources")).Get("XObject");
            // At least one form in the page's XObject resources must actually be painted with a Do
            // operator.
            Assert.Contains(forms.Keys, name => content.Contains("/" + name + " Do"));

            string svg = Encoding.UTF8.GetString(Convert("svg"));
            // Text can be split across adjacent tspans, so those joins are removed before
            // searching. The next line joins all tspan text to find the watermark.
            Assert.Contains(">Hi<", svg.Replace("</tspan><tspan>", ""));
            Assert.Contains("Evaluation copy", string.Concat(svg.Split('<').Where(t => t.StartsWith("tspan")).Select(t => t.Substring(t.IndexOf('>') + 1))));

            using (Bitmap png = new Bitmap(new MemoryStream(Convert("png"))))
            {
                // The PNG must come out 200 by 100 pixels.
                Assert.Equal(200, png.Width);
                Assert.Equal(100, png.Height);
            }
        }

        [Fact]
        public void ConvertsAPageDescriptionOfItsBounds()
        {
            // A minimal AFM font, embedded as Base64 in the page's font resource.
            string afm = System.Convert.ToBase64String(Encoding.ASCII.GetBytes("StartFontMetrics 4.1\nFontName Helvetica\nEndFontMetrics\n"));
            string xml = "<page xmlns='urn:page' bounds='0 0 300 150'><resources><font name='f'>" + afm + "</font></resources>" +
                "<layers><layer z-index='1'><group><path d='M 10 10 L 290 10' stroke='sRGB(1,0,0)'/>" +
                "<text transform='16 0 0 16 20 30' fill='sRGB(0,0,0)' glyphs='Hello' fonts='{f}' advances='0.72;0.56;0.22:2;0.56'/>" +
                "</group></layer></layers></page>";
            // No extension is given, yet the XML page is still converted.
            PDFDocument pdf = new PDFDocument(new MemoryStream(Convert(Encoding.UTF8.GetBytes(xml), null, ".pdf")));
            // The MediaBox comes straight from the bounds attribute, 0 0 300 150.
            Assert.Equal(new double[] { 0, 0, 300, 150 }, ((PDFArray)pdf.Pages[0]["MediaBox"]).ToNumbers());
            string content = PdfDocumentTests.Content(pdf, 0);
            Assert.Contains("290 10 l", content);
            // The glyphs stand one by one in a TJ array, kerned by their advances.
            Assert.Contains(Hex("Hello"), "<" + string.Concat(Regex.Matches(content, "<(..)>").Select(m => m.Groups[1].Value)) + ">");
        }

        // The section the converter does not hold is skipped.
        private static string Settings(string conformance)
        {
            // The conformance level under test goes into the pdf-output section.
            return "<settings><section name='pdf-output'><property name='conformance-level' value='" + conformance + "'/></section>" +
                "<section name='page'><property name='conformance-level' value='PDF/X-4'/></section></settings>";
        }

        [Fact]
        public void SettingsFileAsksForPdfAAndKeepsTheBranding()
        {
            // PDF/A-1b must add the GTS_PDFA1 output intent and XMP naming part 1, conformance B,
            // without dropping the branding.
            byte[] output = Convert(InputTests.Wmf(), ".wmf", ".pdf", Settings("PDF/A-1b"));
            PDFDict catalog = (PDFDict)new CosDocument(output).Trailer.Get("Root");
            Assert.Equal("GTS_PDFA1", ((PDFDict)((PDFArray)catalog.Get("OutputIntents")).Get(0)).GetName("S"));
            string xmp = Encoding.UTF8.GetString(((PDFStream)catalog.Get("Metadata")).Data);
            Assert.Contains("<pdfaid:part>1</pdfaid:part>", xmp);
            Assert.Contains("<pdfaid:conformance>B</pdfaid:conformance>", xmp);
            Assert.Contains(Hex("Produced by "), PdfDocumentTests.Content(new PDFDocument(new MemoryStream(output)), 0));
        }

        [Fact]
        public void SettingsFileWithAnUnknownConformanceFails()
        {
            // An unknown conformance level throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => Convert(InputTests.Wmf(), ".wmf", ".pdf", Settings("PDF/A-9")));
        }

        [Fact]
        public void ReadsCompressedPicturesFromStreams()
        {
            using (DocumentConverter converter = new DocumentConverter())
            {
                PDFLog log = new PDFLog();
                // The same data is appended by .wmz extension, by MIME type with no extension, and
                // under the .emz extension. All three must give pages.
                converter.Append(new MemoryStream(InputTests.Wmz()), null, ".wmz", log);
                converter.Append(new MemoryStream(InputTests.Wmz()), "image/wmz", null, log);
                converter.Append(new MemoryStream(InputTests.Wmz()), null, ".emz", log);
                MemoryStream output = new MemoryStream();
                converter.Save(output, ".pdf", log);
                PDFDocument pdf = new PDFDocument(output);
                Assert.Equal(3, pdf.Count);
                Assert.Contains(Hex("Hi"), PdfDocumentTests.Content(pdf, 2));
            }
        }

        [Fact]
        public void NarrowImageKeepsItsPageUnderTheBranding()
        {
            // 40 pixels at 96 dpi: the branding's underline reaches past a page 30 pt wide.
            PDFDocument pdf = new PDFDocument(new MemoryStream(Convert(InputTests.Png(40, 40), ".png", ".pdf")));
            // 40 px at 96 dpi is 40 * 72 / 96 = 30 pt, so the MediaBox stays 30 by 30 and the
            // image is scaled to it.
            Assert.Equal(new double[] { 0, 0, 30, 30 }, ((PDFArray)pdf.Pages[0]["MediaBox"]).ToNumbers());
            Assert.Contains("30 0 0 30 0 0 cm", PdfDocumentTests.Content(pdf, 0));
        }

        [Fact]
        public void RefusesUnknownFormats()
        {
            // An unknown output format throws ArgumentException. Input whose bytes match no format
            // throws InvalidDataException.
            Assert.Throws<ArgumentException>(() => Convert(".doc"));
            using (DocumentConverter converter = new DocumentConverter())
            {
                Assert.Throws<InvalidDataException>(() => converter.Append(new MemoryStream(new byte[] { 1, 2, 3, 4, 5 }), null, null, new PDFLog()));
            }
        }
    }
}
