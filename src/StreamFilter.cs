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

        /// <summary>
        /// The output of the last Encode call; its length is what Encode returned.
        /// </summary>
        internal byte[] EncodedData
        {
            get { return encodedData; }
        }

        /// <summary>
        /// The name written in a stream's /Filter entry, e.g. "/FlateDecode".
        /// </summary>
        internal virtual string Name
        {
            get { return null; }
        }
    }
}
