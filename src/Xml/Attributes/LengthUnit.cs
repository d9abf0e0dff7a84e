namespace Dalronia.Xml.Attributes
{
    /// <summary>
    /// Units of lengths and angles; None marks a bare number. UnitResolver gives each its suffix
    /// and conversion factor.
    /// </summary>
    internal enum LengthUnit
    {
        None,
        Point2,
        Pixel,
        Millimeter,
        Centimeter,
        Inch,
        n258F,
        Degree,
        Grad,
        Radian,
        Fd
    }
}
