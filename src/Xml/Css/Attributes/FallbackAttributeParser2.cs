/*
 * Parses an inherited attribute by trying a keyword first, then a unit value, and reports the
 * value as invalid when neither attempt succeeds.
 */
namespace Dalronia.Xml.Css.Attributes {
   using System;
   using System.Xml;

   internal class FallbackAttributeParser2 : KeywordAttributeBase {
      public FallbackAttributeParser2(Tag tag, Tag ownerTag)
         : base(tag, ownerTag) {
      }

      protected override AttributeValue Descriptor {
         // Each read builds a new LengthValue of 1.
         get { return new Dalronia.Xml.Attributes.LengthValue(1d); }
      }

      // Attribute has influence to children
      public override bool Inherited {
         get { return true; }
      }

      // Reads Attribute value and set it to the Result
      public override void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter) {
         // Because of the short-circuit, the unit value is tried only after the keyword attempt
         // returns false.
         if (TryParseKeyword(tokens, state) ||
             TryParseUnitValue(tokens, state))
            return;

         // This is reached only when both attempts return false.
         ReportInvalidValue(tokens, state, lineInfo, reporter);
      }
   }
}
