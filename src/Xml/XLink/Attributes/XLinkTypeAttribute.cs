using Dalronia.Collections;
using System.Xml;

namespace Dalronia.Xml.XLink.Attributes
{
    /// <summary>
    /// Parses xlink:type keywords. Text that is not one of the listed keywords is passed to n1913.
    /// </summary>
    internal class XLinkTypeAttribute : n37CC
    {
        public const int Simple = 1;
        public const int Extended = 2;
        public const int Locator = 3;
        public const int Arc = 4;
        public const int Resource = 5;
        public const int Title = 6;
        public const int None = 7;

        private readonly KeywordTable<n0057Attribute> keywords = NameIndex.n1911(Simple, ("simple"), Extended, ("extended"), Locator, ("locator"), Arc, ("arc"), Resource, ("resource"), Title, ("title"), None, ("none"));

        public XLinkTypeAttribute()
        {
        }

        public XLinkTypeAttribute(Tag name, Tag alias) : base(name, alias)
        {
        }
        public override void Parse(n0055 p, XmlNode node, IXmlLineInfo lineInfo, ParseResult result)
        {
            if (!n1912(p, node, keywords))
            {
                n1913(p, node, lineInfo, result);
            }
        }
    }
}
