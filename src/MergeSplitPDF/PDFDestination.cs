/*
 * Wraps a PDFDocument that receives pages appended from sources and is saved to a stream or a
 * file. Edition checks gate signing and script removal. In evaluation mode, every save first adds
 * the evaluation mark to the document.
 */
using System;
using System.IO;
using Dalronia.Configuration;
using Dalronia.PDF.Documents;

namespace Dalronia.MergeSplitPDF
{
	/// <summary>
	/// Represents the PDF document that receives merged content and is saved as the result.
	/// </summary>
	public class PDFDestination : IDisposable
	{
		private bool disposed;
		internal PDFDocument document;
		internal PDFEngine engine;

		internal PDFDestination(PDFEngine engine)
		{
			document = new PDFDocument();
			this.engine = engine;
		}

		internal PDFDestination(PDFEngine engine, Stream source)
		{
			document = new PDFDocument(source);
			this.engine = engine;
		}

		internal PDFDestination(PDFEngine engine, string source)
		{
			document = new PDFDocument(source);
			this.engine = engine;
		}

		/// <summary>
		/// The disposed flag makes a second Dispose or Close do nothing, so the document is closed
		/// only once.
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
		/// Appends through a new PDFLog that this method does not keep.
		/// </summary>
		public void Merge(PDFSource source, double weight)
		{
			document.Append(source.document, new PDFLog().InnerLog, weight);
		}

		public void Merge(PDFSource source, PDFLog log, double weight)
		{
			document.Append(source.document, log.InnerLog, weight);
		}

		/// <summary>
		/// The mark is added to the document itself, so saving twice in evaluation mode calls
		/// AddEvaluationMark twice.
		/// </summary>
		public void Save(Stream stream, PDFLog log)
		{
			if (engine.IsEvaluation())
			{
				document.AddEvaluationMark();
			}

			document.Save(stream, log.InnerLog, (PdfOutputSettings)null);
		}

		public void Save(string path, PDFLog log)
		{
			// FileMode.Create creates the file or truncates an existing one, and the stream is
			// closed whether Save returns or throws.
			using (Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				Save(stream, log);
			}
		}

		public void Save(Stream stream, PDFLog log, PDFSecuritySettings settings)
		{
			// The edition check runs first, so an unavailable feature throws before any settings
			// are read or the document is changed.
			if (!engine.IsFeatureAvailable(4))
			{
				throw new InvalidOperationException("digital signatures is not available for the current product edition.");
			}

			PdfOutputSettings output = new PdfOutputSettings(new SecuritySettings(), new DocumentOptions());
			output.Security.CertificatePath = settings.CertificatePath;
			output.Security.CertificatePassword = settings.CertificatePassword;
			output.Security.SignerName = settings.SignerName;
			output.Security.SignerLocation = settings.SignerLocation;
			output.Security.SigningReason = settings.SigningReason;

			if (engine.IsEvaluation())
			{
				document.AddEvaluationMark();
			}

			document.Save(stream, log.InnerLog, output);
		}

		public void Save(string path, PDFLog log, PDFSecuritySettings settings)
		{
			using (Stream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				Save(stream, log, settings);
			}
		}

		public void Close()
		{
			((IDisposable)this).Dispose();
		}

		public int PageCount
		{
			get { return document.Count; }
		}

		public void DeleteJavaScript()
		{
			if (!engine.IsFeatureAvailable(2))
			{
				throw new InvalidOperationException("delete java scripts is not available for the current product edition.");
			}

			document.DeleteJavaScript();
		}

		public void AddBackground(PDFSource background)
		{
			document.AddBackground(background.document);
		}
	}
}
