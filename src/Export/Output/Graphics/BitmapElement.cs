/*
 * Keeps an image together with the box it fills, tagged Bitmap for writers; FormObject.DrawImage
 * puts it in the current group and grows the parent's bounds by the box's four corners.
 */
namespace Dalronia.Export.Output.Graphics
{
    using Dalronia.Drawing;

    /// <summary>
    /// An image stretched over a box.
    /// </summary>
    internal class BitmapElement : DisposableGraphics
    {
        private readonly Image2 bitmap;
        /// <summary>
        /// The box is in the space under the enclosing group's transform.
        /// </summary>
        private readonly BoundingBox position;

        public BitmapElement(Image2 bitmap, BoundingBox position)
        {
            this.bitmap = bitmap;
            this.position = position;
        }

        public Image2 Bitmap
        {
            get { return bitmap; }
        }

        public BoundingBox Position
        {
            get { return position; }
        }

        public override GraphicsKind Kind
        {
            get { return GraphicsKind.Bitmap; }
        }
    }
}
