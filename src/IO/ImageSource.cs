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
        private readonly ImageSource parent;
        private readonly string key;
        private readonly ResolverOptions settings;

        /// <summary>
        /// The stream is closed with this source only when ownsStream is set. The extension is
        /// taken from the location.
        /// </summary>
        public ImageSource(Stream stream, Uri location, string contentType, ImageSource parent, string key, bool isCacheable, bool ownsStream, ResolverOptions settings)
        {
            this.stream = stream;
            this.location = location;
            this.contentType = contentType;
            this.isCacheable = isCacheable;
            this.ownsStream = ownsStream;
            this.parent = parent;
            this.key = key;
            this.settings = settings;
            this.Extension = location == null ? "" : Path.GetExtension(location.IsAbsoluteUri ? location.AbsolutePath : location.OriginalString).ToLowerInvariant();
        }

        /// <summary>
        /// The source this one was found through, or null.
        /// </summary>
        public ImageSource Parent
        {
            get { return parent; }
        }

        public string Key
        {
            get { return key; }
        }

        public ResolverOptions Settings
        {
            get { return settings; }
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
        /// The extension of the location's path, lower case with its dot, e.g. ".wmf", unless set.
        /// </summary>
        public string Extension { get; set; }

        public bool HasExtension
        {
            get { return !string.IsNullOrEmpty(Extension); }
        }

        public void Dispose()
        {
            if (ownsStream && stream != null)
                stream.Dispose();
        }
    }
}
