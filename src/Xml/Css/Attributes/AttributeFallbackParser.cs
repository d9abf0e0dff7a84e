using System.Xml;

namespace Dalronia.Xml.Css.Attributes
{
    internal class AttributeFallbackParser : KeywordAttributeBase
    {
        public AttributeFallbackParser(Tag primaryTag, Tag secondaryTag)
            : base(primaryTag, secondaryTag)
        { }

        public override void Parse(TokenStream tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter)
        {
            // Keywords are tried only when inherit fails; the general value parser runs last.
            if (!TryParseInherit(tokens, state)
                 && !TryParseKeyword(tokens, state))
            {
                // Only this path receives the reporter and line info.
                ParseValue(tokens, state, lineInfo, reporter);
            }
        }
    }
}
