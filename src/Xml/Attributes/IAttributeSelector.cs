namespace Dalronia.Xml.Attributes
{
    /// <summary>
    /// Gives the conversion factors that depend on where a length is used, such as lengths
    /// relative to the font or to a reference length.
    /// </summary>
    internal interface IAttributeSelector
    {
        double ResolveFactor(LengthUnit from, LengthUnit to, object context);
    }
}
