namespace Dalronia.Mapping.Instances
{
	/// <summary>
	/// How the glyphs of a font stand for characters (Unicode code points).
	/// </summary>
	internal abstract class Encoding
	{
		/// <summary>
		/// The character a glyph shows, or -1.
		/// </summary>
		public abstract int GetCharCode(int glyph);

		/// <summary>
		/// The glyph that shows a character, or -1 when the font has none.
		/// </summary>
		public abstract int GetGlyph(int charCode);
	}
}
