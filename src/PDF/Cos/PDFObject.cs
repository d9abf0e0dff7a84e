namespace Dalronia.PDF.Cos
{
	/// <summary>
	/// A COS object: null, boolean, number, string, name, array, dictionary, stream or an
	/// indirect reference. Objects compare by identity, so an object serves as its own key when
	/// it is written as an indirect object.
	/// </summary>
	internal abstract class PDFObject
	{
		/// <summary>
		/// The object a reference points to; any other object is its own value.
		/// </summary>
		internal virtual PDFObject Resolve()
		{
			return this;
		}

		/// <summary>
		/// Writes the object's value at the writer's current position.
		/// </summary>
		internal abstract void Save(PdfObjectWriter writer);
	}
}
