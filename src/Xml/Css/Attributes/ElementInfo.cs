using System.Xml;

namespace Dalronia.Xml.Css.Attributes
{
    internal class DefaultAttributeHandler : KeywordAttributeBase
    {
        internal DefaultAttributeHandler(Tag nameToken, Tag eqToken)
            : base(nameToken, eqToken)
        {
        }

        public override void Parse(TokenStream lexer, ParseState parser, IXmlLineInfo lineInfo, ParseReporter node)
        {
            // Member value is tried before variable, and short-circuiting skips the variable check
            // once it succeeds; the keyword is parsed only when both return false.
            if (!MemberValue(lexer, parser) && !IsVariable(lexer, parser))
            {
                ParseKeyword(lexer, parser, lineInfo, node);
            }
        }
    }

    internal class InheritableAttributeHandler : KeywordAttributeBase
    {
        public InheritableAttributeHandler(Tag nameToken, Tag eqToken)
            : base(nameToken, eqToken)
        {
        }

        protected override XslCompiledAttribute Lifetime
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
        public override void Parse(TokenStream lexer, ParseState parser, IXmlLineInfo lineInfo, ParseReporter node)
        {
            // Same order as the default handler, but an expression replaces the variable check.
            if (!MemberValue(lexer, parser) && !ExpressionValue(lexer, parser))
            {
                ParseKeyword(lexer, parser, lineInfo, node);
            }
        }
    }
}
