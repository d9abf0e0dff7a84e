namespace Dalronia.Text
{
    /// <summary>
    /// Builds styled text. Marks taken between appends bound the layouts drawn from it; the
    /// layouts get their glyphs when the text is finished.
    /// </summary>
    internal class TextBuilder
    {
        private readonly TextObject text = new TextObject();

        public TextRun Mark
        {
            get { return new TextRun(text, text.Length); }
        }

        public void Append(string value, TextStyle style)
        {
            text.Append(value, style);
        }

        public void Finish(int firstIndex, bool kerning, FontSource fonts)
        {
            text.Finish(firstIndex, kerning, fonts);
        }
    }
}
