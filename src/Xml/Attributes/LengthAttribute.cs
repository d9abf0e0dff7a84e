namespace Dalronia.Xml.Attributes
{
    /// <summary>
    /// An attribute value that is a length.
    /// </summary>
    internal abstract class LengthAttribute
    {
        /// <summary>
        /// The length in target units; the selector supplies the factors that depend on where the
        /// length is used (context), such as the reference of a percentage.
        /// </summary>
        public abstract double GetLength(LengthUnit target, IAttributeSelector selector, object context);
    }
}
