using System;
using System.IO;
using System.IO.Compression;

namespace Dalronia.IO
{
    /// <summary>
    /// Reads the gzip-compressed content of a WMZ or EMZ file as the metafile it holds.
    /// </summary>
    internal class ZImageReadStream : Stream
    {
        private readonly Stream baseStream;
        private readonly GZipStream gzip;

        public ZImageReadStream(Stream compressed)
        {
            this.baseStream = compressed;
            this.gzip = new GZipStream(compressed, CompressionMode.Decompress, true);
            this.OwnsBaseStream = true;
        }

        /// <summary>
        /// Whether disposing this stream disposes the compressed one.
        /// </summary>
        public bool OwnsBaseStream { get; set; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return gzip.Read(buffer, offset, count);
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override long Length
        {
            get { throw new NotSupportedException(); }
        }

        public override long Position
        {
            get { throw new NotSupportedException(); }
            set { throw new NotSupportedException(); }
        }

        public override void Flush()
        {
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                gzip.Dispose();
                if (OwnsBaseStream)
                    baseStream.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
