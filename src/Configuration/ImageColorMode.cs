namespace Dalronia.Configuration
{
    /// <summary>
    /// How an image's colours are written to the output.
    /// </summary>
    internal enum ImageColorMode
    {
        KeepOriginal
    }
}
