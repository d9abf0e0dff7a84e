namespace Dalronia.IO
{
    using System;
    using System.IO;

    /// <summary>
    /// A resource: a file found through a location, or bytes given with it (which are read from
    /// then on, whatever the path says).
    /// </summary>
    internal class URI
    {
        private readonly string path;
        private readonly byte[] data;

        /// <summary>
        /// A relative path is taken from the location's folder when relative is set, else from the
        /// working directory; a file: URI names its path.
        /// </summary>
        public URI(BaseLocation location, string uri, bool relative, Stream data)
        {
            if (uri != null)
            {
                Uri absolute;
                path = Uri.TryCreate(uri, UriKind.Absolute, out absolute) && absolute.IsFile ? absolute.LocalPath : uri;
                if (relative && location != null && location.Folder != null && !System.IO.Path.IsPathRooted(path))
                    path = System.IO.Path.Combine(location.Folder, path);
            }
            if (data != null)
            {
                MemoryStream copy = new MemoryStream();
                data.CopyTo(copy);
                this.data = copy.ToArray();
            }
        }

        /// <summary>
        /// The file's path; null for a resource given as bytes.
        /// </summary>
        public string Path
        {
            get { return data != null ? null : path; }
        }

        /// <summary>
        /// OpenRead gives a stream of its own each time, so the reader owns it.
        /// </summary>
        public bool OwnsStream
        {
            get { return true; }
        }

        public long Length
        {
            get { return data != null ? data.Length : new FileInfo(path).Length; }
        }

        /// <summary>
        /// A new stream each time, which the caller disposes.
        /// </summary>
        public Stream OpenRead()
        {
            return data != null ? new MemoryStream(data, false) : File.OpenRead(path);
        }
    }
}
