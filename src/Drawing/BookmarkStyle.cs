namespace Dalronia.Drawing
{
    /// <summary>
    /// How an outline entry's title is set; the values are the PDF outline flags, 0 being plain.
    /// </summary>
    internal enum BookmarkStyle
    {
        Italic = 1,
        Bold = 2,
        BoldItalic = 3
    }
}
