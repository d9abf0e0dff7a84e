using Dalronia.Drawing.Destinations;

namespace Dalronia.PDF.Cos.CosLevel
{
	/// <summary>
	/// A named destination copied from another PDF: its value (an explicit destination array or
	/// a dictionary with /D) is written as it stands.
	/// </summary>
	internal class CosDestination : TagLayout
	{
		public CosDestination(Tag label, PDFObject value) : base(null, label)
		{
			this.Value = value;
		}

		public PDFObject Value { get; private set; }
	}
}
