namespace Dalronia.Text
{
    using Dalronia.Mapping;

    /// <summary>
    /// The font that text asks for. Family, weight and style choose the face; the stretch, the
    /// relative weight and slant and the small-caps flag do not.
    /// </summary>
    internal class FontDescriptor
    {
        private readonly FontFamily2 family;
        private readonly int weight;
        private readonly FontStyle style;

        public FontDescriptor(FontFamily2 family, int weight, FontStyle style, int stretch, FontWeight relativeWeight, FontSlant slant, bool smallCaps)
        {
            this.family = family;
            this.weight = weight;
            this.style = style;
        }

        public FontFamily2 Family
        {
            get { return family; }
        }

        /// <summary>
        /// The style with Bold added from weight 600 (semi-bold) up, e.g. 700 gives Bold.
        /// </summary>
        public FontStyle Style
        {
            get { return weight >= 600 ? style | FontStyle.Bold : style; }
        }
    }
}
