namespace Dalronia.Drawing.Graphics
{
    /// <summary>
    /// An image held as a GDI+ image; a loaded image reads its stream lazily, so the stream stays
    /// open while the image is used.
    /// </summary>
    internal partial class ImageSource : Image2
    {
        private System.Drawing.Image image;

        public ImageSource(System.Drawing.Image image)
        {
            this.image = image;
        }

        public System.Drawing.Image Image
        {
            get { return image; }
        }

        /// <summary>
        /// The format the image was read in; a resized image is a bitmap in memory.
        /// </summary>
        public System.Drawing.Imaging.ImageFormat Format
        {
            get { return image.RawFormat; }
        }

        public override int PixelWidth
        {
            get { return image.Width; }
        }

        public override int PixelHeight
        {
            get { return image.Height; }
        }

        public override void Resize(int width, int height)
        {
            image = new System.Drawing.Bitmap(image, width, height);
        }
    }
}
