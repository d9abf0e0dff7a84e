/*
 * Holds an output stream and bounding box for SWF graphics output. Both accessors throw
 * ObjectDisposedException once the base's disposed flag is set.
 */
using System.IO;

namespace Dalronia.Export.Output.Graphics
{
    internal class SwfGraphics : DisposableGraphics
    {
        private Stream stream;
        private readonly BoundingBox position;
        internal SwfGraphics(Stream stream, BoundingBox position)
        {
            this.stream = stream;
            this.position = position;
        }

        public Stream Stream
        {
            get
            {
                if (disposed)
                    throw new System.ObjectDisposedException("GrSwf");

                return stream;
            }
        }

        public BoundingBox Position
        {
            get
            {
                if (disposed)
                    throw new System.ObjectDisposedException("GrSwf");

                return position;
            }
        }

        public override GraphicsKind Kind
        {
            get { return GraphicsKind.Swf; }
        }


        /// <summary>
        /// Drops the stream reference before base disposal; the stream itself is not closed or
        /// disposed here.
        /// </summary>
        public void Dispose()
        {
            stream = null;
            base.Dispose();
        }
    }
}
