namespace Dalronia.Drawing
{
    /// <summary>
    /// A raster image placed on a page.
    /// </summary>
    internal abstract class Image2
    {
        public abstract int PixelWidth { get; }

        public abstract int PixelHeight { get; }

        /// <summary>
        /// Where the image was loaded from; null for an image made in memory.
        /// </summary>
        public virtual string BaseURI
        {
            get { return null; }
        }

        /// <summary>
        /// Resamples the pixels to the new size, in place: every use of the image sees the new size.
        /// </summary>
        public abstract void Resize(int width, int height);
    }
}
