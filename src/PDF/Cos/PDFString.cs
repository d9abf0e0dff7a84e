namespace Dalronia.PDF.Cos
{
	/// <summary>
	/// A string object; its bytes are kept as they stand in the file.
	/// </summary>
	internal sealed class PDFString : PDFObject
	{
		internal readonly byte[] Value;

		internal PDFString(byte[] value)
		{
			this.Value = value;
		}

		internal override void Save(PdfObjectWriter writer)
		{
			writer.WriteString(this.Value);
		}
	}
}
