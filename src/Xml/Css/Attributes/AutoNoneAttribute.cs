using Dalronia.Collections;
using System;
using System.Xml;

namespace Dalronia.Xml.Css.Attributes
{
	/// <summary>
	/// Class defines an attribute represented by <c>auto</c> and <c>none</c> keywords.
	/// </summary>
	internal class AutoNoneAttribute : KeywordAttributeBase
    {
        #region Public constants

        /// <summary>
        /// Defines inherit value.
        /// </summary>
        public const int Inherit = 0;

        /// <summary>
        /// Defines auto value.
        /// </summary>
        public const int Auto = 1;

        /// <summary>
        /// Defines none value.
        /// </summary>
        public const int None = 2;

        #endregion Public constants

        #region Fields

        /// <summary>
        /// Keyword numbers match the public constants above.
        /// </summary>
        private readonly KeywordTable<AttributeValue> keywords =
            KeywordTableFactory.Create(Inherit, "inherit", Auto, "auto", None, "none");

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates and initializes an instance of <see cref="AutoNoneAttribute"/>.
        /// </summary>
        /// <param name="name">Attribute name.</param>
        /// <param name="element">Element name.</param>
        public AutoNoneAttribute(Tag name, Tag element) :
            base(name, element)
        {
        }

        #endregion Constructors

        #region Public members

        /// <summary>
        /// Parses the attribute value.
        /// </summary>
        public override void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter)
        {
			// Inherit is tried before the keyword table; any match sets the flag, and anything
			// else is reported as invalid.
			if (TryParseInherit(tokens, state) || MatchKeyword(tokens, state, keywords))
            {
				ApplyFlags(state);
                return;
            }

            ReportInvalidValue(tokens, state, lineInfo, reporter);
        }

		public override void ApplyFlags(ParseState state)
		{
			// Adds bit 4096 to the state flags and leaves the other bits unchanged.
			state.Flags |= 4096;
		}

        #endregion Public members
    }
}
