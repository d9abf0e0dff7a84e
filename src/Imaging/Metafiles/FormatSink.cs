namespace Dalronia.Imaging.Metafiles
{
    using Dalronia.Export.Svg;

    /// <summary>
    /// Read options whose output goes into the context's pages.
    /// </summary>
    internal class FormatSink : ReadOptions
    {
        public FormatSink(BoundingBox bounds, RenderContext context, Log log) : base(bounds, context)
        {
        }

        protected override StatefulGraphics CreatePage(BoundingBox box)
        {
            return Context.Pages.Add(box);
        }
    }
}
