/*
 * Inflates a compressed metafile into memory and hands it back to the resource pipeline as a new
 * source labelled with the uncompressed type, so another registered reader does the drawing.
 * Decompress copies all inflated bytes into a MemoryStream and rewinds it. Read maps .wmz/.emz and
 * their MIME types to .wmf/.emf. On any exception it disposes whatever it created and returns
 * null.
 */
using System;
using System.IO;
using Dalronia.IO;
using Dalronia.Export.Svg;

namespace Dalronia.Imaging.Metafiles
{

    /// <summary>
    /// Represents a plugin for the ZWMF and ZEMF formats.
    /// </summary>
    internal class ZImageConverter : InputFormat, FormatDescriptor
    {
        // The name of the plugin.
        public string Name {
            get {
                return "ZImage";
            }
        }

        // Always returns false.
        public bool IsVector {
            get {
                return false;
            }
        }

        private static Stream Decompress(Stream compressed) {
            var output = new MemoryStream();
            var reader = new ZImageReadStream(compressed);
            // The reader is marked as not owning the compressed stream, which belongs to the
            // source.
            reader.OwnsBaseStream = false;
            try {
                EqualityHelper.WriteTo(reader, output);
            } finally {
                if (reader != null) reader.Dispose();
            }
            // Rewind so the next reader starts at the first decompressed byte, not at the end
            // where the copy left it.
            output.Position = 0;
            return output;
        }

        readonly string[] extensions = new string[] { ".wmz", ".emz" };
        // Gets the supported file extensions.
        public string[] FileExtensions {
            get { return extensions; }
        }

        readonly string[] mimeTypes = new string[] { "image/wmz", "image/emz" };
        // Gets the supported MIME-types.
        public string[] MimeTypes {
            get { return mimeTypes; }
        }

        /// <summary>
        /// Creates an object model of the image in the specified stream object.
        /// </summary>
        public FormattedResult Read(ImageSource source, ReadOptions readOptions, Log log, BoundingBox bounds) {
            ImageSource decompressed = null;
            Stream uncompressed = null;
            try
            {
                uncompressed = Decompress(source.GetStream());
                string ct = null, ext = null;

                if (!string.IsNullOrEmpty(source.ContentType))
                {
                    // Any other content type leaves ct null; for example, "image/png" matches no
                    // case.
                    switch (source.ContentType.ToLower())
                    {
                        case "image/wmz": ct = "image/wmf"; break;
                        case "image/emz": ct = "image/emf"; break;
                    }
                }

                if (!string.IsNullOrEmpty(source.Extension))
                {
                    switch (source.Extension.ToLower())
                    {
                        case ".wmz": ext = ".wmf"; break;
                        case ".emz": ext = ".emf"; break;
                    }
                }

                // Appending "+z" keeps the new key distinct from the compressed source's key: "a"
                // becomes "a+z".
                decompressed = new ImageSource(uncompressed, new Uri(source.Uri), ct, source.Parent, source.Key + "+z", true, false, source.Settings);
                // The extension is set only when it was recognised, so an unknown one is not
                // overwritten with null.
                if (!string.IsNullOrEmpty(ext)) decompressed.Extension = ext;
                return readOptions.Context.Resources.Append(decompressed, readOptions, log, bounds);
            }
            catch {
            	// Every exception is swallowed here and control falls through to return null.
            	if(uncompressed != null) uncompressed.Dispose();
            	if(decompressed != null) decompressed.Dispose();
            }

            return null;
        }
    }
}
