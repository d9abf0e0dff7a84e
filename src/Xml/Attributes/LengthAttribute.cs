namespace Dalronia.Xml.Attributes
{
    /// <summary>
    /// A length or angle value that converts itself to other units.
    /// </summary>
    internal abstract class LengthAttribute : AttributeValue
    {
        public int Type
        {
            get { return -4; }
        }

        public abstract double GetLength(LengthUnit targetUnit, IAttributeSelector selector, object context);

        public abstract double Resolve(out LengthUnit resolvedUnit, IAttributeSelector selector, object context);

        public abstract double GetValueInUnit(LengthUnit requestedUnit);

        public abstract void ToString(TextBuilder builder);

        public abstract bool Equals(LengthAttribute other);
    }
}
