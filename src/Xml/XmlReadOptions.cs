namespace Dalronia.Xml
{
    /// <summary>
    /// What the XML parser hands on with a parsed document to the format that reads it.
    /// </summary>
    internal class XmlReadOptions
    {
    }
}
