namespace Dalronia.Xml.Attributes
{
    /// <summary>
    /// The font that font-relative lengths refer to.
    /// </summary>
    internal class FontInfo
    {
    }
}
