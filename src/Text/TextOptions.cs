namespace Dalronia.Text
{
    /// <summary>
    /// Options of a glyph in built text.
    /// </summary>
    [System.Flags]
    internal enum TextOptions
    {
        None
    }
}
