using Dalronia.Collections;
using Dalronia.Xml.Attributes;

namespace Dalronia.Xml
{
    /// <summary>
    /// Builds the keyword tables of attribute definitions.
    /// </summary>
    internal static class KeywordTableFactory
    {
        /// <summary>
        /// Takes pairs of keyword id and keyword text; each keyword maps to a TypedString of its id,
        /// so a matched value tells its keyword by Type.
        /// </summary>
        public static KeywordTable<AttributeValue> Create(params object[] pairs)
        {
            KeywordTable<AttributeValue> table = new KeywordTable<AttributeValue>();
            for (int i = 0; i < pairs.Length; i += 2)
                table.Add((string)pairs[i + 1], new TypedString((int)pairs[i], (string)pairs[i + 1]));
            return table;
        }
    }
}
