namespace Dalronia
{
    using Dalronia.Export.Svg;

    /// <summary>
    /// What a reader draws into: the document context, the bounds of the read and its log.
    /// </summary>
    internal abstract class ReadOptions
    {
        private readonly RenderContext context;

        protected ReadOptions(RenderContext context)
        {
            this.context = context;
        }

        public RenderContext Context
        {
            get { return context; }
        }
    }
}
