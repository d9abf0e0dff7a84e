/*
 * Tests attribute values and the parsers that fill a ParseState from attribute text. Check parses
 * text into a fresh state and compares both the stored value's Type and the state's Flags. Parse
 * hands back whatever the parser stored, or null after a rejection has been logged. Text renders a
 * value through a TextBuilder. The parsers take a DataSpan, the state, optional line info and an
 * optional reporter, so rejected input can be checked through the log.
 */
using System;
using Dalronia.Xml;
using Dalronia.Xml.Attributes;
using Dalronia.Xml.Css.Attributes;
using Dalronia.Xml.XLink.Attributes;
using Xunit;

namespace Dalronia.Tests
{
    public class AttributeTests
    {
        /// <summary>
        /// Gives Ex a fixed factor of 5 and hands every other pair of units to the shared
        /// conversion table, so Resolve can be tested without a real font.
        /// </summary>
        private class FontSelector : IAttributeSelector
        {
            public double ResolveFactor(LengthUnit from, LengthUnit to, object context)
            {
                return from == LengthUnit.Ex ? 5 : UnitResolver.GetConversionFactor(from, to);
            }
        }

        [Fact]
        public void ValuesHoldTheirDataAndLengthsConvert()
        {
            // 2.54 cm is one inch, so the base value is 72 (points) and the millimetre length is
            // 25.4.
            LengthValue inch = new LengthValue(2.54, LengthUnit.Centimeter);
            Assert.Equal(72, inch.BaseValue, 9);
            Assert.Equal(25.4, inch.GetLength(LengthUnit.Millimeter, null, null), 9);
            // 200 grad is a right angle, and that is 180 in the degree unit.
            Assert.Equal(180, new LengthValue(200, LengthUnit.Grad).GetLength(LengthUnit.Degree, null, null));
            // Converting a distance to an angle unit has no factor, so the result is NaN rather
            // than an exception.
            Assert.True(double.IsNaN(inch.GetLength(LengthUnit.Degree, null, null)));
            Assert.True(double.IsNaN(inch.GetValueInUnit(LengthUnit.Inch)));
            LengthUnit unit;
            // 2 ex times the selector's factor of 5 gives 10, and the resolved unit comes back as
            // Point.
            Assert.Equal(10, new LengthValue(2, LengthUnit.Ex).Resolve(out unit, new FontSelector(), null));
            Assert.Equal(LengthUnit.Point, unit);
            Assert.Equal("2.54cm", inch.ToString());
            // Equality compares the stored number and unit, not the converted length: 1 in and 72
            // pt are the same distance but are not equal.
            Assert.NotEqual(new LengthValue(1, LengthUnit.Inch), new LengthValue(72, LengthUnit.Point));

            Assert.Equal(-3, new IntegerValue(-7).Type);
            Assert.Equal("-7", new IntegerValue(-7).ToString());
            Assert.Equal("a b", new LiteralAttribute("a b").ToString());
            Assert.Equal(new TypedString(2, "auto"), KeywordTableFactory.Create(2, "auto")["auto"]);
            Assert.False(new TypedString(2, "auto").Equals(new TypedString(3, "auto")));
            // These pairs compare equal although their later constructor arguments differ, so
            // equality ignores those arguments.
            Assert.Equal(new TextAttribute("x", "p", "a"), new TextAttribute("x", "q", "b"));
            Assert.Equal(new TextAttribute2("t", 1, 2), new TextAttribute2("t", 3, 4));
            ListAttribute list = new ListAttribute();
            list.Items.Add(new IntegerValue(1));
            list.Items.Add(inch);
            TextBuilder builder = new TextBuilder();
            list.ToString(builder);
            // List items are written one after another, separated by a single space.
            Assert.Equal("1 2.54cm", builder.ToString());
        }

        [Fact]
        public void KeywordParsersStoreValuesAndFlagsOrReport()
        {
            Tag name = new Tag(0, "test");
            // Surrounding spaces are ignored. "auto" stores type 1, and "inherit" stores type 0
            // but sets the same 0x1000 flag.
            Check(new AutoNoneAttribute(name, null), " auto ", 1, 0x1000);
            Check(new AutoNoneAttribute(name, null), "inherit", 0, 0x1000);
            Check(new NormalAttribute(name, null), "normal", 1, 4);
            Check(new PageBreakInsideAttribute(name, null), "avoid", 2, 0x20);
            Check(new NormalKeywordAttribute(name, null), "inherit", 0, 0x100);
            Check(new WritingModeAttribute(name, null), "tb-rl", 3, 0);
            Check(new RenderingIntentAttribute(name, null), "saturation", 4, 0);
            Check(new TextEmphasisStyleAttribute(name, null), "dot", 3, 0);
            Check(new XLinkTypeAttribute(name, null), "extended", 2, 0);
            Check(new AngleUnitAttribute(name, null), "inherit", 0, 0);
            // The fallback parser and handler store negative types for "dotted" (-2) and "4" (-4).
            Check(new FallbackAttributeParser(name, null), "dotted", -2, 0);
            Check(new InheritableAttributeHandler(name, null), "4", -4, 0);

            // What no kind accepts leaves the state and is logged with its place.
            Log log = new Log();
            // One state is shared by three rejected values, so after all three it must still hold
            // no attribute and no flag.
            ParseState state = new ParseState();
            new XLinkTypeAttribute().Parse((DataSpan)"inherit", state, null, new ParseReporter(log));
            new AutoNoneAttribute(name, null).Parse((DataSpan)"auto none", state, new LineInfo(), new ParseReporter(log));
            new DefaultAttributeHandler(name, null).Parse((DataSpan)"2px", state, null, new ParseReporter(log));
            Assert.Empty(state.Attributes);
            Assert.Equal(0, state.Flags);
            Assert.Equal(3, log.Root.Children.Count);
            Assert.Equal("Invalid value \"auto none\" of attribute test at line 3, position 7", ((LogWarning)log.Root.Children[1]).Message);
        }

