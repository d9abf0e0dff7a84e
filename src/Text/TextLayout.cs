namespace Dalronia.Text
{
    /// <summary>
    /// The text between two marks of one builder, set on one line.
    /// </summary>
    internal class TextLayout
    {
        private readonly TextRun start;
        private readonly TextRun end;

        public TextLayout(TextRun start, TextRun end)
        {
            this.start = start;
            this.end = end;
        }

        public TextRun Start
        {
            get { return start; }
        }

        public TextRun End
        {
            get { return end; }
        }

        /// <summary>
        /// The sum of the glyph advances; 0 until the text is finished.
        /// </summary>
        public double Width
        {
            get
            {
                double width = 0;
                for (int i = start.Index; i < end.Index && i < start.Owner.Glyphs.Count; i++)
                    width += start.Owner.Glyphs[i].Advance;
                return width;
            }
        }
    }
}
