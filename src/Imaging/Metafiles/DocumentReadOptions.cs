namespace Dalronia.Imaging.Metafiles
{
    using Dalronia.Export.Svg;

    /// <summary>
    /// Read options for a document loaded as a resource, such as an embedded one; Parent is the
    /// document it is embedded in.
    /// </summary>
    internal class DocumentReadOptions : ReadOptions
    {
        public DocumentReadOptions(BoundingBox bounds, RenderContext context, Log log) : base(context)
        {
        }

        public FormattedResult Parent { get; set; }
    }
}
