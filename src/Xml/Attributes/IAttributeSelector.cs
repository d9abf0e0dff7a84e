namespace Dalronia.Xml.Attributes
{
    /// <summary>
    /// Supplies unit conversion factors for the place a value is used in.
    /// </summary>
    internal interface IAttributeSelector
    {
        /// <summary>
        /// The factor that turns a value in unit from into unit to, or NaN when there is none.
        /// </summary>
        double ResolveFactor(LengthUnit from, LengthUnit to, object context);
    }
}
