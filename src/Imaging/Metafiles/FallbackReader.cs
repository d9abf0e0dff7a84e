using System;
using System.IO;
using Dalronia.Export.Svg;
using Dalronia.IO;
using Dalronia.Xml;

namespace Dalronia.Imaging.Metafiles
{
    /// <summary>
    /// The reader of last resort: a source GDI+ can decode becomes one bitmap page, of the
    /// image's size at its resolution unless bounds are given. Anything else is reported to the
    /// log as an unknown input format and the read fails.
    /// </summary>
    internal class FallbackReader
    {
        private const string UnknownFormat = "Unknown input format.";

        public FormattedResult Read(ImageSource source, ReadOptions options, Log log, BoundingBox bounds)
        {
            System.Drawing.Image image = null;
            if (source != null && source.GetStream() != null)
            {
                source.Rewind();
                try
                {
                    image = System.Drawing.Image.FromStream(source.GetStream());
                }
                catch (Exception)
                {
                    // GDI+ reports data it cannot decode with several exception types.
                }
            }
            if (image == null)
                return Fail(log, source == null ? null : source.Uri);
            return ReadImage(source, image, options, bounds);
        }

        /// <summary>
        /// Makes one page of the image.
        /// </summary>
        internal static FormattedResult ReadImage(ImageSource source, System.Drawing.Image image, ReadOptions options, BoundingBox bounds)
        {
            FormattedResult result = new FormattedResult(source);
            BoundingBox box = bounds ?? new BoundingBox(0, 0, image.Width * 72.0 / image.HorizontalResolution, image.Height * 72.0 / image.VerticalResolution);
            ImagePage page = new ImagePage(result, box);
            int state = options.BeginPage(box, page);
            // The image has a box of its own, which keeps its size when the page's grows.
            options.Dest.DrawImage(new Dalronia.Drawing.Graphics.ImageSource(image), new BoundingBox(box.Left, box.Bottom, box.Right, box.Top));
            result.Pages.Add(page);
            options.EndPage(state);
            return result;
        }

        /// <summary>
        /// An XML document whose root element no format claims.
        /// </summary>
        public FormattedResult Read(XmlNode root, XmlReadOptions xmlOptions, ReadOptions options, Log log, BoundingBox bounds)
        {
            return Fail(log, root.Name);
        }

        private static FormattedResult Fail(Log log, object source)
        {
            log.Write(Log.PriorityEnum.Error, UnknownFormat, source);
            throw new InvalidDataException(UnknownFormat);
        }
    }
}
