namespace Dalronia
{
    using System.Globalization;

    /// <summary>
    /// A read cursor over attribute text: numbers and tokens are read at a position that the
    /// caller carries along.
    /// </summary>
    internal partial class DataSpan
    {
        private readonly string text;

        private DataSpan(string text)
        {
            this.text = text;
        }

        public static explicit operator DataSpan(string text)
        {
            return text == null ? null : new DataSpan(text);
        }

        public override string ToString()
        {
            return this.text;
        }

        /// <summary>
        /// Skips white space; true when text remains after it.
        /// </summary>
        public bool SkipSpaces(ref int position)
        {
            while (position < this.text.Length && char.IsWhiteSpace(this.text[position]))
            {
                position++;
            }
            return position < this.text.Length;
        }

        /// <summary>
        /// Reads a decimal number (sign, digits, fraction, exponent) and moves past it; the
        /// position stays where it was when no number stands there.
        /// </summary>
        public bool ReadNumber(ref int position, out double value)
        {
            int digits;
            int end = this.ScanInteger(position, out digits);
            if (end < this.text.Length && this.text[end] == '.')
            {
                end++;
                while (end < this.text.Length && char.IsDigit(this.text[end]))
                    end++;
            }
            if (end - digits == 0 || (end - digits == 1 && this.text[digits] == '.'))
            {
                value = 0;
                return false;
            }
            if (end < this.text.Length && (this.text[end] == 'e' || this.text[end] == 'E'))
            {
                int exponent = end + 1;
                if (exponent < this.text.Length && (this.text[exponent] == '-' || this.text[exponent] == '+'))
                    exponent++;
                if (exponent < this.text.Length && char.IsDigit(this.text[exponent]))
                {
                    end = exponent;
                    while (end < this.text.Length && char.IsDigit(this.text[end]))
                        end++;
                }
            }
            value = double.Parse(this.text.Substring(position, end - position), NumberStyles.Float, CultureInfo.InvariantCulture);
            position = end;
            return true;
        }

        /// <summary>
        /// The character at the position, or '\0' past the end, so readers may look ahead
        /// without bounds checks.
        /// </summary>
        public char this[int position]
        {
            get { return position < this.text.Length ? this.text[position] : '\0'; }
        }

        public int Length
        {
            get { return this.text.Length; }
        }

        /// <summary>
        /// Skips white space, the separator when it follows, and the white space after it; true
        /// when the separator was there. Otherwise the position stays where it was.
        /// </summary>
        public bool SkipChar(char separator, ref int position)
        {
            int next = position;
            if (!this.SkipSpaces(ref next) || this.text[next] != separator)
            {
                return false;
            }
            position = next + 1;
            this.SkipSpaces(ref position);
            return true;
        }

        /// <summary>
        /// The end of an optional sign and the digits after it; digits is where they start.
        /// </summary>
        private int ScanInteger(int position, out int digits)
        {
            int end = position;
            if (end < this.text.Length && (this.text[end] == '-' || this.text[end] == '+'))
                end++;
            digits = end;
            while (end < this.text.Length && char.IsDigit(this.text[end]))
                end++;
            return end;
        }
    }
}
