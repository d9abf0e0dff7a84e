/*
 * A PDF boolean, saved as true or false; the private constructor makes True and False the only
 * instances.
 */
namespace Dalronia.PDF.Cos
{
	internal sealed class PDFBoolean : PDFObject
	{
		internal static readonly PDFBoolean True = new PDFBoolean(true);
		internal static readonly PDFBoolean False = new PDFBoolean(false);

		internal readonly bool Value;

		private PDFBoolean(bool value)
		{
			this.Value = value;
		}

		internal override void Save(PdfObjectWriter writer)
		{
			writer.Write(this.Value ? "true" : "false");
		}
	}
}
