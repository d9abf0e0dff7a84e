/*
 * A PDF number kept as a double and saved through PdfObjectWriter.FormatNumber.
 */
namespace Dalronia.PDF.Cos
{
	internal sealed class PDFNumber : PDFObject
	{
		internal readonly double Value;

		internal PDFNumber(double value)
		{
			this.Value = value;
		}

		internal override void Save(PdfObjectWriter writer)
		{
			writer.Write(PdfObjectWriter.FormatNumber(this.Value));
		}
	}
}
