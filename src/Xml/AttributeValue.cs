using Dalronia.Xml.Attributes;

namespace Dalronia.Xml
{
    /// <summary>
    /// A parsed attribute value. Type tells the kind: keyword values carry their keyword id (0 and
    /// up), the built-in kinds negative codes (-2 literal, -3 integer, -4 length, -5 list, -7 text).
    /// </summary>
    internal interface AttributeValue
    {
        int Type { get; }

        void ToString(TextBuilder builder);
    }
}
