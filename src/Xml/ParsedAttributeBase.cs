using Dalronia.Xml.Attributes;
using Dalronia.Xml.Collections;

namespace Dalronia.Xml
{
    /// <summary>
    /// The base of attribute definitions that read one part of a value at a position, for
    /// shorthand attributes that combine several. Read starts at position, must stay before end,
    /// and moves position past what it read only when it succeeds; when strict, nothing but white
    /// space may follow the part before end.
    /// </summary>
    internal abstract class ParsedAttributeBase
    {
        private readonly bool inherited;
        private readonly AttributeCategory category;

        protected ParsedAttributeBase(Tag name, Tag element, bool inherited, AttributeCategory category)
        {
            this.inherited = inherited;
            this.category = category;
        }

        public bool Inherited
        {
            get { return inherited; }
        }

        public AttributeCategory Category
        {
            get { return category; }
        }

        protected internal abstract bool Read(DataSpan tokens, ref int position, ref int end, bool strict, ParseState state, out AttributeValue value);

        /// <summary>
        /// Reads a number with an optional length unit.
        /// </summary>
        protected bool ReadValue(DataSpan tokens, ref int position, ref int end, bool strict, out AttributeValue value)
        {
            int next = position;
            double number;
            value = null;
            if (!tokens.SkipSpaces(ref next) || !tokens.ReadNumber(ref next, out number))
                return false;
            LengthUnit unit = KeywordAttributeBase.ReadLengthUnit(tokens, ref next);
            return Accept(tokens, ref position, next, end, strict, new LengthValue(number, unit), out value);
        }

        protected bool ReadKeyword(DataSpan tokens, ref int position, ref int end, bool strict, out AttributeValue value, KeywordMap keywords)
        {
            int next = position;
            string keyword = KeywordAttributeBase.ReadIdentifier(tokens, ref next);
            int id;
            value = null;
            if (keyword == null || !keywords.TryGetValue(keyword, out id))
                return false;
            return Accept(tokens, ref position, next, end, strict, new TypedString(id, keyword), out value);
        }

        protected bool ReadInherit(DataSpan tokens, ref int position, ref int end, bool strict, out AttributeValue value)
        {
            int next = position;
            value = null;
            if (KeywordAttributeBase.ReadIdentifier(tokens, ref next) != "inherit")
                return false;
            return Accept(tokens, ref position, next, end, strict, KeywordAttributeBase.InheritValue, out value);
        }

        private static bool Accept(DataSpan tokens, ref int position, int next, int end, bool strict, AttributeValue read, out AttributeValue value)
        {
            int rest = next;
            tokens.SkipSpaces(ref rest);
            if (next > end || (strict && rest < end))
            {
                value = null;
                return false;
            }
            position = next;
            value = read;
            return true;
        }
    }
}
