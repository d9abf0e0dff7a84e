namespace Dalronia.Text
{
    /// <summary>
    /// The font and size of a stretch of text.
    /// </summary>
    internal class TextStyle
    {
        private readonly FontDescriptor font;
        private readonly double size;

        public TextStyle(FontDescriptor font, double size)
        {
            this.font = font;
            this.size = size;
        }

        public FontDescriptor Font
        {
            get { return font; }
        }

        public double Size
        {
            get { return size; }
        }
    }
}
