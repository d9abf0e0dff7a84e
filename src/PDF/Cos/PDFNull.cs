/*
 * The PDF null object; the private constructor leaves Instance as the only one.
 */
namespace Dalronia.PDF.Cos
{
	internal sealed class PDFNull : PDFObject
	{
		internal static readonly PDFNull Instance = new PDFNull();

		private PDFNull()
		{
		}

		internal override void Save(PdfObjectWriter writer)
		{
			writer.Write("null");
		}
	}
}
