/*
 * Parses CSS-style attribute values from tokens, and each class keeps a keyword table built from
 * pairs of a numeric code and its text. Parse tries MatchKeyword against that table first. The
 * keyword-only classes pass anything else to ReportInvalidValue. ShadowAttribute and
 * ColorListAttribute instead read lengths, hex colors and identifier lists into a ListAttribute,
 * stored in state.Attributes under the attribute itself. PageBreakInsideAttribute and
 * NormalKeywordAttribute also OR a flag bit into state.Flags once a value is accepted.
 */
using System.Xml;
using Dalronia.Xml.Attributes;

namespace Dalronia.Xml.Css.Attributes
{
    #region Page

    /// <summary>
    /// A keyword match also sets flag 0x20 on the node through ApplyFlags.
    /// </summary>
    internal class PageBreakInsideAttribute : KeywordAttributeBase
    {
        /// <summary>
        /// Each code pairs with the keyword text that follows it in the KeywordTableFactory.Create
        /// call below.
        /// </summary>
        public const int Inherit = 0;
        public const int Auto = 1;
        public const int Avoid = 2;
        private readonly Dalronia.Collections.KeywordTable<AttributeValue> keywords = KeywordTableFactory.Create(Inherit, "inherit", Auto, "auto", Avoid, "avoid");

        public PageBreakInsideAttribute(Tag name, Tag alias) : base(name, alias)
        {
        }
        public override void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter)
        {
            if (MatchKeyword(tokens, state, keywords))
            {
                // The flag is set only on a match, so invalid input leaves state.Flags as it was.
                ApplyFlags(state);
            }
            else
            {
                ReportInvalidValue(tokens, state, lineInfo, reporter);
            }
        }

