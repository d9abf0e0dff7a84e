namespace Dalronia.Text
{
    /// <summary>
    /// A slant relative to the inherited one.
    /// </summary>
    internal enum FontSlant
    {
        Normal
    }
}
