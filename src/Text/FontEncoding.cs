namespace Dalronia.Text
{
    using Dalronia.Mapping;

    /// <summary>
    /// A font with the character code a glyph of it stands for.
    /// </summary>
    internal struct FontEncoding
    {
        public readonly Font Font;
        public readonly int CharCode;

        public FontEncoding(Font font, int charCode)
        {
            Font = font;
            CharCode = charCode;
        }
    }
}
