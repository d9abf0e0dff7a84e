using Dalronia.Drawing;
using Dalronia.Export.Output.Graphics;

namespace Dalronia.PDF.Cos.PDFProcessor
{
	/// <summary>
	/// A form XObject taken as it stands from a PDF (a COS stream), drawn under the group's
	/// transform.
	/// </summary>
	internal class PDFGrCustomObj : GroupElement
	{
		public PDFGrCustomObj(AffineTransform transform, PDFStream xObject) : base(transform, null, null)
		{
			this.XObject = xObject;
		}

		public PDFStream XObject { get; private set; }
	}
}
