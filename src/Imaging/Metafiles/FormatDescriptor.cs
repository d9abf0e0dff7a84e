namespace Dalronia.Imaging.Metafiles
{
    /// <summary>
    /// An input format known by name.
    /// </summary>
    internal interface FormatDescriptor
    {
        string Name { get; }
    }
}
