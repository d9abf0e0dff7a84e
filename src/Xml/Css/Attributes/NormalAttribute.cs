using System;
using Dalronia.Collections;

namespace Dalronia.Xml.Css.Attributes
{
	/// <summary>
	/// Class defines an attribute represented by the <c>normal</c> keyword.
	/// </summary>
	internal class NormalAttribute : KeywordAttributeBase
    {
        #region Public constants

        /// <summary>
        /// Defines inherit value.
        /// </summary>
        public const int Inherit = 0;

        /// <summary>
        /// Defines normal value.
        /// </summary>
        public const int Normal = 1;

        #endregion Public constants

        #region Fields

        /// <summary>
        /// Numbers match the Inherit and Normal constants.
        /// </summary>
        private readonly KeywordTable<AttributeValue> keywords =
            KeywordTableFactory.Create(Inherit, "inherit", Normal, "normal");

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Creates and initializes an instance of <see cref="NormalAttribute"/>.
        /// </summary>
        /// <param name="name">Attribute name.</param>
        /// <param name="element">Element name.</param>
        public NormalAttribute(Tag name, Tag element) :
            base(name, element)
        {
        }

        #endregion Constructors

        #region Public members

        /// <summary>
        /// Parses the attribute value.
        /// </summary>
        public override void Parse(DataSpan tokens, ParseState state, System.Xml.IXmlLineInfo lineInfo, ParseReporter reporter)
        {
            // Same order as AutoNoneAttribute: inherit first, then the table, with a match setting
            // the flag.
            if (TryParseInherit(tokens, state) || MatchKeyword(tokens, state, keywords))
            {
				ApplyFlags(state);
                return;
            }

            ReportInvalidValue(tokens, state, lineInfo, reporter);
        }

		public override void ApplyFlags(ParseState state)
		{
			// Adds bit 4 to the state flags.
			state.Flags |= 4;
		}

        #endregion Public members
    }
}
