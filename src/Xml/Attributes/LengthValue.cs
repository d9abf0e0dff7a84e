using System;

namespace Dalronia.Xml.Attributes
{
    /// <summary>
    /// A length attribute value: a number together with its unit.
    /// </summary>
    internal class LengthValue : LengthAttribute, IEquatable<LengthValue>
    {
        /// <summary>
        /// Both fields are set only in the constructors, so an instance never changes once built.
        /// </summary>
        private readonly double number;
        private readonly LengthUnit unit;

        /// <summary>
        /// LengthValue<br></br>
        /// </summary>
        /// <param name="number"></param>
        /// <param name="unit"></param>
        public LengthValue(double number, LengthUnit unit)
        {
            this.number = number;
            this.unit = unit;
        }

        /// <summary>
        /// LengthValue<br></br>
        /// </summary>
        /// <param name="number"></param>
        public LengthValue(double number)
        {
            // With no unit the value is stored as LengthUnit.None, so it never equals the same
            // number paired with another unit.
            this.number = number;
            this.unit = LengthUnit.None;
        }

        /// <summary>
        /// Number<br></br>
        /// </summary>
        public double Number
        {
            get { return number; }
        }

        /// <summary>
        /// Unit<br></br>
        /// </summary>
        public LengthUnit Unit
        {
            get { return unit; }
        }

        /// <summary>
        /// BaseValue<br></br>
        /// </summary>
        public double BaseValue
        {
            // Scaled by the factor from UnitResolver.GetConversionFactor from this unit to Point;
            // no selector or context is passed, unlike GetLength.
            get { return number * UnitResolver.GetConversionFactor(unit, LengthUnit.Point); }
        }

        /// <summary>
        /// GetLength<br></br>
        /// </summary>
        /// <param name="targetUnit"></param>
        /// <param name="selector"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public override double GetLength(LengthUnit targetUnit, IAttributeSelector selector, object context)
        {
            // The factor lookup gets the selector and context; this method only multiplies the
            // stored number by the result.
            return number * UnitResolver.GetConversionFactor(unit, targetUnit, selector, context);
        }

        /// <summary>
        /// Resolve<br></br>
        /// </summary>
        /// <param name="resolvedUnit"></param>
        /// <param name="selector"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public override double Resolve(out LengthUnit resolvedUnit, IAttributeSelector selector, object context)
        {
            // Only Ex is converted, to Point. Every other unit comes back as stored, so
            // callers must act on resolvedUnit.
            if (unit == LengthUnit.Ex)
            {
                resolvedUnit = LengthUnit.Point;
                return number * UnitResolver.GetConversionFactor(unit, resolvedUnit, selector, context);
            }
            else
            {
                resolvedUnit = unit;
                return number;
            }
        }

        /// <summary>
        /// GetValueInUnit<br></br>
        /// </summary>
        /// <param name="requestedUnit"></param>
        /// <returns></returns>
        public override double GetValueInUnit(LengthUnit requestedUnit)
        {
            // No conversion happens here: any other unit gives NaN, which callers must test with
            // double.IsNaN, since NaN never compares equal.
            if (unit == requestedUnit)
                return number;
            else
                return double.NaN;
        }

        /// <summary>
        /// ToString<br></br>
        /// </summary>
        /// <param name="builder"></param>
        public override void ToString(TextBuilder builder)
        {
            // Number and unit text are written one after the other with no separator.
            builder.Append(number);
            builder.Append(UnitResolver.ToString(unit));
        }

        /// <summary>
        /// Equals<br></br>
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(LengthValue other)
        {
            if (object.ReferenceEquals(other, null)) return false;
            // Both parts must match exactly, so the same length written in two different units
            // compares unequal. double.Equals treats NaN as equal to NaN.
            return number.Equals(other.number) && unit.Equals(other.unit);
        }
        #region LengthAttribute Members

        /// <summary>
        /// Equals<br></br>
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public override bool Equals(LengthAttribute other)
        {
            // Null, or any attribute that is not a LengthValue, gives false through the failed
            // cast.
            return Equals(other as LengthValue);
        }
        #endregion
        /// <summary>
        /// Equals<br></br>
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as LengthValue);
        }

        /// <summary>
        /// GetHashCode<br></br>
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Built from the same two parts Equals compares, so equal values hash alike.
            return number.GetHashCode() ^ unit.GetHashCode();
        }

        /// <summary>
        /// ToString<br></br>
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            TextBuilder sb = new TextBuilder();
            this.ToString(sb);
            return sb.ToString();
        }
    }
}