        public override void ApplyFlags(ParseState state)
        {
            // OR keeps the other bits, so calling this twice has the same effect as calling it
            // once.
            state.Flags |= 0x20;
        }
    }

    internal class ShadowAttribute : KeywordAttributeBase
    {
        public const int Inherit = 0;
        public const int None = 1;
        private readonly Dalronia.Collections.KeywordTable<AttributeValue> keywords = KeywordTableFactory.Create(Inherit, "inherit", None, "none");

        public ShadowAttribute(Tag name, Tag alias) : base(name, alias)
        {
        }
        /// <summary>
        /// Accepts a keyword, or a comma-separated list of entries. Each entry is a value from
        /// ReadHexColor, or two or three lengths from ReadLength.
        /// </summary>
        public override void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter)
        {
            if (MatchKeyword(tokens, state, keywords))
            {
                // A keyword match returns at once, before any list is built.
                return;
            }

            // position carries the read point across every reader call, and the loop goes on while
            // SkipSpaces returns true.
            int position = 0;
            var list = new ListAttribute();
            while (tokens.SkipSpaces(ref position))
            {
                LengthAttribute length = ReadLength(tokens, ref position, state);
                AttributeValue value = length;

                // When there is no leading length, the token must be a ReadHexColor value followed by a
                // comma or the end of input.
                if (length == null)
                {
                    value = ReadHexColor(tokens, ref position, state);
                    if (value != null)
                    {
                        // A color entry is accepted when a comma follows it or SkipSpaces returns
                        // false; anything else after the color is invalid.
                        if (tokens.SkipChar(',', ref position) || !tokens.SkipSpaces(ref position))
                        {
                            list.Items.Add(value);
                            continue;
                        }
                    }

                    ReportInvalidValue(tokens, state, lineInfo, reporter);
                    return;
                }

                // Items go into one flat list, so the breaks between entries are not recorded:
                // "1px 2px 3px, 4px 5px" yields five lengths in a row.
                list.Items.Add(value);

                length = ReadLength(tokens, ref position, state);
                // A single length is not a complete entry, so the second length is required.
                if (length == null)
                {
                    ReportInvalidValue(tokens, state, lineInfo, reporter);
                    return;
                }

                list.Items.Add(length);

                // The third length is optional and is added only when present.
                length = ReadLength(tokens, ref position, state);
                if (length != null)
                {
                    list.Items.Add(length);
                }

                // An entry must end at a comma or at the end of input. A trailing comma, as in
                // "1px 2px,", is accepted because the loop then stops.
                if (!tokens.SkipChar(',', ref position) && tokens.SkipSpaces(ref position))
                {
                    ReportInvalidValue(tokens, state, lineInfo, reporter);
                    return;
                }
            }

            // Input made only of spaces reaches here with nothing read.
            if (list.Items.Count == 0)
            {
                ReportInvalidValue(tokens, state, lineInfo, reporter);
                return;
            }

            // The list is stored only after every entry parsed, so a failure earlier in the loop
            // stores nothing.
            state.Attributes[this] = list;
        }
    }

    internal class ColorListAttribute : KeywordAttributeBase
    {
        public const int Inherit = 0;
        public const int None = 1;

        private readonly Dalronia.Collections.KeywordTable<AttributeValue> keywords = KeywordTableFactory.Create(Inherit, "inherit", None, "none");

        internal ColorListAttribute(Tag name, Tag alias) : base(name, alias)
        {
        }

        public override void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter)
        {
            if (MatchKeyword(tokens, state, keywords))
            {
                return;
            }

            int position = 0;

            // A value from ReadHexColor may come before or after the ReadIdentifierList list. Trailing tokens make the
            // input invalid.
            AttributeValue value = ReadHexColor(tokens, ref position, state);
            // The identifier list is read in every case, between the two attempts at reading a
            // color.
            var list = ReadIdentifierList(tokens, ref position, state);
            if (value == null)
            {
                // Second attempt, for input where the identifiers come before the color.
                value = ReadHexColor(tokens, ref position, state);
            }

            // A color is required, and any tokens left after it also make the value invalid.
            if (value == null || tokens.SkipSpaces(ref position))
            {
                ReportInvalidValue(tokens, state, lineInfo, reporter);
            }
            else
            {
                // The color is added last, whichever side of the identifiers it appeared on.
                list.Items.Add(value);
                // SourceText keeps the whole token text, not only the parts that were read.
                list.SourceText = tokens.ToString();
                state.Attributes[this] = list;
            }
        }
    }

    /// <summary>
    /// Only the listed keywords are valid. Nothing is stored here beyond what MatchKeyword does.
    /// </summary>
    internal class RenderingIntentAttribute : KeywordAttributeBase
    {
        public const int Inherit = 0;
        public const int Auto = 1;
        public const int Perceptual = 2;
        public const int RelativeColorimetric = 3;
        public const int Saturation = 4;
        public const int AbsoluteColorimetric = 5;

        private readonly Dalronia.Collections.KeywordTable<AttributeValue> keywords = KeywordTableFactory.Create(Inherit, "inherit", Auto, "auto", Perceptual, "perceptual", RelativeColorimetric, "relative-colorimetric", Saturation, "saturation", AbsoluteColorimetric, "absolute-colorimetric");

        public RenderingIntentAttribute(Tag name, Tag alias) : base(name, alias)
        {
        }
        public override void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter)
        {
            if (MatchKeyword(tokens, state, keywords))
            {
                return;
            }
            ReportInvalidValue(tokens, state, lineInfo, reporter);
        }
    }

    internal class NormalKeywordAttribute : KeywordAttributeBase
    {
        public const int Inherit = 0;
        public const int Normal = 1;

        private readonly Dalronia.Collections.KeywordTable<AttributeValue> keywords = KeywordTableFactory.Create(Inherit, "inherit", Normal, "normal");

        public NormalKeywordAttribute(Tag name, Tag alias) : base(name, alias)
        {
        }

        /// <summary>
        /// Returns the table's "normal" entry.
        /// </summary>
        protected override AttributeValue Descriptor
        {
            get
            {
                return keywords["normal"];
            }
        }

        /// <summary>
        /// Always true, whatever was parsed.
        /// </summary>
        public override bool Inherited
        {
            get
            {
                return true;
            }
        }

        public override void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter)
        {
            // Accepts inherit or one of the keywords. Either way flag 0x100 is set.
            if (!TryParseInherit(tokens, state) && !MatchKeyword(tokens, state, keywords))
            {
                // Reached only when both TryParseInherit and MatchKeyword fail, and then flag
                // 0x100 is not set.
                ReportInvalidValue(tokens, state, lineInfo, reporter);
                return;
            }
            ApplyFlags(state);
        }

        public override void ApplyFlags(ParseState state)
        {
            state.Flags |= 0x100;
        }
    }

    #endregion

    #region Table

    internal class TextEmphasisStyleAttribute : KeywordAttributeBase, IShorthandComponent
    {
        public const int Inherit = 0;
        public const int None = 1;
        public const int Accent = 2;
        public const int Dot = 3;
        public const int Circle = 4;
        public const int Disc = 5;

        private readonly Dalronia.Collections.KeywordTable<AttributeValue> keywords = KeywordTableFactory.Create(Inherit, "inherit", None, "none", Accent, "accent", Dot, "dot", Circle, "circle", Disc, "disc");

        internal TextEmphasisStyleAttribute(Tag name, Tag alias) : base(name, alias)
        {
        }

        public override void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter)
        {
            // Only the listed keywords are accepted, and no flag is set.
            if (!MatchKeyword(tokens, state, keywords))
            {
                ReportInvalidValue(tokens, state, lineInfo, reporter);
            }
        }

        /// <summary>
        /// position and end go to ReadKeyword by ref, so the caller sees however far it advances
        /// them.
        /// </summary>
        public AttributeValue Read(DataSpan tokens, ref int position, ref int end, ParseState state)
        {
            return KeywordAttributeBase.ReadKeyword(tokens, ref position, ref end, state, keywords);
        }
    }
    #endregion
}
