namespace Dalronia.Xml.Css.Attributes {
	using System.Xml;
	
	
	internal class FallbackAttributeHandler : KeywordAttributeBase {
		internal FallbackAttributeHandler(Tag tag, Tag alternateTag) : 
				base(tag, alternateTag) {
		}
		public override void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter) 
		{
			// A number is read only if inherit fails; the value is reported invalid only if both fail.
			if (!(TryParseInherit(tokens, state) || TryParseUnitValue(tokens, state))) {
				ReportInvalidValue(tokens, state, lineInfo, reporter);
			}
		}
	}
}
