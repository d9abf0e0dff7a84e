/*
 * Converts LengthAttribute values into point-based numbers for each kind of coordinate. Each
 * getter asks the attribute for its length in points, passing this resolver and a Coordinate tag
 * as context. It then runs the value through the converter (Identity by default) and clamps it to
 * ±1e8. ResolveFactor supplies per-unit factors keyed on that context. Percentages use
 * GetPercentOf, relative units use GetReferenceLength, and Coordinate.Other lengths use
 * overrideFactors.
 */
using Dalronia.Xml;
using Dalronia.Xml.Attributes;

namespace Dalronia.Drawing
{
    internal abstract partial class LengthResolver : GlyphPathSink, IUnitConverter<LengthAttribute, double>, IAttributeSelector
    {
        #region Inner structures

        public enum Coordinate
        {
            X, Y, Width, Height, R, Other
        }

        /// <summary>
        /// Bounds used by Clamp and ClampPair. A NaN passes through both, because comparisons with
        /// NaN are false.
        /// </summary>
        private const double MaxCoordinate = 100000000;
        private const double MinCoordinate = -100000000;

        #endregion

        /// <summary>
        /// Points per unit: inch 72, pica 12, millimetre 72/25.4 and centimetre ten times that.
        /// Pixels and unitless numbers share 0.7443.
        /// </summary>
        protected System.Collections.Generic.IDictionary<LengthUnit, double> unitFactors;
        /// <summary>
        /// Not set here. It must be assigned before ResolveFactor handles a Coordinate.Other lookup
        /// with differing units, since that path reads it.
        /// </summary>
        protected System.Collections.Generic.IDictionary<LengthUnit, double> overrideFactors;
        protected IUnitConverter<double, double> converter = Identity.Instance;

        public LengthResolver()
        {
            unitFactors = new System.Collections.Generic.Dictionary<LengthUnit, double>();
            unitFactors.Add(LengthUnit.Millimeter, 2.834645669291339);
            unitFactors.Add(LengthUnit.Centimeter, 28.346456692913385);
            unitFactors.Add(LengthUnit.Point, 1);
            unitFactors.Add(LengthUnit.None, 0.7443);
            unitFactors.Add(LengthUnit.Pixel, 0.7443);
            unitFactors.Add(LengthUnit.Inch, 72);
            unitFactors.Add(LengthUnit.PC, 12);
        }

        public void AddUnitFactor(LengthUnit unit, double factor)
        {
            // Dictionary.Add throws if the unit is already present, so this cannot replace a
            // built-in factor.
            unitFactors.Add(unit, factor);
        }

        #region IUnitConverter<LengthAttribute,double> Members

        public double GetX(LengthAttribute attribute)
        {
            // A NaN after clamping, such as from a percentage with no base, becomes an
            // ArgumentException; GetY, GetWidth and GetHeight do the same.
            double result = Clamp(converter.GetX(attribute.GetLength(LengthUnit.Point, this, Coordinate.X)));
            if (double.IsNaN(result))
                throw new System.ArgumentException();

            return result;
        }

        public double GetY(LengthAttribute attribute)
        {
            double result = Clamp(converter.GetY(attribute.GetLength(LengthUnit.Point, this, Coordinate.Y)));

            if (double.IsNaN(result))
                throw new System.ArgumentException();

            return result;
        }

        public double GetWidth(LengthAttribute attribute)
        {
            double result = Clamp(converter.GetWidth(attribute.GetLength(LengthUnit.Point, this, Coordinate.Width)));

            if (double.IsNaN(result))
                throw new System.ArgumentException();

            return result;
        }

        public double GetHeight(LengthAttribute attribute)
        {
            double result = Clamp(converter.GetHeight(attribute.GetLength(LengthUnit.Point, this, Coordinate.Height)));

            if (double.IsNaN(result))
                throw new System.ArgumentException();

            return result;
        }

        public double GetRadius(LengthAttribute attribute)
        {
            // Unlike the other getters, this one returns NaN instead of throwing.
            return Clamp(converter.GetRadius(attribute.GetLength(LengthUnit.Point, this, Coordinate.R)));
        }

        /// <summary>
        /// Resolved in Ratio units against Coordinate.Other and not clamped; subclasses may
        /// override it.
        /// </summary>
        public virtual double GetCustomLength(LengthAttribute attribute)
        {
            return converter.GetCustomLength(attribute.GetLength(LengthUnit.Ratio, this, Coordinate.Other));
        }

        public bool ResolveFlag(bool flag)
        {
            return converter.ResolveFlag(flag);
        }

        protected double Clamp(double value)
        {
            if (value > MaxCoordinate)
                value = MaxCoordinate;
            if (value < MinCoordinate)
                value = MinCoordinate;

            return value;
        }

        protected void ClampPair(ref double x, ref double y)
        {
            if (x > MaxCoordinate)
                x = MaxCoordinate;
            if (x < MinCoordinate)
                x = MinCoordinate;

            if (y > MaxCoordinate)
                y = MaxCoordinate;
            if (y < MinCoordinate)
                y = MinCoordinate;
        }

        /// <summary>
        /// Returns 1 when both units match and NaN for an unknown unit. With a null context it
        /// defers to UnitResolver. Example: a Percent length on Width where GetPercentOf(Width) is
        /// 200 gives a factor of 2 per percent.
        /// </summary>
        public virtual double ResolveFactor(LengthUnit from, LengthUnit to, object context)
        {
            double factor = 1;
            if (context != null)
            {
                // The context must be a boxed Coordinate; unboxing any other type throws
                // InvalidCastException.
                Coordinate part = (Coordinate)context;
                if (part == Coordinate.Other)
                {
                    // For Coordinate.Other, only overrideFactors is consulted; unitFactors and
                    // percentages are not.
                    if (from != to && !overrideFactors.TryGetValue(from, out factor))
                        factor = double.NaN;
                    return factor;
                }

                if (from != to)
                {
                    if (from == LengthUnit.Percent)
                    {
                        factor = GetPercentOf(part) / 100;
                    }
                    else if (from == LengthUnit.Relative)
                    {
                        factor = GetReferenceLength();
                    }
                    else if (!unitFactors.TryGetValue(from, out factor))
                    {
                        factor = double.NaN;
                    }
                }
                return factor;
            }

            return UnitResolver.GetConversionFactor(from, to);
        }

        /// <summary>
        /// By default percentages have no base and give NaN, so GetX through GetHeight throw unless
        /// a subclass overrides this.
        /// </summary>
        protected virtual double GetPercentOf(Coordinate coordinate)
        {
            return double.NaN;
        }

        /// <summary>
        /// Always passes null for the fifth UnitResolver argument, forwarding the caller's context
        /// as is.
        /// </summary>
        public double ResolveFactor(LengthUnit from, LengthUnit to, FontInfo font, out LengthUnit resolved, object context)
        {
            return UnitResolver.ResolveFactor(from, to, font, out resolved, null, context);
        }

        #endregion
    }
}
