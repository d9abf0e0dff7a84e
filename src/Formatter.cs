namespace Dalronia
{
    using System.Globalization;

    /// <summary>
    /// Culture-invariant formatting of numbers for output.
    /// </summary>
    internal static class Formatter
    {
        public static string Format(string format, params object[] values)
        {
            return string.Format(CultureInfo.InvariantCulture, format, values);
        }
    }
}
