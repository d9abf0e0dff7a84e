namespace Dalronia
{
    using System.Collections.Generic;
    using Dalronia.Export.Svg;
    using Dalronia.Imaging.Metafiles;

    /// <summary>
    /// What a reader draws into: the document context and the bounds of the read. Each page the
    /// reader begins is made by the subclass and is the destination until the page is ended.
    /// </summary>
    internal abstract class ReadOptions
    {
        private readonly RenderContext context;
        private readonly BoundingBox bounds;
        private readonly List<StatefulGraphics> open = new List<StatefulGraphics>();

        protected ReadOptions(BoundingBox bounds, RenderContext context)
        {
            this.bounds = bounds;
            this.context = context;
        }

        public RenderContext Context
        {
            get { return context; }
        }

        /// <summary>
        /// The page being drawn, or null outside BeginPage and EndPage.
        /// </summary>
        public StatefulGraphics Dest
        {
            get { return open.Count == 0 ? null : open[open.Count - 1]; }
        }

        /// <summary>
        /// Makes a page of the box (the bounds of the read when null; a reader that learns the
        /// size sets it) and draws into it until EndPage is called with the number returned.
        /// </summary>
        public int BeginPage(BoundingBox box, ImagePage page)
        {
            StatefulGraphics dest = CreatePage(box ?? bounds ?? new BoundingBox(0, 0, 0, 0));
            page.Dest = dest;
            open.Add(dest);
            return open.Count - 1;
        }

        public void EndPage(int state)
        {
            open.RemoveRange(state, open.Count - state);
        }

        protected abstract StatefulGraphics CreatePage(BoundingBox box);
    }
}
