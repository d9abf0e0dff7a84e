namespace Dalronia.Collections
{
    using System.Collections.Generic;

    /// <summary>
    /// A table of values looked up by keyword text; the match is exact.
    /// </summary>
    internal class KeywordTable<T> : Dictionary<string, T>
    {
    }
}
