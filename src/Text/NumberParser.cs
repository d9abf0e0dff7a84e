namespace Dalronia.Text
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Dalronia.Drawing;
    using Dalronia.Drawing.Colors;

    /// <summary>
    /// Reads the values of attribute text, culture-invariantly.
    /// </summary>
    internal static class NumberParser
    {
        /// <summary>
        /// "true" or a nonzero number is true; null, "false" and 0 are false.
        /// </summary>
        public static bool ReadBool(string text)
        {
            double number;
            if (string.IsNullOrEmpty(text))
                return false;
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return number != 0;
            return bool.Parse(text);
        }

        public static double ReadDouble(string text)
        {
            return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Numbers separated by white space or commas.
        /// </summary>
        public static double[] ParseDoubles(string text)
        {
            List<double> numbers = new List<double>();
            foreach (string part in text.Split(new[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                numbers.Add(ReadDouble(part));
            return numbers.ToArray();
        }

        /// <summary>
        /// A colour space kind by its name, in any case, e.g. "sRGB".
        /// </summary>
        public static bool TryParseColorSpace(string text, out ColorSpaceKind kind)
        {
            kind = ColorSpaceKind.sRGB;
            return text.Length != 0 && !char.IsDigit(text[0]) && Enum.TryParse(text, true, out kind);
        }

        /// <summary>
        /// A line join by its name or number.
        /// </summary>
        public static LineCap2 ParseLineJoin(string text)
        {
            return (LineCap2)Enum.Parse(typeof(LineCap2), text, true);
        }

        public static FormPattern.PatternMatrix ParsePatternMatrix(string text)
        {
            return (FormPattern.PatternMatrix)Enum.Parse(typeof(FormPattern.PatternMatrix), text, true);
        }

        public static ShadingParams.ShadingType ParseShadingType(string text)
        {
            return (ShadingParams.ShadingType)int.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
