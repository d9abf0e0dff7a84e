namespace Dalronia.Drawing
{
    /// <summary>
    /// The shape at the corners of a stroke.
    /// </summary>
    internal enum LineJoinStyle
    {
        Miter,
        Round,
        Bevel
    }
}
