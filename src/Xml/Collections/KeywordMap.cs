using System.Collections.Generic;

namespace Dalronia.Xml.Collections
{
    /// <summary>
    /// Keyword text to keyword id, for the keywords a ParsedAttributeBase definition accepts.
    /// </summary>
    internal class KeywordMap : Dictionary<string, int>
    {
    }
}
