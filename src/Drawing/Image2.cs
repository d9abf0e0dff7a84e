namespace Dalronia.Drawing
{
    /// <summary>
    /// A raster image placed on a page.
    /// </summary>
    internal abstract class Image2
    {
    }
}
