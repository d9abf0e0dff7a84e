using System.Collections.Generic;

namespace Dalronia.Mapping
{
	/// <summary>
	/// Maps characters to the glyphs of a font and back, added in runs of consecutive characters.
	/// </summary>
	internal class GlyphMap
	{
		private readonly Dictionary<int, int> glyphs = new Dictionary<int, int>();
		private readonly Dictionary<int, int> characters = new Dictionary<int, int>();

		/// <summary>
		/// Maps the characters first to last to glyph, glyph + step, and so on. A character keeps
		/// the glyph it was first given, and a glyph gives back the first character mapped to it.
		/// </summary>
		public void Add(int first, int last, int glyph, int step)
		{
			for (int c = first; c <= last; c++, glyph += step)
			{
				glyphs.TryAdd(c, glyph);
				characters.TryAdd(glyph, c);
			}
		}

		/// <summary>
		/// The glyph of a character, or -1.
		/// </summary>
		public int GetGlyph(int character)
		{
			int glyph;
			return glyphs.TryGetValue(character, out glyph) ? glyph : -1;
		}

		/// <summary>
		/// The character a glyph shows, or -1.
		/// </summary>
		public int GetCharCode(int glyph)
		{
			int character;
			return characters.TryGetValue(glyph, out character) ? character : -1;
		}
	}
}
