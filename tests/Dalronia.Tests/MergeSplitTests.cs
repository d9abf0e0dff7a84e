/*
 * Tests the PDFEngine layer on top of the document model. It covers opening sources and
 * destinations from streams and files, merging, splitting by range text or PageRange, and adding a
 * background. It also covers the operations refused for encrypted sources and the features refused
 * outright. Test PDFs come from Pdf, which reuses the Classic and Stream builders of
 * PdfDocumentTests. Results are checked by saving a destination and reading page contents back
 * through PDFDocument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Dalronia.ATXml;
using Dalronia.MergeSplitPDF;
using Dalronia.PDF.Documents;
using Xunit;

namespace Dalronia.Tests
{
    public class MergeSplitTests
    {
        private readonly PDFEngine engine = new PDFEngine();

        // A PDF whose pages show the given texts.
        private static byte[] Pdf(params string[] texts)
        {
            List<string> objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Courier >>" };
            string kids = "";
            foreach (string text in texts)
            {
                kids += (objects.Count + 1) + " 0 R ";
                objects.Add("<< /Type /Page /Parent 2 0 R /Contents " + (objects.Count + 2) + " 0 R >>");
                objects.Add(PdfDocumentTests.Stream("BT /F1 9 Tf (" + text + ") Tj ET"));
            }
            objects[1] = "<< /Type /Pages /Kids [" + kids + "] /Count " + texts.Length + " /MediaBox [0 0 200 300] /Resources << /Font << /F1 3 0 R >> >> >>";
            return PdfDocumentTests.Classic("", objects.ToArray());
        }

        private static string[] Texts(byte[] pdf)
        {
            PDFDocument document = new PDFDocument(new MemoryStream(pdf));
            string[] texts = new string[document.Count];
            for (int i = 0; i < texts.Length; i++)
                texts[i] = PdfDocumentTests.Content(document, i);
            return texts;
        }

        private static byte[] Save(PDFDestination destination)
        {
            MemoryStream output = new MemoryStream();
            destination.Save(output, new PDFLog());
            return output.ToArray();
        }

        [Fact]
        public void EncryptedSourceOpensButIsNotCopied()
        {
            // Adds an /Encrypt dictionary to the trailer by replacing the text right after /Root.
            byte[] encrypted = Encoding.Latin1.GetBytes(Encoding.Latin1.GetString(Pdf("A")).Replace("/Root 1 0 R ", "/Root 1 0 R /Encrypt << /Filter /Standard /V 2 /R 3 >> "));
            PDFSource source = engine.OpenSource(new MemoryStream(encrypted));
            Assert.True(source.IsEncrypted);
            PDFDestination destination = engine.CreateDestination();
            // An encrypted source opens but cannot be merged, used as a background or split, and
            // the destination is left without pages.
            Assert.Throws<InvalidOperationException>(() => destination.Merge(source, new PDFLog(), 1));
            Assert.Throws<InvalidOperationException>(() => destination.AddBackground(source));
            Assert.Throws<InvalidOperationException>(() => source.Split("1", new PDFLog(), 1));
            Assert.Equal(0, destination.PageCount);
        }

        [Fact]
        public void OpensFromFileAndStream()
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, Pdf("A", "B"));
            try
            {
                PDFDestination fromFile = engine.OpenDestination(path);
                Assert.Equal(2, fromFile.PageCount);
                // Closed before the finally block deletes the file.
                fromFile.Close();
            }
            finally
            {
                File.Delete(path);
            }
            Assert.False(engine.OpenSource(new MemoryStream(Pdf("A"))).IsEncrypted);
            // Here /Encrypt refers to object 4 rather than holding the dictionary inline; both
            // forms count as encrypted.
            byte[] encrypted = PdfDocumentTests.Classic("/Encrypt 4 0 R ", "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>", "<< /Type /Page /Parent 2 0 R >>", "<< /Filter /Standard >>");
            Assert.True(engine.OpenSource(new MemoryStream(encrypted)).IsEncrypted);
        }

        [Fact]
        public void MergesSourcesInOrderWithTheEvaluationMark()
        {
            PDFLog log = new PDFLog();
            PDFDestination destination = engine.CreateDestination();
            destination.Merge(engine.OpenSource(new MemoryStream(Pdf("A", "B"))), log, 0.5);
            destination.Merge(engine.OpenSource(new MemoryStream(Pdf("C"))), log, 0.5);
            Assert.Equal(3, destination.PageCount);
            // The two merge weights of 0.5 add up to the whole run.
            Assert.Equal(1.0, log.InnerLog.Completed, 6);
            string[] texts = Texts(Save(destination));
            Assert.Equal(3, texts.Length);
            for (int i = 0; i < 3; i++)
            {
                Assert.Contains("(" + "ABC"[i] + ") Tj", texts[i]);
                // Every saved page carries the evaluation mark besides its own text.
                Assert.Contains("(Evaluation copy) Tj", texts[i]);
            }

            // Into an existing document, saved to a file.
            PDFDestination existing = engine.OpenDestination(new MemoryStream(Pdf("X")));
            // This overload takes no log.
            existing.Merge(engine.OpenSource(new MemoryStream(Pdf("Y"))), 1);
            string path = Path.GetTempFileName();
            try
            {
                existing.Save(path, new PDFLog());
                texts = Texts(File.ReadAllBytes(path));
            }
            finally
            {
                File.Delete(path);
            }
            Assert.Contains("(X) Tj", texts[0]);
            Assert.Contains("(Y) Tj", texts[1]);
        }

        [Fact]
        public void SplitsByRangeTextAndPageRange()
        {
            PDFSource source = engine.OpenSource(new MemoryStream(Pdf("1", "2", "3", "4", "5", "6", "7")));
            // Page numbers are 1-based, ranges inclusive and separated by commas: pages 1, 2, 3
            // and 7, so the fourth page of the result shows 7.
            PDFDestination split = source.Split("1-3, 7", new PDFLog(), 1);
            Assert.Equal(4, split.PageCount);
            Assert.Contains("(7) Tj", Texts(Save(split))[3]);
            // A range past the end is cut to the pages that exist: 6 to 9 of seven pages yields
            // pages 6 and 7.
            PDFDestination range = source.Split(new PageRange(6, 9), new PDFLog(), 1);
            Assert.Equal(2, range.PageCount);
            // Malformed range text throws ArgumentException, and a non-numeric page throws
            // FormatException.
            Assert.Throws<ArgumentException>(() => source.Split("1-2-3", new PDFLog(), 1));
            Assert.Throws<FormatException>(() => source.Split("x", new PDFLog(), 1));
        }

        [Fact]
        public void AddsABackgroundUnderEveryPage()
        {
            PDFDestination destination = engine.OpenDestination(new MemoryStream(Pdf("A", "B")));
            destination.AddBackground(engine.OpenSource(new MemoryStream(Pdf("BG"))));
            PDFDocument saved = new PDFDocument(new MemoryStream(Save(destination)));
            for (int i = 0; i < 2; i++)
            {
                string content = PdfDocumentTests.Content(saved, i);
                // The background page has the same 200 by 300 size, so its form is drawn at scale
                // 1 before the page's own content.
                Assert.StartsWith("q\nq 1 0 0 1 0 0 cm /Background Do Q\nBT /F1 9 Tf (" + "AB"[i] + ") Tj", content);
            }
        }

        [Fact]
        public void EditionFeaturesAreRefused()
        {
            PDFDestination destination = engine.OpenDestination(new MemoryStream(Pdf("A")));
            Assert.Throws<InvalidOperationException>(() => destination.DeleteJavaScript());
            Assert.Throws<InvalidOperationException>(() => engine.OpenSource(new MemoryStream(Pdf("A"))).DeleteJavaScript());
            // Saving with security settings is refused as well.
            Assert.Throws<InvalidOperationException>(() => destination.Save(new MemoryStream(), new PDFLog(), new PDFSecuritySettings()));
        }
    }
}
