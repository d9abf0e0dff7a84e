namespace Dalronia.Xml.Css.Attributes {
	using n0577;
	using n1707;
	using System.Xml;
	
	
	internal class FallbackAttributeHandler : KeywordAttributeBase {
		internal FallbackAttributeHandler(Tag tag, Tag alternateTag) : 
				base(tag, alternateTag) {
		}
		public override void Parse(TokenStream tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter) 
		{
			// Second form runs only if the first fails; default parse only if both fail.
			if ((!(n2546(tokens, state) || n3550(tokens, state)))) {
				n1913(tokens, state, lineInfo, reporter);
			}
		}
	}
}
