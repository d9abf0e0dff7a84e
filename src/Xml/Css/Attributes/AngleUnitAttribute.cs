/*
 * Parses an angle attribute value. Parse tries the inherit keyword first, then a number with a
 * unit, and reports an invalid value if neither reading succeeds. ParseKeyword reads the unit
 * suffix at a given position and moves that shared position past it when it matches.
 */
namespace Dalronia.Xml.Css.Attributes {
    internal class AngleUnitAttribute : KeywordAttributeBase {
        public const int InitialValue = 0;

        public AngleUnitAttribute(Tag firstTag, Tag secondTag) : base(firstTag, secondTag) {
        }

        public override void Parse(DataSpan tokens, ParseState state, System.Xml.IXmlLineInfo lineInfo, ParseReporter reporter) {
            // Inherit is tried first, then a number with a unit. The value is reported as
            // invalid only when neither reading succeeds.
            if(!TryParseInherit(tokens, state) && !TryParseUnitValue(tokens, state)) {
                ReportInvalidValue(tokens, state, lineInfo, reporter);
            }
        }

        /// <summary>
        /// Each unit starts with a different letter, so the first character alone selects the one
        /// unit to check. For example, "grad" at position 5 returns Grad and leaves position at 9.
        /// </summary>
        protected override Dalronia.Xml.Attributes.LengthUnit ParseKeyword(DataSpan tokens,ref int position) {
            switch(tokens[position]) {
                case 'd':
                    if(tokens[position + 1] == 'e' && tokens[position + 2] == 'g') {
                        position += 3;
                        return Dalronia.Xml.Attributes.LengthUnit.Degree;
                    }
                    // A partial match such as "dx" falls through to None and leaves position
                    // unchanged, so the caller can tell that no unit was read.
                    break;
                case 'g':
                    if(tokens[position + 1] == 'r' && tokens[position + 2] == 'a' && tokens[position + 3] == 'd') {
                        position += 4;
                        return Dalronia.Xml.Attributes.LengthUnit.Grad;
                    }
                    break;
                case 'r':
                    if(tokens[position + 1] == 'a' && tokens[position + 2] == 'd') {
                        position += 3;
                        return Dalronia.Xml.Attributes.LengthUnit.Radian;
                    }
                    break;
                case 'f':
                    if(tokens[position + 1] == 'd') {
                        position += 2;
                        return Dalronia.Xml.Attributes.LengthUnit.Fd;
                    }
                    break;
            }

            return Dalronia.Xml.Attributes.LengthUnit.None;
        }
    }
}
