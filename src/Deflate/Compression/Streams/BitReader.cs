namespace Dalronia.Deflate.Compression.Streams
{
    /// <summary>
    /// Reads a byte buffer as a bit stream, least significant bit of each byte first, as
    /// deflate data is packed.
    /// </summary>
    internal class BitReader
    {
        private readonly byte[] data;
        private long position;

        public BitReader(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// The next count bits, the first one in the lowest bit, without consuming them; -1
        /// when fewer remain.
        /// </summary>
        public int PeekBits(int count)
        {
            if (this.position + count > (long)this.data.Length * 8)
                return -1;

            int value = 0;
            for (int i = 0; i < count; i++)
            {
                long bit = this.position + i;
                value |= ((this.data[bit >> 3] >> (int)(bit & 7)) & 1) << i;
            }
            return value;
        }

        public void DropBits(int count)
        {
            this.position += count;
        }
    }
}
