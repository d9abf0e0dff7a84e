namespace Dalronia.Drawing
{
    /// <summary>
    /// The shape at the ends (and, for SetLineJoin, the corners) of a stroke.
    /// </summary>
    internal enum LineCap2
    {
        Cut,
        Round,
        Projecting
    }
}
