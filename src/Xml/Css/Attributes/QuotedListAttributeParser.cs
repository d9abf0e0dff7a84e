/*
 * Parses an attribute whose value is a sequence of quoted strings, storing them as a list only
 * when there are exactly two or four.
 */
using System;
using System.Xml;

using Dalronia.Xml.Attributes;

namespace Dalronia.Xml.Css.Attributes
{
    class QuotedListAttributeParser : KeywordAttributeBase
    {
        #region Constructors

        public QuotedListAttributeParser(Tag firstTag, Tag secondTag)
            : base(firstTag, secondTag)
        { }

        #endregion

        #region Methods

        public override void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter)
        {
            int position = 0;

            var list = new ListAttribute(4);

            while (position < tokens.Length)
            {
                // The loop ends when SkipSpaces reports false or the next character does not open
                // a quoted string, and nothing after that point is examined.
                if (!tokens.SkipSpaces(ref position)
                    || (tokens[position] != '\'' && tokens[position] != '"'))
                {
                    break;
                }

                list.Items.Add(ReadString(tokens, ref position));
            }

            // For example, 'a' "b" gives two items and is stored, while three strings or none at
            // all are reported invalid.
            if (list.Items.Count == 4 || list.Items.Count == 2)
            {
                state.Attributes[this] = list;
                state.Flags |= 16384;
            }
            else
                ReportInvalidValue(tokens, state, lineInfo, reporter);
        }

        #endregion
    }
}
