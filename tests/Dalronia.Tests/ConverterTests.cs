using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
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
            using (DocumentConverter converter = new DocumentConverter())
            {
                PDFLog log = new PDFLog();
                converter.Append(new MemoryStream(InputTests.Wmf()), null, ".wmf", log);
                MemoryStream output = new MemoryStream();
                converter.Save(output, format, log);
                return output.ToArray();
            }
        }

        private static string Hex(string text)
        {
            return "<" + string.Concat(Encoding.ASCII.GetBytes(text).Select(b => b.ToString("X2"))) + ">";
        }

        [Fact]
        public void ConvertsWithBrandingAndWatermark()
        {
            PDFDocument pdf = new PDFDocument(new MemoryStream(Convert(".pdf")));
            Assert.Equal(1, pdf.Count);
            string content = PdfDocumentTests.Content(pdf, 0);
            Assert.Contains(Hex("Hi"), content);
            Assert.Contains(Hex("Produced by "), content);
            PDFDict forms = (PDFDict)((PDFDict)pdf.Pages[0].Get("Resources")).Get("XObject");
            Assert.Contains(forms.Keys, name => content.Contains("/" + name + " Do"));

            string svg = Encoding.UTF8.GetString(Convert("svg"));
            Assert.Contains(">Hi<", svg.Replace("</tspan><tspan>", ""));
            Assert.Contains("Evaluation copy", string.Concat(svg.Split('<').Where(t => t.StartsWith("tspan")).Select(t => t.Substring(t.IndexOf('>') + 1))));

            using (Bitmap png = new Bitmap(new MemoryStream(Convert("png"))))
            {
                Assert.Equal(200, png.Width);
                Assert.Equal(100, png.Height);
            }
        }

        [Fact]
        public void RefusesUnknownFormats()
        {
            Assert.Throws<ArgumentException>(() => Convert(".doc"));
            using (DocumentConverter converter = new DocumentConverter())
            {
                Assert.Throws<InvalidDataException>(() => converter.Append(new MemoryStream(new byte[] { 1, 2, 3, 4, 5 }), null, null, new PDFLog()));
            }
        }
    }
}
