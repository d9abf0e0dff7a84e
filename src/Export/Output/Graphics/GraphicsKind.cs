namespace Dalronia.Export.Output.Graphics
{
    /// <summary>
    /// What an element of the drawn tree is, for writers that switch on it.
    /// </summary>
    internal enum GraphicsKind
    {
        Group,
        Path,
        Text,
        Form,
        Bitmap,
        Swf
    }
}
