namespace Dalronia.Imaging.Metafiles
{
    using Dalronia.Export.Svg;

    /// <summary>
    /// One page of a read document and the surface it was drawn on.
    /// </summary>
    internal class ImagePage
    {
        private readonly StatefulGraphics dest;

        public ImagePage(StatefulGraphics dest)
        {
            this.dest = dest;
        }

        public StatefulGraphics Dest
        {
            get { return dest; }
        }
    }
}
