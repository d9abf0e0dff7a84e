namespace Dalronia.Text
{
    using System.Collections.Generic;
    using System.Text;
    using Dalronia.Mapping;

    /// <summary>
    /// Built text: its characters with their styles and, once finished, a glyph for each
    /// character.
    /// </summary>
    internal partial class TextObject
    {
        internal partial class GlyphInfo
        {
            public char Character;
            public Font Font;
            public int GlyphCode;
            public double Size;
            /// <summary>
            /// How far the pen moves past the glyph, in text space units.
            /// </summary>
            public double Advance;
        }

        private readonly StringBuilder text = new StringBuilder();
        private readonly List<TextStyle> styles = new List<TextStyle>();
        private readonly List<GlyphInfo> glyphs = new List<GlyphInfo>();

        public int Length
        {
            get { return text.Length; }
        }

        /// <summary>
        /// Glyphs of the finished characters, one per character in order.
        /// </summary>
        public List<GlyphInfo> Glyphs
        {
            get { return glyphs; }
        }

        internal void Append(string value, TextStyle style)
        {
            text.Append(value);
            for (int i = 0; i < value.Length; i++)
                styles.Add(style);
        }

        /// <summary>
        /// Resolves each character from firstIndex on to a glyph of the font its style asks for.
        /// Widths are in thousandths of the size, as the fonts give them; a character the font lacks
        /// gets glyph -1 and no width.
        /// </summary>
        internal void Finish(int firstIndex, bool kerning, FontSource fonts)
        {
            if (glyphs.Count > firstIndex)
                glyphs.RemoveRange(firstIndex, glyphs.Count - firstIndex);
            for (int i = glyphs.Count; i < text.Length; i++)
            {
                TextStyle style = styles[i];
                Font font = fonts.GetFont(style.Font.Family.Name, style.Font.Style).font;
                GlyphInfo glyph = new GlyphInfo { Character = text[i], Font = font, Size = style.Size };
                glyph.GlyphCode = font.Encoding.GetGlyph(text[i]);
                if (glyph.GlyphCode >= 0)
                    glyph.Advance = font.Width(glyph.GlyphCode) * style.Size / 1000.0;
                GlyphInfo previous = i == 0 ? null : glyphs[i - 1];
                // A kerning pair adjusts the advance of its first glyph.
                if (kerning && previous != null && previous.Font == font && font.Features != null && previous.GlyphCode >= 0 && glyph.GlyphCode >= 0)
                    previous.Advance += font.Features.GetValue(previous.GlyphCode << 16 | glyph.GlyphCode) * style.Size / 1000.0;
                glyphs.Add(glyph);
            }
        }
    }
}
