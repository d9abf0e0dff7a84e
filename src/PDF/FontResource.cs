namespace Dalronia.PDF
{
	/// <summary>
	/// A font that can be written as a PDF font: Save writes its objects, the font dictionary
	/// under the font itself as key.
	/// </summary>
	internal interface FontResource
	{
		void Save(PdfObjectWriter writer);
	}
}
