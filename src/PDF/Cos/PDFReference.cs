namespace Dalronia.PDF.Cos
{
	/// <summary>
	/// An indirect reference "n g R", resolved through its Cos document.
	/// </summary>
	internal sealed class PDFReference : PDFObject
	{
		internal readonly CosDocument Document;
		internal readonly int Number;

		internal PDFReference(CosDocument document, int number)
		{
			this.Document = document;
			this.Number = number;
		}

		/// <summary>
		/// The referenced object; PDFNull when the document has no such object.
		/// </summary>
		internal override PDFObject Resolve()
		{
			return this.Document.GetObject(this.Number);
		}

		/// <summary>
		/// Writes a reference to the object's writer key: the target object itself, or, for a
		/// dictionary with a Target, that Target. A reference to nothing is written as null.
		/// </summary>
		internal override void Save(PdfObjectWriter writer)
		{
			PDFObject target = this.Resolve();
			PDFDict dict = target as PDFDict;
			if (target is PDFNull)
				writer.Write("null");
			else if (dict != null && dict.Target != null)
				writer.WriteReference(dict.Target);
			else
				writer.WriteReference(target);
		}
	}
}
