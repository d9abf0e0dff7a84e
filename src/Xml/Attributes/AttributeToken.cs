namespace Dalronia.Xml.Attributes
{
    /// <summary>
    /// A token of an attribute value expression. Tokens keep their own Type codes, apart from
    /// those of AttributeValue.
    /// </summary>
    internal interface AttributeToken
    {
        int Type { get; }

        void ToString(TextBuilder builder);
    }
}
