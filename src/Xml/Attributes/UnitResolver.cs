using System;

namespace Dalronia.Xml.Attributes
{
    /// <summary>
    /// The fixed unit table: suffixes and the factors between units that need no context.
    /// </summary>
    internal static class UnitResolver
    {
        /// <summary>
        /// Lengths convert through points (1 in = 72 pt = 25.4 mm, 1 pc = 12 pt, 1 px = 0.75 pt at
        /// 96 px per inch) and angles through degrees; any other pair of different units gives NaN.
        /// </summary>
        public static double GetConversionFactor(LengthUnit from, LengthUnit to)
        {
            if (from == to)
                return 1;
            int fromKind, toKind;
            double fromFactor = GetFactor(from, out fromKind);
            double toFactor = GetFactor(to, out toKind);
            if (fromKind == 0 || fromKind != toKind)
                return double.NaN;
            return fromFactor / toFactor;
        }

        /// <summary>
        /// Asks the selector when there is one, since it knows the units that depend on the
        /// context; otherwise only the fixed factors apply.
        /// </summary>
        public static double GetConversionFactor(LengthUnit from, LengthUnit to, IAttributeSelector selector, object context)
        {
            if (selector == null)
                return GetConversionFactor(from, to);
            return selector.ResolveFactor(from, to, context);
        }

        /// <summary>
        /// Converts as far as it can, as GetConversionFactor does. When there is no factor the value stays in its
        /// own unit (factor 1 and resolved = from), for the caller to act on.
        /// </summary>
        public static double ResolveFactor(LengthUnit from, LengthUnit to, FontInfo font, out LengthUnit resolved, IAttributeSelector selector, object context)
        {
            double factor = GetConversionFactor(from, to, selector, context);
            if (double.IsNaN(factor))
            {
                resolved = from;
                return 1;
            }
            resolved = to;
            return factor;
        }

        public static string ToString(LengthUnit unit)
        {
            switch (unit)
            {
                case LengthUnit.Point:
                    return "pt";
                case LengthUnit.Pixel:
                    return "px";
                case LengthUnit.Millimeter:
                    return "mm";
                case LengthUnit.Centimeter:
                    return "cm";
                case LengthUnit.Inch:
                    return "in";
                case LengthUnit.PC:
                    return "pc";
                case LengthUnit.Ex:
                    return "ex";
                case LengthUnit.Degree:
                    return "deg";
                case LengthUnit.Grad:
                    return "grad";
                case LengthUnit.Radian:
                    return "rad";
                case LengthUnit.Fd:
                    return "fd";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Kind 1 is a length in points, kind 2 an angle in degrees, kind 0 a unit without a fixed
        /// factor.
        /// </summary>
        private static double GetFactor(LengthUnit unit, out int kind)
        {
            kind = 1;
            switch (unit)
            {
                case LengthUnit.Point:
                    return 1;
                case LengthUnit.Pixel:
                    return 0.75;
                case LengthUnit.Millimeter:
                    return 72 / 25.4;
                case LengthUnit.Centimeter:
                    return 72 / 2.54;
                case LengthUnit.Inch:
                    return 72;
                case LengthUnit.PC:
                    return 12;
            }
            kind = 2;
            switch (unit)
            {
                case LengthUnit.Degree:
                    return 1;
                case LengthUnit.Grad:
                    return 0.9;
                case LengthUnit.Radian:
                    return 180 / Math.PI;
            }
            kind = 0;
            return double.NaN;
        }
    }
}
