using Dalronia.Drawing;
using Dalronia.Drawing.Destinations;
using Dalronia.Export.Svg;

namespace Dalronia.PDF.Cos.CosLevel
{
	/// <summary>
	/// An outline item copied from another PDF: its dictionary is written as it stands, with
	/// /Parent, /Prev and /Next set for its new place.
	/// </summary>
	internal class CosBookmark : LegendEntry
	{
		public CosBookmark(PDFDict dictionary, RenderContext context) : base(null, (BookmarkStyle)0, null, null, null, true, context)
		{
			this.Dictionary = dictionary;
		}

		public PDFDict Dictionary { get; private set; }
	}
}
