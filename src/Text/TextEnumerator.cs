namespace Dalronia.Text
{
    /// <summary>
    /// Walks finished text run by run: a run is a stretch of glyphs of one face (by name, as each
    /// glyph may hold a font object of its own) and size that the face either has or lacks
    /// throughout.
    /// </summary>
    internal class TextEnumerator
    {
        internal struct Run
        {
            public int Start;
            public int Length;
            /// <summary>
            /// False for a stretch of characters the font has no glyph for.
            /// </summary>
            public bool IsGlyphRun;
        }

        private readonly TextObject text;
        private int next = -1;
        private int end;
        private Run current;

        public TextEnumerator(TextObject text)
        {
            this.text = text;
        }

        public Run Current
        {
            get { return current; }
        }

        /// <summary>
        /// The first glyph of the current run, whose font and size the whole run shares.
        /// </summary>
        public TextObject.GlyphInfo Style
        {
            get { return text.Glyphs[current.Start]; }
        }

        /// <summary>
        /// The first call starts at the mark and walks at most count glyphs from it; later calls go
        /// on from the run before. False once no glyph is left.
        /// </summary>
        public bool MoveNext(TextRun start, int count)
        {
            if (next < 0)
            {
                next = start.Index;
                end = (int)System.Math.Min((long)start.Index + count, text.Glyphs.Count);
            }
            if (next >= end)
                return false;
            TextObject.GlyphInfo first = text.Glyphs[next];
            int i = next + 1;
            while (i < end && text.Glyphs[i].Font.FontName == first.Font.FontName && text.Glyphs[i].Size == first.Size && (text.Glyphs[i].GlyphCode >= 0) == (first.GlyphCode >= 0))
                i++;
            current = new Run { Start = next, Length = i - next, IsGlyphRun = first.GlyphCode >= 0 };
            next = i;
            return true;
        }
    }
}
