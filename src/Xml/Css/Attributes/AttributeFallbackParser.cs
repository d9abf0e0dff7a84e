/*
 * Parses an attribute value by accepting inherit first, then a keyword through the base class, and
 * reports the tokens as invalid when neither attempt succeeds.
 */
using System.Xml;

namespace Dalronia.Xml.Css.Attributes
{
    internal class AttributeFallbackParser : KeywordAttributeBase
    {
        /// <summary>
        /// Both tags pass unchanged to the base constructor; this class keeps no state of its own.
        /// </summary>
        public AttributeFallbackParser(Tag primaryTag, Tag secondaryTag)
            : base(primaryTag, secondaryTag)
        { }

        public override void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter)
        {
            // Keywords are tried only when inherit fails; the invalid-value report comes last.
            if (!TryParseInherit(tokens, state)
                 && !TryParseKeyword(tokens, state))
            {
                ReportInvalidValue(tokens, state, lineInfo, reporter);
            }
        }
    }
}
