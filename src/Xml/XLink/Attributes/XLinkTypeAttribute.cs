/*
 * Matches xlink:type text against a table of seven keywords with codes 1 to 7, and any other text
 * goes to ReportInvalidValue.
 */
using Dalronia.Collections;
using System.Xml;

namespace Dalronia.Xml.XLink.Attributes
{
    /// <summary>
    /// Parses xlink:type keywords. Text that is not one of the listed keywords is passed to
    /// ReportInvalidValue.
    /// </summary>
    internal class XLinkTypeAttribute : KeywordAttributeBase
    {
        /// <summary>
        /// Codes start at 1, and unlike the CSS keyword attributes this table has no inherit entry.
        /// </summary>
        public const int Simple = 1;
        public const int Extended = 2;
        public const int Locator = 3;
        public const int Arc = 4;
        public const int Resource = 5;
        public const int Title = 6;
        public const int None = 7;

        private readonly KeywordTable<AttributeValue> keywords = KeywordTableFactory.Create(Simple, "simple", Extended, "extended", Locator, "locator", Arc, "arc", Resource, "resource", Title, "title", None, "none");

        /// <summary>
        /// Leaves name and alias to the base class's parameterless constructor.
        /// </summary>
        public XLinkTypeAttribute()
        {
        }

        public XLinkTypeAttribute(Tag name, Tag alias) : base(name, alias)
        {
        }
        public override void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter)
        {
            if (!MatchKeyword(tokens, state, keywords))
            {
                ReportInvalidValue(tokens, state, lineInfo, reporter);
            }
        }
    }
}
