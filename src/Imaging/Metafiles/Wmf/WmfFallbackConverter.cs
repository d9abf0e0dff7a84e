using System;
using System.Drawing;
using Dalronia.Export.Svg;
using Dalronia.IO;

namespace Dalronia.Imaging.Metafiles.Wmf
{
    /// <summary>
    /// Reads a WMF picture through GDI+: it is rendered on white to a 96-dpi bitmap, which
    /// becomes one page of the picture's size. Null when GDI+ cannot load it.
    /// </summary>
    internal class WmfFallbackConverter
    {
        public FormattedResult Convert(ImageSource source, ReadOptions readOptions, Log log, BoundingBox bounds)
        {
            Image picture;
            try
            {
                source.Rewind();
                picture = Image.FromStream(source.GetStream());
            }
            catch (Exception)
            {
                return null;
            }
            BoundingBox box = bounds ?? new BoundingBox(0, 0, picture.Width * 72.0 / picture.HorizontalResolution, picture.Height * 72.0 / picture.VerticalResolution);
            Bitmap bitmap = new Bitmap(Math.Max(1, (int)Math.Round(picture.Width * 96 / picture.HorizontalResolution)),
                Math.Max(1, (int)Math.Round(picture.Height * 96 / picture.VerticalResolution)));
            bitmap.SetResolution(96, 96);
            using (picture)
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                graphics.DrawImage(picture, 0, 0, bitmap.Width, bitmap.Height);
            }
            return FallbackReader.ReadImage(source, bitmap, readOptions, box);
        }
    }
}
