namespace Dalronia.Text
{
    using Dalronia.Collections;

    internal partial class TextObject
    {
        public TextObject()
        {
        }

        /// <summary>
        /// Text read back glyph by glyph. Each value list holds the values in turn; a glyph whose
        /// flags have a list's bit (1 advance, 2 x offset, 4 y offset, 8 character spacing, 16 word
        /// spacing, 32 level, 64 code, 128 scale) takes that list's next value, the others keep
        /// the value before (the first value of a list no glyph flags). Spacing is added to the
        /// advance, word spacing only after a space.
        /// </summary>
        public TextObject(ValueList<GlyphInfo> glyphInfos, ValueList<double> advances, ValueList<double> offsetsX, ValueList<double> offsetsY,
            ValueList<double> charSpacings, ValueList<double> wordSpacings, ValueList<int> levels, ValueList<TextCode> codes, ValueList<double> scales)
        {
            int[] positions = { -1, -1, -1, -1, -1, -1, -1, -1 };
            foreach (GlyphInfo glyph in glyphInfos)
            {
                for (int bit = 0; bit < positions.Length; bit++)
                    if ((glyph.Flags & (1 << bit)) != 0)
                        positions[bit]++;
                glyph.Advance = Value(advances, positions[0]) + Value(charSpacings, positions[3]);
                if (glyph.Character == ' ')
                    glyph.Advance += Value(wordSpacings, positions[4]);
                glyph.OffsetX = Value(offsetsX, positions[1]);
                glyph.OffsetY = Value(offsetsY, positions[2]);
                glyph.Level = Value(levels, positions[5]);
                glyph.Code = Value(codes, positions[6]);
                glyph.Scale = Value(scales, positions[7]);
                text.Append(glyph.Character);
                glyphs.Add(glyph);
            }
        }

        private static T Value<T>(ValueList<T> values, int position)
        {
            return values[position < 0 ? 0 : position];
        }

        internal partial class GlyphInfo
        {
            public int Flags;
            public double OffsetX, OffsetY, Scale;
            public int Level;
            public TextCode Code;

            public GlyphInfo()
            {
            }

            /// <summary>
            /// A glyph of the encoding's font standing for its character code, in text space (size
            /// 1).
            /// </summary>
            public GlyphInfo(int glyph, FontEncoding encoding, TextOptions options, int flags)
            {
                GlyphCode = glyph;
                Font = encoding.Font;
                Character = (char)encoding.CharCode;
                Size = 1;
                Flags = flags;
            }
        }
    }
}
