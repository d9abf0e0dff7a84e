namespace Dalronia.Drawing.Graphics
{
    using System.IO;
    using Dalronia.IO;

    internal partial class ImageSource
    {
        /// <summary>
        /// The image at the URI, resolved against the location when it is relative.
        /// </summary>
        public ImageSource(string uri, BaseLocation location)
            : this(System.Drawing.Image.FromStream(new URI(location, uri, true, null).OpenRead()))
        {
        }

        /// <summary>
        /// The image held in the stream; the URI only tells where it came from.
        /// </summary>
        public ImageSource(Stream stream, string uri, BaseLocation location)
            : this(System.Drawing.Image.FromStream(stream))
        {
        }
    }
}
