namespace Dalronia.Xml
{
    /// <summary>
    /// The kind of value a ParsedAttributeBase definition reads.
    /// </summary>
    internal enum AttributeCategory
    {
        Dimension,
        Keyword
    }
}
