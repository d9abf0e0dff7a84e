namespace Dalronia
{
    using System.IO;

    /// <summary>
    /// An encoding stage of a PDF stream filter: Encode turns input bytes into encodedData and
    /// returns how many bytes it holds; Flush writes what is left to the base stream.
    /// </summary>
    internal abstract class StreamFilter
    {
        protected byte[] encodedData;
        protected Stream baseStream;

        protected StreamFilter(Stream baseStream)
        {
            this.baseStream = baseStream;
        }

        public abstract int Encode(byte[] data, int offset, int length);

        public abstract void Flush();
    }
}
