namespace Dalronia.Xml.Css.Attributes {
   using System;
   using System.Xml;

   using Dalronia.Xml.n190F;

   using n0057Attribute = Dalronia.Xml.Attribute;

   internal class FallbackAttributeParser2 : KeywordAttributeBase {
      public FallbackAttributeParser2(Tag tag, Tag ownerTag)
         : base(tag, ownerTag) {
      }

      protected override n0057Attribute Descriptor {
         get { return new Dalronia.Xml.Attributes.LengthValue(1d); }
      }

      // Attribute has influence to children
      public override bool Inherited {
         get { return true; }
      }

      // Reads Attribute value and set it to the Result
      public override void Parse(TokenStream stream, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter) {
         if (TryParseKeyword(stream, state) ||
             TryParsePreset(stream, state))
            return;

         ParseFallback(stream, state, lineInfo, reporter);
      }
   }
}
