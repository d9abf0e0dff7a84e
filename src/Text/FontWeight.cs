namespace Dalronia.Text
{
    /// <summary>
    /// A weight relative to the inherited one.
    /// </summary>
    internal enum FontWeight
    {
        Normal
    }
}
