namespace Dalronia.Export
{
    internal partial class SourceResolver
    {
        /// <summary>
        /// The fonts text is laid out with.
        /// </summary>
        public FontSource Default
        {
            get { return options.Fonts; }
        }
    }
}
