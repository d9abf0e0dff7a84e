using System.Globalization;
using System.Text;

namespace Dalronia.Xml.Attributes
{
    /// <summary>
    /// Collects the text of attribute values; numbers are written culture-invariantly, so the
    /// text reads back the same everywhere.
    /// </summary>
    internal class TextBuilder
    {
        private readonly StringBuilder text = new StringBuilder();

        public void Append(string value)
        {
            text.Append(value);
        }

        public void Append(char value)
        {
            text.Append(value);
        }

        public void Append(int value)
        {
            text.Append(value.ToString(CultureInfo.InvariantCulture));
        }

        public void Append(double value)
        {
            text.Append(value.ToString(CultureInfo.InvariantCulture));
        }

        public override string ToString()
        {
            return text.ToString();
        }
    }
}
