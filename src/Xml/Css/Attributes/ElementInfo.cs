using System.Xml;

namespace Dalronia.Xml.Css.Attributes
{
    internal class DefaultAttributeHandler : KeywordAttributeBase
    {
        internal DefaultAttributeHandler(Tag nameToken, Tag eqToken)
            : base(nameToken, eqToken)
        {
        }

        public override void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter)
        {
            // Inherit is tried before a keyword, and short-circuiting skips the keyword check once it
            // succeeds; the value is reported invalid only when both return false.
            if (!TryParseInherit(tokens, state) && !TryParseKeyword(tokens, state))
            {
                ReportInvalidValue(tokens, state, lineInfo, reporter);
            }
        }
    }

    internal class InheritableAttributeHandler : KeywordAttributeBase
    {
        public InheritableAttributeHandler(Tag nameToken, Tag eqToken)
            : base(nameToken, eqToken)
        {
        }

        protected override AttributeValue Descriptor
        {
            get
            {
                // Each read builds a new length of four.
                return new Dalronia.Xml.Attributes.LengthValue(4D);
            }
        }
        public override bool Inherited
        {
            get
            {
                return true;
            }
        }
        public override void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter)
        {
            // Same order as the default handler, but a number replaces the keyword check.
            if (!TryParseInherit(tokens, state) && !TryParseUnitValue(tokens, state))
            {
                ReportInvalidValue(tokens, state, lineInfo, reporter);
            }
        }
    }
}
