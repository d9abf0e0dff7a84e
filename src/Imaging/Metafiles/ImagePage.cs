using Dalronia.Export.Svg;

namespace Dalronia.Imaging.Metafiles
{
    /// <summary>
    /// One page of a read document: its box and the graphics it was drawn into.
    /// </summary>
    internal class ImagePage
    {
        public ImagePage(FormattedResult document, BoundingBox bbox)
        {
            this.BBox = bbox;
        }

        public BoundingBox BBox { get; set; }

        /// <summary>
        /// Set when the page is begun.
        /// </summary>
        public StatefulGraphics Dest { get; set; }
    }
}
