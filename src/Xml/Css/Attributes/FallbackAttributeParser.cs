namespace Dalronia.Xml.Css.Attributes {
    using System.Xml;
    internal class FallbackAttributeParser : KeywordAttributeBase {

        public FallbackAttributeParser(Tag tag, Tag fallbackTag)
            : base(tag, fallbackTag) {
        }

        public override void Parse(TokenStream stream, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter) {
            // Global keywords are tried before the tag's own keywords; value parsing runs only if
            // both fail.
            if(!TryParseGlobalKeyword(stream, state) && !TryParseKeyword(stream, state)) {
                ParseValue(stream, state, lineInfo, reporter);
            }
        }
    }
}
