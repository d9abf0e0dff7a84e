namespace Dalronia.Xml.Css.Attributes {
    using System.Xml;
    internal class FallbackAttributeParser : KeywordAttributeBase {

        public FallbackAttributeParser(Tag tag, Tag fallbackTag)
            : base(tag, fallbackTag) {
        }

        public override void Parse(DataSpan stream, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter) {
            // Inherit is tried before a keyword; the value is reported invalid only if both fail.
            if(!TryParseInherit(stream, state) && !TryParseKeyword(stream, state)) {
                ReportInvalidValue(stream, state, lineInfo, reporter);
            }
        }
    }
}
