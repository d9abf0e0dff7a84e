using System.Drawing;

namespace Dalronia.Mapping
{
	/// <summary>
	/// Boxes of the standard fonts' glyphs, as Rectangle(llx, lly, width, height) like a font's
	/// bounding box.
	/// </summary>
	internal static class GlyphBounds
	{
		/// <summary>
		/// The box of a glyph; empty for a code the font lacks.
		/// </summary>
		public static Rectangle GetBounds(StandardFontKind kind, int glyph)
		{
			return glyph >= 0 && glyph < 256 ? GlyphWidthTable.boxes[(int)kind][glyph] : Rectangle.Empty;
		}
	}
}
