namespace Dalronia.Collections
{
    using System.Collections.Generic;

    /// <summary>
    /// A table of values looked up by keyword text; the match is exact.
    /// </summary>
    internal class KeywordTable<T> : Dictionary<string, T>
    {
        public KeywordTable()
        {
        }

        /// <summary>
        /// Starts with the given entries; ignoreCase makes the keywords match in any case.
        /// </summary>
        public KeywordTable(bool ignoreCase, KeywordEntry<T>[] entries)
            : base(ignoreCase ? System.StringComparer.OrdinalIgnoreCase : System.StringComparer.Ordinal)
        {
            foreach (KeywordEntry<T> entry in entries)
                Add(entry.Keyword, entry.Value);
        }
    }
}
