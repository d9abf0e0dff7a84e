namespace Dalronia.Xml.Attributes
{
    /// <summary>
    /// Units of lengths and angles; None marks a bare number. UnitResolver gives each its suffix
    /// and conversion factor. Percent and Relative lengths need a reference to resolve; Ratio is a
    /// plain number.
    /// </summary>
    internal enum LengthUnit
    {
        None,
        Point,
        Pixel,
        Millimeter,
        Centimeter,
        Inch,
        Ex,
        Degree,
        Grad,
        Radian,
        Fd,
        PC,
        Percent,
        Relative,
        Ratio
    }
}