        [Fact]
        public void ValueParsersReadUnitsListsAndStrings()
        {
            Tag name = new Tag(0, "test");
            // The angle parser keeps the rad unit, stores a bare number with LengthUnit.None, and
            // rejects the unknown suffix "d".
            Assert.Equal(new LengthValue(-1.5, LengthUnit.Radian), Parse(new AngleUnitAttribute(name, null), "-1.5rad"));
            Assert.Equal(new LengthValue(90, LengthUnit.None), Parse(new AngleUnitAttribute(name, null), "90"));
            Assert.Null(Parse(new AngleUnitAttribute(name, null), "90d"));
            Assert.Equal(new LengthValue(2, LengthUnit.Millimeter), Parse(new FallbackAttributeHandler(name, null), "2mm"));

            // Comma-separated shadow parts are flattened into one space-separated list. A lone
            // colour is trimmed and accepted.
            Assert.Equal("#f00 2px 3px 1pt 1pt 2pt", Text(Parse(new ShadowAttribute(name, null), "#f00, 2px 3px, 1pt 1pt 2pt")));
            Assert.Equal("#00ff00", Text(Parse(new ShadowAttribute(name, null), " #00ff00 ")));
            // A single length before a comma, or a colour placed after two lengths, makes the
            // whole value rejected.
            Assert.Null(Parse(new ShadowAttribute(name, null), "2px, 3px 4px"));
            Assert.Null(Parse(new ShadowAttribute(name, null), "2px 3px #f00"));
            // The rendered list puts the keywords before the colour, while SourceText keeps the
            // input order. "#ab" is not accepted as a colour.
            ListAttribute emphasis = (ListAttribute)Parse(new ColorListAttribute(name, null), "#abc filled dot");
            Assert.Equal("filled dot #abc", Text(emphasis));
            Assert.Equal("#abc filled dot", emphasis.SourceText);
            Assert.Null(Parse(new ColorListAttribute(name, null), "dot #ab"));

            ParseState state = new ParseState();
            QuotedListAttributeParser quotes = new QuotedListAttributeParser(name, null);
            quotes.Parse((DataSpan)" '\u00ab' \"\u00bb\"", state, null, null);
            Assert.Equal("\u00ab \u00bb", Text(state.Attributes[quotes]));
            Assert.Equal(0x4000, state.Flags);
            Assert.Null(Parse(quotes, "'a' 'b' 'c"));

            // Parts read at a position within a limit; strict parts must end the region.
            DataSpan text = (DataSpan)"force  retain 12pt";
            // "force  retain 12pt" has "force" at 0-4, "retain" at 7-12 and "12pt" at 14-17, with
            // end 18.
            int position = 0, end = text.Length;
            AttributeValue value;
            Assert.True(new ForceAttribute(name, null).Read(text, ref position, ref end, false, state, out value));
            Assert.Equal(new TypedString(1, "force"), value);
            DiscardRetainAttribute retain = new DiscardRetainAttribute(name, null, false, AttributeCategory.Keyword);
            // Strict reading fails because "retain" does not reach the end. The non-strict read
            // succeeds and leaves position at 13, just past "retain".
            Assert.False(retain.Read(text, ref position, ref end, true, state, out value));
            Assert.True(retain.Read(text, ref position, ref end, false, state, out value));
            Assert.Equal(13, position);
            // Limiting the region to 16 leaves only "12" with no unit, so that read fails. The
            // strict read with end 18 then gets 12 pt.
            int cut = 16;
            Assert.False(new DimensionAttribute(name, null).Read(text, ref position, ref cut, false, state, out value));
            Assert.True(new DimensionAttribute(name, null).Read(text, ref position, ref end, true, state, out value));
            Assert.Equal(new LengthValue(12, LengthUnit.Point), value);
            position = 0;
            // "weak" is not the force keyword. The next line uses the overload that returns the
            // value directly, after skipping the leading space.
            Assert.False(new ForceAttribute(name, null).Read((DataSpan)"weak", ref position, ref end, false, state, out value));
            Assert.Equal(new TypedString(4, "circle"), new TextEmphasisStyleAttribute(name, null).Read((DataSpan)" circle", ref position, ref end, state));
        }

        /// <summary>
        /// Fixed line info, so the warning text can be checked exactly.
        /// </summary>
        private class LineInfo : System.Xml.IXmlLineInfo
        {
            public int LineNumber { get { return 3; } }
            public int LinePosition { get { return 7; } }
            public bool HasLineInfo() { return true; }
        }

        /// <summary>
        /// Parses into a fresh state with no reporter, so a rejection would make the dictionary
        /// lookup below throw.
        /// </summary>
        private static void Check(KeywordAttributeBase attribute, string text, int type, int flags)
        {
            ParseState state = new ParseState();
            attribute.Parse((DataSpan)text, state, null, null);
            Assert.Equal(type, state.Attributes[attribute].Type);
            Assert.Equal(flags, state.Flags);
        }

        /// <summary>
        /// TryGetValue leaves value null when the parser stored nothing.
        /// </summary>
        private static AttributeValue Parse(KeywordAttributeBase attribute, string text)
        {
            ParseState state = new ParseState();
            attribute.Parse((DataSpan)text, state, null, new ParseReporter(new Log()));
            AttributeValue value;
            state.Attributes.TryGetValue(attribute, out value);
            return value;
        }

        private static string Text(AttributeValue value)
        {
            TextBuilder builder = new TextBuilder();
            value.ToString(builder);
            return builder.ToString();
        }
    }
}
