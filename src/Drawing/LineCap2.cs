namespace Dalronia.Drawing
{
    /// <summary>
    /// The shape at the ends of a stroke.
    /// </summary>
    internal enum LineCap2
    {
        Cut,
        Round,
        Projecting
    }
}
