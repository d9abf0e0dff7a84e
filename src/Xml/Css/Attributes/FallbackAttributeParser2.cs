namespace Dalronia.Xml.Css.Attributes {
   using System;
   using System.Xml;

   internal class FallbackAttributeParser2 : KeywordAttributeBase {
      public FallbackAttributeParser2(Tag tag, Tag ownerTag)
         : base(tag, ownerTag) {
      }

      protected override AttributeValue Descriptor {
         get { return new Dalronia.Xml.Attributes.LengthValue(1d); }
      }

      // Attribute has influence to children
      public override bool Inherited {
         get { return true; }
      }

      // Reads Attribute value and set it to the Result
      public override void Parse(DataSpan stream, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter) {
         if (TryParseKeyword(stream, state) ||
             TryParseUnitValue(stream, state))
            return;

         ReportInvalidValue(stream, state, lineInfo, reporter);
      }
   }
}
