namespace Dalronia.Export
{
    using Dalronia.Configuration;

    /// <summary>
    /// How resources of a document are found: its settings and the fonts to lay text out with.
    /// </summary>
    internal class ResolverOptions
    {
        private readonly FontSource fonts;

        public ResolverOptions(ResolverSettings settings, FontSource fonts)
        {
            this.fonts = fonts;
        }

        public FontSource Fonts
        {
            get { return fonts; }
        }
    }
}
