/*
 * Wraps one PDF document, opened empty, from a stream or from a path, together with the engine
 * passed in. Split builds a single list of page numbers and asks the document to split on it. It
 * then saves the first resulting document to a rewound memory stream and returns that stream as a
 * PDFDestination. Dispose, called directly or through Close, closes the document once.
 */
using Dalronia.ATXml;
using Dalronia.Configuration;
using Dalronia.MergeSplitPDF;
using System;
using System.Collections.Generic;
using System.IO;

namespace Dalronia.MergeSplitPDF
{
    public class PDFSource : IDisposable
    {
        internal Dalronia.PDF.Documents.PDFDocument document;
        internal PDFEngine engine;
        private bool disposed;

        internal PDFSource(PDFEngine engine)
        {
            document = new Dalronia.PDF.Documents.PDFDocument();
            this.engine = engine;
        }

        internal PDFSource(PDFEngine engine, Stream source)
        {
            document = new Dalronia.PDF.Documents.PDFDocument(source);
            this.engine = engine;
        }

        internal PDFSource(PDFEngine engine, string source)
        {
            document = new Dalronia.PDF.Documents.PDFDocument(source);
            this.engine = engine;
        }

        /// <summary>
        /// disposed is set before Close runs, so a second call, or a call after Close has thrown,
        /// does nothing.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (!disposed)
            {
                disposed = true;
                document.Close();
            }
        }

        /// <summary>
        /// Parses a range such as "1-3,7" into pages 1, 2, 3 and 7 in that order. Duplicates are
        /// kept, and a reversed pair such as "5-2" adds no pages.
        /// </summary>
        public PDFDestination Split(string range, PDFLog log, double weight)
        {
            string[] parts = range.Split(',');
            List<int>[] pageLists = new List<int>[] { new List<int>() };

            for (int i = 0; i < parts.Length; i++)
            {
                string[] bounds = parts[i].Split('-');
                // A part with two dashes, such as "1-2-3", splits into three pieces and is
                // rejected.
                if (bounds.Length != 2 && bounds.Length != 1)
                {
                    throw new ArgumentException("range is not valid. range sample: 1-6,9,19-26 ");
                }

                if (bounds.Length == 2)
                {
                    // Convert.ToInt16 throws FormatException on text that is not a number,
                    // including the empty part in "1,,2", and OverflowException above 32767.
                    int first = Convert.ToInt16(bounds[0].Trim());
                    int last = Convert.ToInt16(bounds[1].Trim());
                    for (int page = first; page <= last; ++page)
                    {
                        pageLists[0].Add(page);
                    }
                }
                else
                {
                    int page = Convert.ToInt16(parts[i].Trim());
                    pageLists[0].Add(page);
                }
            }
            // Only one page list is passed, so only documents[0] is used.
            Dalronia.PDF.Documents.PDFDocument[] documents = document.Split(pageLists, log.InnerLog, weight);

            Stream destStream = new MemoryStream();
            documents[0].Save(destStream, new Log(), (PdfOutputSettings)null);
            // Rewinds the stream so PDFDestination reads the saved PDF from its start.
            destStream.Position = 0;
            return new PDFDestination(engine, destStream);
        }

        public PDFDestination Split(PageRange range, PDFLog log, double weight)
        {
            List<int>[] pageLists = new List<int>[] { new List<int>() };
            // GetPageNumbers receives the document's page count to resolve the range against it.
            pageLists[0].AddRange(range.GetPageNumbers(document.Count));
            Dalronia.PDF.Documents.PDFDocument[] documents = document.Split(pageLists, log.InnerLog, weight);

            Stream destStream = new MemoryStream();
            documents[0].Save(destStream, new Log(), (PdfOutputSettings)null);
            destStream.Position = 0;
            return new PDFDestination(engine, destStream);
        }

        public bool IsEncrypted
        {
            get
            {
                return document.IsEncrypted;
            }
        }

        public void Close()
        {
            ((IDisposable)this).Dispose();
        }

        /// <summary>
        /// Throws unless engine.IsFeatureAvailable(2) allows it for the current edition.
        /// </summary>
        public void DeleteJavaScript()
        {
            // The feature check runs before the document is touched, so a refused call changes
            // nothing.
            if (!engine.IsFeatureAvailable(2))
            {
                throw new InvalidOperationException("delete java scripts is not available for the current product edition.");
            }

            document.DeleteJavaScript();
        }       
    }
}
