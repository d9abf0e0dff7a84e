namespace Dalronia
{
    using System.Globalization;

    internal partial class DataSpan
    {
        public static bool IsNullOrEmpty(DataSpan span)
        {
            return span == null || span.Length == 0;
        }

        /// <summary>
        /// Reads an integer (sign and digits) and moves past it; the position stays where it was
        /// when no integer stands there.
        /// </summary>
        public bool ReadInt(ref int position, out int value)
        {
            int digits;
            int end = this.ScanInteger(position, out digits);
            if (end == digits)
            {
                value = 0;
                return false;
            }
            value = int.Parse(this.text.Substring(position, end - position), NumberStyles.Integer, CultureInfo.InvariantCulture);
            position = end;
            return true;
        }

        /// <summary>
        /// The length of the token at the position: the characters up to white space or a
        /// separator (comma or semicolon).
        /// </summary>
        public int TokenLength(int position)
        {
            int end = position;
            while (end < this.text.Length && !char.IsWhiteSpace(this.text[end]) && this.text[end] != ',' && this.text[end] != ';')
                end++;
            return end - position;
        }

        public DataSpan Substring(int start, int length)
        {
            return new DataSpan(this.text.Substring(start, length));
        }

        public int IndexOf(char c, int start)
        {
            return this.text.IndexOf(c, start);
        }

        public string ToString(int start, int length)
        {
            return this.text.Substring(start, length);
        }
    }
}
