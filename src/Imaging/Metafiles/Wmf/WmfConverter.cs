using System;
using Dalronia.IO;
using Dalronia.Export.Svg;

namespace Dalronia.Imaging.Metafiles.Wmf
{

    internal class WmfConverter : InputFormat, FormatDescriptor
    {
        private WmfFallbackConverter fallback;

        public WmfConverter(WmfFallbackConverter fallback)
        {
            this.fallback = fallback;
        }

        protected string[] Extensions = new string[] {".wmf"};

        protected string[] ContentTypes = new string[] { "image/wmf", "image/x-wmf" };

        /// <summary>
        /// Gets the supported file extensions.
        /// </summary>
        public string[] FileExtensions {
            get { return Extensions; }
        }

        /// <summary>
        /// Gets the supported MIME-types.
        /// </summary>
        public string[] MimeTypes {
            get { return ContentTypes; }
        }

        public FormattedResult Read(ImageSource source, ReadOptions readOptions, Log log, BoundingBox bounds)
        {
            // Other data is not this format's, also when it is tried on every source.
            if (!Dalronia.Drawing.WmfParser.IsWmf(source.GetStream()))
                return null;
            // When the settings ask for raster WMF handling, the whole job goes to the fallback
            // converter and nothing else in this method runs.
            if (((Configuration.GeneralInputOptions)readOptions.Context.Configuration[Configuration.ConfigurationKey.GeneralInput]).RasterWmf)
                return fallback.Convert(source, readOptions, log, bounds);

            FormattedResult result = new FormattedResult(source);
            ImagePage page = new ImagePage(result, new BoundingBox(0, 0, 0, 0));
            // The state returned here has to be passed to EndPage so the page bracket stays
            // balanced.
            int state = readOptions.BeginPage(bounds, page);
            if (readOptions.Dest != null)
            {
                // Parsing is skipped when there is no destination, and the page is still added
                // empty. A metafile the parser fails on still ends its page.
                try
                {
                    new Dalronia.Drawing.WmfParser().Parse(source.GetStream(), readOptions.Dest);
                }
                catch
                {
                    readOptions.EndPage(state);
                    throw;
                }
            }
            if (readOptions.Dest != null)
                page.BBox = readOptions.Dest.BBox;
            result.Pages.Add(page);
            readOptions.EndPage(state);
            return result;
        }

        /// <summary>
        /// Gets the name of the plugin.
        /// </summary>
        public string Name
        {
            get { return "WMF"; }
        }

        public bool IsVector {
            get { return true; }
        }
    }
}
