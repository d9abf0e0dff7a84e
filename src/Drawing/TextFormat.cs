namespace Dalronia.Drawing
{
    /// <summary>
    /// How laid-out text is placed; only the plain left-to-right form exists.
    /// </summary>
    internal enum TextFormat
    {
        Normal
    }
}
