namespace Dalronia.Collections
{
    /// <summary>
    /// A keyword with its value, to fill a table.
    /// </summary>
    internal struct KeywordEntry<T>
    {
        public string Keyword;
        public T Value;
    }
}
