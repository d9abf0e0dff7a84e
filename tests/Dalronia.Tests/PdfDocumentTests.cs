/*
 * Tests PDFDocument directly. It reads classic cross-reference tables, compressed cross-reference
 * and object streams, and incremental updates. It appends and splits pages, keeping inherited
 * attributes and handling page links. It also adds backgrounds and evaluation marks, removes
 * JavaScript actions and signs with a PKCS#12 certificate. Small PDFs are written as text by
 * Classic, Stream and Pages, or byte by byte by XrefStreamWithUpdate. Results are checked by
 * saving, reopening and reading page content through Content, which MergeSplitTests also uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Dalronia.Configuration;
using Dalronia.PDF.Cos;
using Dalronia.PDF.Documents;
using Xunit;

namespace Dalronia.Tests
{
    public class PdfDocumentTests
    {
        // A classic-xref PDF: object i + 1 is objects[i]; the trailer has /Root 1 0 R and extra.
        internal static byte[] Classic(string extra, params string[] objects)
        {
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                // The builder's length equals the byte offset only because Latin-1 writes one byte
                // per character, so object text must stay within Latin-1.
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            // Entry 0 is the head of the free list; each table line is exactly 20 bytes: a
            // 10-digit offset, a 5-digit generation, the type and a two-character line end.
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            // /Size counts object 0 too, so three objects give /Size 4; startxref holds the offset
            // of the "xref" keyword.
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R ").Append(extra)
                .Append(">>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }

        internal static string Stream(string data)
        {
            // /Length counts characters, equal to bytes under Latin-1; the newline before
            // endstream is not part of the data.
            return "<< /Length " + data.Length + " >>\nstream\n" + data + "\nendstream";
        }

        // Pages with content "(text) Tj"; MediaBox and Resources stand on the root node only.
        private static PDFDocument Pages(params string[] texts)
        {
            List<string> objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Courier >>" };
            string kids = "";
            foreach (string text in texts)
            {
                kids += (objects.Count + 1) + " 0 R ";
                objects.Add("<< /Type /Page /Parent 2 0 R /Contents " + (objects.Count + 2) + " 0 R >>");
                objects.Add(Stream("BT /F1 9 Tf (" + text + ") Tj ET"));
            }
            // MediaBox and Resources sit only on the page tree root, so the tests can check that
            // copied pages inherit them.
            objects[1] = "<< /Type /Pages /Kids [" + kids + "] /Count " + texts.Length + " /MediaBox [0 0 200 300] /Resources << /Font << /F1 3 0 R >> >> >>";
            return new PDFDocument(new MemoryStream(Classic("", objects.ToArray())));
        }

        internal static string Content(PDFDocument document, int index)
        {
            PDFObject contents = document.Pages[index].Get("Contents");
            // /Contents can be a single stream or an array of them; the decoded streams are joined
            // in order.
            List<PDFObject> streams = contents is PDFArray ? ((PDFArray)contents).Items : new List<PDFObject> { contents };
            StringBuilder text = new StringBuilder();
            foreach (PDFObject stream in streams)
                text.Append(Encoding.Latin1.GetString(((PDFStream)stream.Resolve()).GetDecodedData()));
            return text.ToString();
        }

        private static byte[] Save(PDFDocument document)
        {
            MemoryStream output = new MemoryStream();
            // Saves with no output settings, unlike the signing test that passes them.
            document.Save(output, new Log(), null);
            return output.ToArray();
        }

        private static PdfOutputSettings Signing(string path, string password)
        {
            PdfOutputSettings settings = new PdfOutputSettings(new SecuritySettings(), new DocumentOptions());
            settings.Security.CertificatePath = path;
            settings.Security.CertificatePassword = password;
            settings.Security.SignerName = "Tester";
            return settings;
        }

        private static byte[] Deflate(byte[] data)
        {
            MemoryStream output = new MemoryStream();
            // Disposing the zlib stream flushes its last block; ToArray still works after that
            // also closes the MemoryStream.
            using (ZLibStream zlib = new ZLibStream(output, CompressionLevel.Optimal))
                zlib.Write(data, 0, data.Length);
            return output.ToArray();
        }

        // Objects 1-3 in object stream 5, content 4, xref stream 6 with the PNG Up predictor;
        // then an incremental update (classic table, /Prev) that replaces the content.
        private static byte[] XrefStreamWithUpdate()
        {
            MemoryStream pdf = new MemoryStream();
            Action<string> write = text => pdf.Write(Encoding.Latin1.GetBytes(text));
            write("%PDF-1.5\n");
            string[] packed = { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 /MediaBox [0 0 200 300] >>", "<< /Type /Page /Parent 2 0 R /Contents 4 0 R >>" };
            // The header pairs each object number with its offset from /First: object 1 at 0,
            // object 2 after object 1 and one space, object 3 after both and two spaces, matching
            // string.Join with single spaces.
            string header = "1 0 2 " + (packed[0].Length + 1) + " 3 " + (packed[0].Length + packed[1].Length + 2) + " ";
            byte[] objstm = Deflate(Encoding.Latin1.GetBytes(header + string.Join(" ", packed)));
            int[] offsets = new int[7];
            offsets[4] = (int)pdf.Length;
            write("4 0 obj\n" + Stream("(Old) Tj") + "\nendobj\n");
            offsets[5] = (int)pdf.Length;
            write("5 0 obj\n<< /Type /ObjStm /N 3 /First " + header.Length + " /Filter /FlateDecode /Length " + objstm.Length + " >>\nstream\n");
            pdf.Write(objstm);
            write("\nendstream\nendobj\n");
            offsets[6] = (int)pdf.Length;
            // Seven rows, one for each object 0-6, each a filter byte plus four data bytes, since
            // /W [1 2 1] gives 1 + 2 + 1 = 4 columns.
            byte[] rows = new byte[7 * 5];
            byte[] previous = new byte[4];
            for (int i = 0; i < 7; i++)
            {
                // Row 0 is the free entry; rows 1-3 are type 2, stored in object stream 5 at index
                // i - 1; rows 4-6 are type 1 with a two-byte big-endian offset, so those offsets
                // must stay below 65536.
                byte[] row = i == 0 ? new byte[4] : i <= 3 ? new byte[] { 2, 0, 5, (byte)(i - 1) } : new byte[] { 1, (byte)(offsets[i] >> 8), (byte)offsets[i], 0 };
                // Filter byte 2 is the PNG Up filter that predictor 12 selects: each byte is
                // stored as its difference from the same column of the previous row, wrapping
                // within a byte.
                rows[i * 5] = 2;
                for (int j = 0; j < 4; j++)
                    rows[i * 5 + 1 + j] = (byte)(row[j] - previous[j]);
                previous = row;
            }
            byte[] xref = Deflate(rows);
            write("6 0 obj\n<< /Type /XRef /Size 7 /W [1 2 1] /Root 1 0 R /Filter /FlateDecode /DecodeParms << /Columns 4 /Predictor 12 >> /Length " + xref.Length + " >>\nstream\n");
            pdf.Write(xref);
            write("\nendstream\nendobj\nstartxref\n" + offsets[6] + "\n%%EOF\n");
            int updated = (int)pdf.Length;
            write("4 0 obj\n" + Stream("(New) Tj") + "\nendobj\n");
            int table = (int)pdf.Length;
            // The update's table has two subsections, object 0 and object 4, and its trailer has
            // no /Root, so the reader must follow /Prev to the xref stream; the newer object 4
            // replaces the old one.
            write("xref\n0 1\n0000000000 65535 f \n4 1\n" + updated.ToString("D10") + " 00000 n \ntrailer\n<< /Size 7 /Prev " + offsets[6] + " >>\nstartxref\n" + table + "\n%%EOF\n");
            return pdf.ToArray();
        }

        [Fact]
        public void OpensClassicXrefStreamsObjectStreamsAndUpdates()
        {
            PDFDocument classic = Pages("A1", "A2");
            Assert.Equal(2, classic.Count);
            Assert.False(classic.IsEncrypted);
            Assert.Equal("BT /F1 9 Tf (A2) Tj ET", Content(classic, 1));

            // The stream is read from its start, wherever it stands.
            MemoryStream encrypted = new MemoryStream(Classic("/Encrypt 5 0 R ", "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>", "<< /Type /Page /Parent 2 0 R >>"));
            // Leaving the position at the end checks that PDFDocument seeks to the start itself.
            encrypted.Position = encrypted.Length;
            PDFDocument locked = new PDFDocument(encrypted);
            // The /Encrypt key in the trailer marks the document encrypted, and its pages are
            // still counted.
            Assert.True(locked.IsEncrypted);
            Assert.Equal(1, locked.Count);

            PDFDocument updated = new PDFDocument(new MemoryStream(XrefStreamWithUpdate()));
            Assert.Equal(1, updated.Count);
            Assert.Equal("(New) Tj", Content(updated, 0));

            // Copied pages carry their inherited attributes themselves.
            PDFDocument copy = new PDFDocument(new MemoryStream(Save(updated.Split(new[] { new List<int> { 1 } }, new Log(), 1)[0])));
            // MediaBox stood only on the source's page tree root, yet the copied page holds it
            // itself.
            Assert.Equal(new double[] { 0, 0, 200, 300 }, ((PDFArray)copy.Pages[0]["MediaBox"]).ToNumbers());
            Assert.Equal("(New) Tj", Content(copy, 0));
        }

        [Fact]
        public void AppendsAndSplitsKeepingPagesAndContentInOrder()
        {
            PDFDocument merged = new PDFDocument();
            Log log = new Log();
            merged.Append(Pages("A1", "A2"), log, 0.5);
            merged.Append(Pages("B1"), log, 0.5);
            // Two append weights of 0.5 complete the log.
            Assert.Equal(1.0, log.Completed, 6);
            PDFDocument reopened = new PDFDocument(new MemoryStream(Save(merged)));
            Assert.Equal(3, reopened.Count);
            Assert.Equal(new[] { "A1", "A2", "B1" }, new[] { Content(reopened, 0), Content(reopened, 1), Content(reopened, 2) }.Select(Text));
            // The font resource from the source's page tree reaches the appended page.
            PDFDict font = (PDFDict)((PDFDict)((PDFDict)reopened.Pages[2].Get("Resources")).Get("Font")).Get("F1");
            Assert.Equal("Courier", font.GetName("BaseFont"));

            // Appending to a document opened from a file adds under its root node.
            PDFDocument existing = Pages("C1");
            existing.Append(reopened, new Log(), 1);
            reopened = new PDFDocument(new MemoryStream(Save(existing)));
            Assert.Equal(4, reopened.Count);
            // Appended pages follow the existing one: C1, A1, A2, B1, so index 2 shows A2.
            Assert.Equal("A2", Text(Content(reopened, 2)));

            // 1-based lists; a page's link to a page left out does not pull that page in.
            PDFDict link = new PDFDict(null);
            PDFArray destination = new PDFArray();
            // Kids[2] of the root is the third page, A2, and the link placed on page A1 points at
            // it.
            destination.Add(((PDFArray)((PDFDict)reopened.Pages[0].Get("Parent")).Get("Kids")).Items[2]);
            link["Dest"] = destination;
            PDFArray annots = new PDFArray();
            annots.Add(link);
            reopened.Pages[1]["Annots"] = annots;
            // Each list picks pages in its own order: the first part holds B1 then A1, the second
            // holds A2.
            PDFDocument[] parts = reopened.Split(new[] { new List<int> { 4, 2 }, new List<int> { 3 } }, new Log(), 1);
            Assert.Equal(2, parts[0].Count);
            Assert.Equal("A1", Text(Content(parts[0], 1)));
            Assert.Equal("A2", Text(Content(parts[1], 0)));
            byte[] part = Save(parts[0]);
            // Catalog, page root, two pages, their contents and fonts: the linked page is left out.
            Assert.Equal(8, Encoding.Latin1.GetString(part).Split("endobj").Length - 1);
            // Page 5 of a four-page document is out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => reopened.Split(new[] { new List<int> { 5 } }, new Log(), 1));
        }

        private static string Text(string content)
        {
            // Takes the last parenthesized string, which in these tests is the page's own text.
            int start = content.LastIndexOf('(');
            return content.Substring(start + 1, content.IndexOf(')', start) - start - 1);
        }

        [Fact]
        public void AddsBackgroundAndEvaluationMarkToEveryPage()
        {
            PDFDocument document = Pages("A1", "A2");
            PDFDocument background = new PDFDocument(new MemoryStream(Classic("", "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>", "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 100 150] /Contents 4 0 R >>", Stream("0 0 1 rg 0 0 100 150 re f"))));
            document.AddBackground(background);
            document.AddEvaluationMark();
            document.AddEvaluationMark();
            PDFDocument saved = new PDFDocument(new MemoryStream(Save(document)));
            for (int i = 0; i < 2; i++)
            {
                string content = Content(saved, i);
                // The background under the page's content, each mark over it (a second call adds
                // a second mark).
                Assert.StartsWith("q\nq\nq 2 0 0 2 0 0 cm /Background Do Q\nBT /F1 9 Tf (A" + (i + 1) + ") Tj ET\nQ q BT 1 0 0 rg /EvalFont 14 Tf 20 20 Td (Evaluation copy) Tj ET Q\n", content);
                // The second mark uses a new resource name, EvalFont1, so it does not clash with
                // the first mark's EvalFont.
                Assert.EndsWith("/EvalFont1 14 Tf 20 20 Td (Evaluation copy) Tj ET Q\n", content);
                PDFDict resources = (PDFDict)saved.Pages[i].Get("Resources");
                PDFStream form = (PDFStream)((PDFDict)resources.Get("XObject")).Get("Background");
                Assert.Equal("0 0 1 rg 0 0 100 150 re f", Encoding.Latin1.GetString(form.GetDecodedData()));
                Assert.Equal("Helvetica", ((PDFDict)((PDFDict)resources.Get("Font")).Get("EvalFont")).GetName("BaseFont"));
                // The added resources sit next to the page's own font rather than replacing it.
                Assert.NotNull(((PDFDict)resources.Get("Font")).Get("F1"));
            }
        }

        [Fact]
        public void DeleteJavaScriptRemovesScriptActionsOnly()
        {
            string js = "<< /S /JavaScript /JS (app.alert(1)) >>";
            // Script actions sit in the JavaScript name tree, the open action, the catalog's and
            // page's additional actions, a link annotation's action and a form field kid's
            // actions.
            PDFDocument document = new PDFDocument(new MemoryStream(Classic("",
                "<< /Type /Catalog /Pages 2 0 R /Names << /JavaScript << /Names [(a) " + js + "] >> >> /OpenAction " + js + " /AA << /WC " + js + " >> /AcroForm << /Fields [5 0 R] >> >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 /MediaBox [0 0 10 10] >>",
                "<< /Type /Page /Parent 2 0 R /AA << /O " + js + " /C << /S /URI /URI (http://x) >> >> /Annots [4 0 R] >>",
                "<< /Type /Annot /Subtype /Link /Rect [0 0 1 1] /A " + js + " >>",
                "<< /T (f) /Kids [<< /AA << /K " + js + " >> >>] >>")));
            document.DeleteJavaScript();
            string saved = Encoding.Latin1.GetString(Save(document));
            // No script remains anywhere in the saved file, while the URI action and the link
            // annotation stay.
            Assert.DoesNotContain("JavaScript", saved);
            Assert.Contains("/URI (http://x)", saved);
            Assert.Contains("/Subtype /Link", saved);
        }

        [Fact]
        public void SignsWithPkcs12CertificateOverTheByteRange()
        {
            string path = Path.GetTempFileName();
            // A throwaway self-signed certificate valid from a day ago to a day ahead, exported
            // with its key as PKCS#12 under the password "secret".
            using (RSA key = RSA.Create(2048))
            {
                CertificateRequest request = new CertificateRequest("CN=Dalronia Test", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)))
                    File.WriteAllBytes(path, certificate.Export(X509ContentType.Pkcs12, "secret"));
            }
            try
            {
                MemoryStream output = new MemoryStream();
                Pages("A1").Save(output, new Log(), Signing(path, "secret"));
                byte[] pdf = output.ToArray();
                string text = Encoding.Latin1.GetString(pdf);
                // 12 is the length of "/ByteRange [", so start lands on the first number.
                int start = text.IndexOf("/ByteRange [") + 12;
                long[] range = Array.ConvertAll(text.Substring(start, text.IndexOf(']', start) - start).Split(' ', StringSplitOptions.RemoveEmptyEntries), long.Parse);
                Assert.Equal(0, range[0]);
                // The two signed ranges start at 0 and end at the file's end; the gap between them
                // is exactly the hex string from '<' to '>'.
                Assert.Equal(pdf.Length, range[2] + range[3]);
                Assert.Equal('<', text[(int)range[1]]);
                Assert.Equal('>', text[(int)range[2] - 1]);
                // The signed data is both ranges joined, without the gap.
                byte[] signed = new byte[range[1] + range[3]];
                Array.Copy(pdf, signed, range[1]);
                Array.Copy(pdf, range[2], signed, range[1], range[3]);
                // Only the hex digits between '<' and '>', hence the offset of 1 and the length
                // minus 2.
                byte[] signature = Convert.FromHexString(text.Substring((int)range[1] + 1, (int)(range[2] - range[1] - 2)));
                // The content is detached because the signed bytes are supplied apart from the
                // signature; CheckSignature(true) verifies only the signature, not the self-signed
                // certificate's chain.
                SignedCms cms = new SignedCms(new ContentInfo(signed), true);
                cms.Decode(signature);
                cms.CheckSignature(true);
                Assert.Equal("CN=Dalronia Test", cms.SignerInfos[0].Certificate.Subject);

                PDFDocument reopened = new PDFDocument(new MemoryStream(pdf));
                PDFDict widget = (PDFDict)((PDFArray)reopened.Pages[0].Get("Annots")).Get(0);
                Assert.Equal("Sig", widget.GetName("FT"));
                // The signature widget is the page's first annotation, and its value dictionary
                // carries the signer name from the settings.
                Assert.Equal("Tester", Encoding.Latin1.GetString(((PDFString)((PDFDict)widget.Get("V")).Get("Name")).Value));

                // A wrong password saves unsigned and logs the error.
                Log log = new Log();
                output = new MemoryStream();
                Pages("A1").Save(output, log, Signing(path, "wrong"));
                Assert.DoesNotContain("/ByteRange", Encoding.Latin1.GetString(output.ToArray()));
                // The failure is logged as the first entry under the log root.
                Assert.IsType<LogError>(log.Root.Children[0]);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
