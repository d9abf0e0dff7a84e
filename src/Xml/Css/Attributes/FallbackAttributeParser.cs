namespace Dalronia.Xml.Css.Attributes {
    using System.Xml;
    internal class FallbackAttributeParser : KeywordAttributeBase {

        public FallbackAttributeParser(Tag tag, Tag fallbackTag)
            : base(tag, fallbackTag) {
        }

        public override void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter) {
            // Inherit is tried before a keyword; the value is reported invalid only if both fail.
            if(!TryParseInherit(tokens, state) && !TryParseKeyword(tokens, state)) {
                ReportInvalidValue(tokens, state, lineInfo, reporter);
            }
        }
    }
}
