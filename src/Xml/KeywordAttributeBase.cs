using System;
using System.Xml;
using Dalronia.Collections;
using Dalronia.Xml.Attributes;

namespace Dalronia.Xml
{
    /// <summary>
    /// The base of attribute definitions that parse a whole attribute value at once. Parse tries
    /// the kinds of value the attribute accepts in turn; the first that matches stores its value in
    /// the parse state under this definition, and a value none accepts goes to ReportInvalidValue.
    /// The readers that take a position read one part of a value and move the position past it
    /// only when they succeed.
    /// </summary>
    internal abstract class KeywordAttributeBase
    {
        /// <summary>
        /// The value of "inherit"; keyword tables give it id 0 as well.
        /// </summary>
        internal static readonly AttributeValue InheritValue = new TypedString(0, "inherit");

        private static readonly LengthUnit[] LengthUnits = { LengthUnit.Point, LengthUnit.Pixel, LengthUnit.Millimeter, LengthUnit.Centimeter, LengthUnit.Inch };

        private readonly Tag name;

        protected KeywordAttributeBase()
        {
        }

        /// <summary>
        /// The name is kept for error reports; the element tag takes no part in parsing.
        /// </summary>
        protected KeywordAttributeBase(Tag name, Tag element)
        {
            this.name = name;
        }

        public abstract void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter);

        /// <summary>
        /// Whether an element without the attribute takes its parent's value.
        /// </summary>
        public virtual bool Inherited
        {
            get { return false; }
        }

        /// <summary>
        /// The value an element has when the attribute is neither given nor inherited; null when
        /// there is none.
        /// </summary>
        protected virtual AttributeValue Descriptor
        {
            get { return null; }
        }

        /// <summary>
        /// Marks in the state's flags that the attribute was given; subclasses that have a bit
        /// call it after a match.
        /// </summary>
        public virtual void ApplyFlags(ParseState state)
        {
        }

        /// <summary>
        /// Reads the unit after a number; gives None and leaves the position when no unit stands
        /// there. The default reads the length units pt, px, mm, cm and in.
        /// </summary>
        protected virtual LengthUnit ParseKeyword(DataSpan tokens, ref int position)
        {
            return ReadLengthUnit(tokens, ref position);
        }

        protected bool TryParseInherit(DataSpan tokens, ParseState state)
        {
            if (tokens.ToString().Trim() != "inherit")
                return false;
            state.Attributes[this] = InheritValue;
            return true;
        }

        protected bool MatchKeyword(DataSpan tokens, ParseState state, KeywordTable<AttributeValue> keywords)
        {
            AttributeValue value;
            if (!keywords.TryGetValue(tokens.ToString().Trim(), out value))
                return false;
            state.Attributes[this] = value;
            return true;
        }

        /// <summary>
        /// Accepts a value that is one identifier, not looked up in any table.
        /// </summary>
        protected bool TryParseKeyword(DataSpan tokens, ParseState state)
        {
            int position = 0;
            string keyword = ReadIdentifier(tokens, ref position);
            if (keyword == null || tokens.SkipSpaces(ref position))
                return false;
            state.Attributes[this] = new LiteralAttribute(keyword);
            return true;
        }

        /// <summary>
        /// Accepts a value that is one number, with a unit when ParseKeyword finds one.
        /// </summary>
        protected bool TryParseUnitValue(DataSpan tokens, ParseState state)
        {
            int position = 0;
            LengthAttribute value = ReadLength(tokens, ref position, state);
            if (value == null || tokens.SkipSpaces(ref position))
                return false;
            state.Attributes[this] = value;
            return true;
        }

        /// <summary>
        /// The last resort of Parse: the state is left as it was and the value is reported.
        /// </summary>
        protected void ReportInvalidValue(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter)
        {
            reporter.ReportInvalidValue(name, tokens.ToString(), lineInfo);
        }

        /// <summary>
        /// Reads a number and the unit after it; null when no number stands at the position.
        /// </summary>
        protected LengthAttribute ReadLength(DataSpan tokens, ref int position, ParseState state)
        {
            int next = position;
            double number;
            if (!tokens.SkipSpaces(ref next) || !tokens.ReadNumber(ref next, out number))
                return null;
            LengthUnit unit = ParseKeyword(tokens, ref next);
            position = next;
            return new LengthValue(number, unit);
        }

        /// <summary>
        /// Reads a colour in hex notation, # with three or six hex digits; null when there is none.
        /// </summary>
        protected AttributeValue ReadHexColor(DataSpan tokens, ref int position, ParseState state)
        {
            int start = position;
            if (!tokens.SkipSpaces(ref start) || tokens[start] != '#')
                return null;
            int end = start + 1;
            while (Uri.IsHexDigit(tokens[end]))
                end++;
            if (end - start != 4 && end - start != 7)
                return null;
            position = end;
            return new LiteralAttribute(tokens.ToString().Substring(start, end - start));
        }

        /// <summary>
        /// Reads the identifiers that follow one another from the position; the list is empty
        /// when there are none.
        /// </summary>
        protected ListAttribute ReadIdentifierList(DataSpan tokens, ref int position, ParseState state)
        {
            ListAttribute list = new ListAttribute();
            string keyword;
            while ((keyword = ReadIdentifier(tokens, ref position)) != null)
                list.Items.Add(new LiteralAttribute(keyword));
            return list;
        }

        /// <summary>
        /// Reads the string quoted by the ' or " at the position. As in CSS, a string that is not
        /// closed runs to the end of the value.
        /// </summary>
        protected AttributeValue ReadString(DataSpan tokens, ref int position)
        {
            string text = tokens.ToString();
            int end = text.IndexOf(text[position], position + 1);
            if (end < 0)
                end = text.Length;
            string value = text.Substring(position + 1, end - position - 1);
            position = Math.Min(end + 1, text.Length);
            return new LiteralAttribute(value);
        }

        /// <summary>
        /// Reads one keyword of the table that ends before end; null when there is none.
        /// </summary>
        protected static AttributeValue ReadKeyword(DataSpan tokens, ref int position, ref int end, ParseState state, KeywordTable<AttributeValue> keywords)
        {
            int next = position;
            string keyword = ReadIdentifier(tokens, ref next);
            AttributeValue value;
            if (keyword == null || next > end || !keywords.TryGetValue(keyword, out value))
                return null;
            position = next;
            return value;
        }

        /// <summary>
        /// Skips white space and reads an identifier: a letter, or '-' and a letter, then letters,
        /// digits and '-'. Gives null and leaves the position when there is none.
        /// </summary>
        internal static string ReadIdentifier(DataSpan tokens, ref int position)
        {
            int start = position;
            if (!tokens.SkipSpaces(ref start) || !char.IsLetter(tokens[start] == '-' ? tokens[start + 1] : tokens[start]))
                return null;
            int end = start + 1;
            while (char.IsLetterOrDigit(tokens[end]) || tokens[end] == '-')
                end++;
            position = end;
            return tokens.ToString().Substring(start, end - start);
        }

        internal static LengthUnit ReadLengthUnit(DataSpan tokens, ref int position)
        {
            foreach (LengthUnit unit in LengthUnits)
            {
                string suffix = UnitResolver.ToString(unit);
                int i = 0;
                while (i < suffix.Length && tokens[position + i] == suffix[i])
                    i++;
                if (i == suffix.Length)
                {
                    position += i;
                    return unit;
                }
            }
            return LengthUnit.None;
        }
    }
}
