/*
 * Parses a non-inherited keyword attribute whose only keyword is "force" (1).
 */
using Dalronia.Xml.Collections;
using Dalronia.Xml.Css;

namespace Dalronia.Xml.Css.Attributes
{
    internal class ForceAttribute : ParsedAttributeBase
    {
        public const int ForceValue = 1;

        private readonly KeywordMap keywords = new KeywordMap();
        public ForceAttribute(Tag tag, Tag ownerTag)
            : base(tag, ownerTag, false, AttributeCategory.Keyword)
        {
            keywords.Add("force", ForceValue);
        }

        /// <summary>
        /// The || tries "inherit" only when "force" does not match, so value comes from the last
        /// attempt made.
        /// </summary>
        protected internal override bool Read(DataSpan tokens, ref int position, ref int end, bool strict,
            ParseState state, out AttributeValue value)
        {
            return ReadKeyword(tokens, ref position, ref end, strict, out value, keywords) ||
                ReadInherit(tokens, ref position, ref end, strict, out value);
        }

    }
}
