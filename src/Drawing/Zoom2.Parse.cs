namespace Dalronia.Drawing
{
    internal partial class Zoom2
    {
        /// <summary>
        /// Reads a key as ToString writes it: whole levels joined by dots, e.g. "1.5" for level 5
        /// nested in level 1; empty text is the empty key.
        /// </summary>
        public static bool TryParse(DataSpan text, out Zoom2 result)
        {
            result = null;
            if (text == null)
                return false;
            string[] parts = text.ToString().Trim().Split('.');
            if (parts.Length == 1 && parts[0].Length == 0)
            {
                result = Empty;
                return true;
            }
            double[] levels = new double[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                int level;
                if (!int.TryParse(parts[i], System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out level))
                    return false;
                levels[i] = level;
            }
            result = new Zoom2(levels);
            return true;
        }
    }
}
