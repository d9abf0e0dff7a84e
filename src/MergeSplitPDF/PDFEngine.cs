using System.IO;

namespace Dalronia.MergeSplitPDF
{
	/// <summary>
	/// The starting point of the merge/split API: opens sources and destinations. No licence key
	/// exists, so this is the evaluation edition: saved documents carry the evaluation mark and the
	/// edition features (2: delete JavaScript, 4: digital signatures) are not available.
	/// </summary>
	public class PDFEngine
	{
		/// <summary>
		/// An empty source without pages.
		/// </summary>
		public PDFSource CreateSource()
		{
			return new PDFSource(this);
		}

		public PDFSource OpenSource(string path)
		{
			return new PDFSource(this, path);
		}

		public PDFSource OpenSource(Stream stream)
		{
			return new PDFSource(this, stream);
		}

		/// <summary>
		/// A new document without pages, to merge sources into.
		/// </summary>
		public PDFDestination CreateDestination()
		{
			return new PDFDestination(this);
		}

		public PDFDestination OpenDestination(string path)
		{
			return new PDFDestination(this, path);
		}

		public PDFDestination OpenDestination(Stream stream)
		{
			return new PDFDestination(this, stream);
		}

		internal bool IsEvaluation()
		{
			return true;
		}

		internal bool IsFeatureAvailable(int feature)
		{
			// The evaluation edition has none of the edition features.
			return false;
		}
	}
}
