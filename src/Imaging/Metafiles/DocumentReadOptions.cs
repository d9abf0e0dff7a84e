namespace Dalronia.Imaging.Metafiles
{
    using Dalronia.Export.Svg;

    /// <summary>
    /// Read options for a document loaded as a resource, such as an embedded one; Parent is the
    /// document it is embedded in. Its pages become forms of the context, not output pages.
    /// </summary>
    internal class DocumentReadOptions : ReadOptions
    {
        public DocumentReadOptions(BoundingBox bounds, RenderContext context, Log log) : base(bounds, context)
        {
        }

        public FormattedResult Parent { get; set; }

        protected override StatefulGraphics CreatePage(BoundingBox box)
        {
            return Context.Forms.Add(box);
        }
    }
}
