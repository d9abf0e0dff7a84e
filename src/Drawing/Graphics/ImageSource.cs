namespace Dalronia.Drawing.Graphics
{
    /// <summary>
    /// An image held as a GDI+ image; a loaded image reads its stream lazily, so the stream stays
    /// open while the image is used.
    /// </summary>
    internal class ImageSource : Image2
    {
        private readonly System.Drawing.Image image;

        public ImageSource(System.Drawing.Image image)
        {
            this.image = image;
        }

        public System.Drawing.Image Image
        {
            get { return image; }
        }
    }
}
