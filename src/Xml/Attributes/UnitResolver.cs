using System.Collections.Generic;

namespace Dalronia.Xml.Attributes
{
    /// <summary>
    /// Conversion factors between absolute units, through points: 1 in = 72 pt = 25.4 mm,
    /// 1 pc = 12 pt, 1 px = 0.75 pt (96 per inch).
    /// </summary>
    internal static class UnitResolver
    {
        private static readonly Dictionary<LengthUnit, double> points = new Dictionary<LengthUnit, double>
        {
            { LengthUnit.Point2, 1 },
            { LengthUnit.Pixel, 0.75 },
            { LengthUnit.Millimeter, 72 / 25.4 },
            { LengthUnit.Centimeter, 72 / 2.54 },
            { LengthUnit.Inch, 72 },
            { LengthUnit.PC, 12 }
        };

        /// <summary>
        /// The factor from one unit to another; NaN when either has no fixed size (percent,
        /// relative, none), unless both are the same.
        /// </summary>
        public static double GetConversionFactor(LengthUnit from, LengthUnit to)
        {
            double fromPoints, toPoints;
            if (from == to)
                return 1;
            if (!points.TryGetValue(from, out fromPoints) || !points.TryGetValue(to, out toPoints))
                return double.NaN;
            return fromPoints / toPoints;
        }

        /// <summary>
        /// Converts as far as it can: the selector's factor when there is a selector, else the
        /// fixed one. When there is no factor the value stays in its own unit (factor 1 and
        /// resolved = from), for the caller to act on.
        /// </summary>
        public static double ResolveFactor(LengthUnit from, LengthUnit to, FontInfo font, out LengthUnit resolved, IAttributeSelector selector, object context)
        {
            double factor = selector != null ? selector.ResolveFactor(from, to, context) : GetConversionFactor(from, to);
            if (double.IsNaN(factor))
            {
                resolved = from;
                return 1;
            }
            resolved = to;
            return factor;
        }
    }
}
