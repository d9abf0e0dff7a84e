namespace Dalronia.Xml.Attributes
{
    /// <summary>
    /// Units a length can carry. Percent and Relative lengths need a reference to resolve; Ratio
    /// is a plain number.
    /// </summary>
    internal enum LengthUnit
    {
        None,
        Point2,
        Pixel,
        Millimeter,
        Centimeter,
        Inch,
        PC,
        Percent,
        Relative,
        Ratio
    }
}
