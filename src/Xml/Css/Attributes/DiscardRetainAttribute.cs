/*
 * Parses an attribute whose value is the keyword "discard" (1) or "retain" (2), using a keyword
 * map built per instance.
 */
using Dalronia.Xml.Collections;

namespace Dalronia.Xml.Css.Attributes
{
    internal class DiscardRetainAttribute : ParsedAttributeBase
    {
        private readonly KeywordMap keywords = new KeywordMap();

        public const int DiscardValue = 1;
        public const int RetainValue = 2;

        public DiscardRetainAttribute(Tag tag, Tag ownerTag, bool inherited, AttributeCategory category)
            : base(tag, ownerTag, inherited, category)
        {
            keywords.Add("discard", DiscardValue);
            keywords.Add("retain", RetainValue);
        }

        /// <summary>
        /// Only the two keywords are tried here; unlike ForceAttribute, there is no inherit
        /// fallback.
        /// </summary>
        protected internal override bool Read(DataSpan tokens, ref int position, 
            ref int end, bool strict, ParseState state, out AttributeValue value)
        {
            return ReadKeyword(tokens, ref position, ref end, strict, out value, keywords);
        }
    }
}
