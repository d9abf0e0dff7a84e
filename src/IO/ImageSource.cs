namespace Dalronia.IO
{
    using System;
    using System.IO;
    using Dalronia.Export;

    /// <summary>
    /// An input document: its stream, where it came from and the hints that pick its format.
    /// </summary>
    internal class ImageSource : IDisposable
    {
        private readonly Stream stream;
        private readonly Uri location;
        private readonly string contentType;
        private readonly bool isCacheable;
        private readonly bool ownsStream;

        /// <summary>
        /// The stream is closed with this source only when ownsStream is set. Nothing reads the
        /// parent, key or settings yet.
        /// </summary>
        public ImageSource(Stream stream, Uri location, string contentType, ImageSource parent, string key, bool isCacheable, bool ownsStream, ResolverOptions settings)
        {
            this.stream = stream;
            this.location = location;
            this.contentType = contentType;
            this.isCacheable = isCacheable;
            this.ownsStream = ownsStream;
        }

        public string Uri
        {
            get { return location == null ? null : location.ToString(); }
        }

        public string ContentType
        {
            get { return contentType; }
        }

        public bool IsCacheable
        {
            get { return isCacheable; }
        }

        public Stream GetStream()
        {
            return stream;
        }

        public void Rewind()
        {
            if (stream.CanSeek)
                stream.Position = 0;
        }

        /// <summary>
        /// A stream that cannot seek counts as read once used.
        /// </summary>
        public bool IsFullyRead
        {
            get { return !stream.CanSeek || stream.Position >= stream.Length; }
        }

        /// <summary>
        /// The extension of the location's path, lower case and without the dot, e.g. "wmf".
        /// </summary>
        public string Extension
        {
            get { return location == null ? "" : Path.GetExtension(location.AbsolutePath).TrimStart('.').ToLowerInvariant(); }
        }

        public bool HasExtension
        {
            get { return Extension.Length != 0; }
        }

        public void Dispose()
        {
            if (ownsStream && stream != null)
                stream.Dispose();
        }
    }
}
