namespace Dalronia.Drawing.Text
{
    using System;
    using System.Text;
    using Dalronia.Export.Output.Graphics;
    using Dalronia.Text;

    /// <summary>
    /// Splits a text element into runs of glyphs of one font and size, and hands each run to
    /// RunReady with the transform that puts the run's first glyph origin, on the baseline, where
    /// the element places it.
    /// </summary>
    internal class TextRenderer
    {
        public delegate void TextRunHandler(AffineTransform transform, TextRun run);

        /// <summary>
        /// Characters of one font and size drawn one after another from the run's origin.
        /// </summary>
        internal class TextRun
        {
            public readonly string Character;
            public readonly Dalronia.Mapping.Font Font;
            /// <summary>
            /// The size of each glyph, in text space units per em.
            /// </summary>
            public readonly double[] FontSizes;

            internal TextRun(TextObject text, int start, int count)
            {
                StringBuilder characters = new StringBuilder(count);
                FontSizes = new double[count];
                for (int i = 0; i < count; i++)
                {
                    characters.Append(text.Glyphs[start + i].Character);
                    FontSizes[i] = text.Glyphs[start + i].Size;
                }
                Character = characters.ToString();
                Font = text.Glyphs[start].Font;
            }
        }

        public event TextRunHandler RunReady;

        private readonly bool asShapes;

        /// <summary>
        /// Drawing glyphs as shapes gives each glyph a run of its own.
        /// </summary>
        public TextRenderer(bool asShapes)
        {
            this.asShapes = asShapes;
        }

        /// <summary>
        /// A run holds at most maxGlyphs glyphs. Characters the font has no glyph for are not
        /// handed on, but their advance (0) still counts. For example "AV" in Helvetica 10 gives
        /// one run at x 0, or as shapes "A" at 0 and "V" at 6.67.
        /// </summary>
        public void Render(TextElement text, int maxGlyphs)
        {
            TextLayout layout = text.Text;
            TextObject owner = layout.Start.Owner;
            TextEnumerator runs = new TextEnumerator(owner);
            int limit = asShapes || maxGlyphs < 1 ? 1 : maxGlyphs;
            double x = 0;
            while (runs.MoveNext(layout.Start, layout.End.Index - layout.Start.Index))
            {
                TextEnumerator.Run run = runs.Current;
                for (int i = run.Start; i < run.Start + run.Length; i += limit)
                {
                    int count = Math.Min(limit, run.Start + run.Length - i);
                    if (run.IsGlyphRun && RunReady != null)
                        RunReady(text.Transform.Multiply(new AffineTransform(1, 0, 0, 1, x, 0)), new TextRun(owner, i, count));
                    for (int j = i; j < i + count; j++)
                        x += owner.Glyphs[j].Advance;
                }
            }
        }
    }
}
