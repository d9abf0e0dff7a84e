namespace Dalronia.Drawing.Text
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Dalronia.Export.Output.Graphics;
    using Dalronia.Mapping;
    using Dalronia.Text;

    /// <summary>
    /// Cuts the glyphs of a text element into runs that share a font and size and hands each run
    /// to RunReady with the transform that puts its first glyph in place.
    /// </summary>
    internal class TextRenderer
    {
        internal delegate void TextRunHandler(AffineTransform transform, TextRun run);

        /// <summary>
        /// Glyphs set in one font and size, with their characters. The text state values are
        /// one-element arrays; Adjustments gives, for each glyph, how much further than the
        /// font's own width the layout moves after it, in units of the font size.
        /// </summary>
        internal class TextRun
        {
            public Font Font;
            public string Text;
            public readonly List<TextObject.GlyphInfo> Glyphs = new List<TextObject.GlyphInfo>();
            public readonly List<double> Adjustments = new List<double>();
            public double[] FontSize;
            public readonly double[] HorizontalScaling = { 1 };
            public readonly double[] CharacterSpacing = { 0 };
            public readonly double[] WordSpacing = { 0 };
            public readonly double[] Rise = { 0 };
        }

        private readonly bool resolveWidths;

        public event TextRunHandler RunReady;

        /// <summary>
        /// Glyphs of a font this returns false for are left out (their advance still counts).
        /// </summary>
        public event Func<Font, bool> FontFilter;

        /// <summary>
        /// With resolveWidths the runs carry the layout's advances as adjustments (kerning, for
        /// one); without, the fonts' own widths place the glyphs.
        /// </summary>
        public TextRenderer(bool resolveWidths)
        {
            this.resolveWidths = resolveWidths;
        }

        /// <summary>
        /// A run ends at a change of font or size, at a glyph left out, or after maxGlyphs glyphs.
        /// </summary>
        public void Render(TextElement element, int maxGlyphs)
        {
            TextObject text = element.Text.Start.Owner;
            int end = Math.Min(element.Text.End.Index, text.Glyphs.Count);
            TextRun run = null;
            StringBuilder characters = new StringBuilder();
            double x = 0, runX = 0;
            for (int i = element.Text.Start.Index; i < end; i++)
            {
                TextObject.GlyphInfo glyph = text.Glyphs[i];
                bool accepted = glyph.Font != null && (FontFilter == null || FontFilter(glyph.Font));
                if (run != null && (!accepted || !Equals(glyph.Font, run.Font) || glyph.Size != run.FontSize[0] || run.Glyphs.Count >= maxGlyphs))
                {
                    Emit(element, run, characters, runX);
                    run = null;
                }
                if (accepted)
                {
                    if (run == null)
                    {
                        run = new TextRun { Font = glyph.Font, FontSize = new double[] { glyph.Size } };
                        runX = x;
                    }
                    run.Glyphs.Add(glyph);
                    characters.Append(glyph.Character);
                    double width = glyph.GlyphCode >= 0 ? glyph.Font.Width(glyph.GlyphCode) * glyph.Size / 1000.0 : 0;
                    run.Adjustments.Add(resolveWidths && glyph.Size != 0 ? (glyph.Advance - width) / glyph.Size : 0);
                }
                x += glyph.Advance;
            }
            if (run != null)
                Emit(element, run, characters, runX);
        }

        private void Emit(TextElement element, TextRun run, StringBuilder characters, double x)
        {
            run.Text = characters.ToString();
            characters.Clear();
            if (RunReady != null)
                RunReady(element.Transform.Multiply(new AffineTransform(1, 0, 0, 1, x, 0)), run);
        }
    }
}
