namespace Dalronia.Xml
{
    /// <summary>
    /// An attribute whose value can also be read at a position inside another attribute's value,
    /// for shorthand attributes that combine several.
    /// </summary>
    internal interface IShorthandComponent
    {
        AttributeValue Read(DataSpan tokens, ref int position, ref int end, ParseState state);
    }
}
