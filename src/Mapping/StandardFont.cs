/*
 * Builds the metrics of one of fourteen standard fonts from its kind alone. The constructor sets
 * shared defaults, the switch overrides them per kind, and InitFontWeight then fills in weight and
 * system-font values, replacing the metrics for some families. Widths, bounds, glyph palettes and
 * encoding are looked up by the same kind, and Create wraps a new font in a FontInstance.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Dalronia.Mapping.Instances;

namespace Dalronia.Mapping
{
	/// <summary>
	/// Class to encapsulate the internal standard PDF Core 14 fonts.
	/// </summary>
	internal partial class StandardFont : Font
	{
		#region Private fields

		/// <summary>
		/// boldBase holds one of these five names, and InitFontWeight switches on it by string
		/// value, so ZapfDingbats is grouped by "ITC Zapf Dingbats" even though its fontName is
		/// "ZapfDingbats".
		/// </summary>
		private const String Courier = "Courier";
		private const String Helvetica = "Helvetica";
		private const String Symbol = "Symbol";
		private const String Times = "Times";
		private const String ZapfDingbats = "ITC Zapf Dingbats";

		/// <summary>
		/// Kept so that Encoding, Glyphs, Width, BBox and Clone can look up their data by kind.
		/// </summary>
		private StandardFontKind m_type;
		private int ascent;
		private int descent;
		private int xHeight;
		private int capHeight;
		/// <summary>
		/// descriptor and encoding stay null until first requested, and are then cached for the
		/// life of this instance.
		/// </summary>
		private FontDescriptorProvider descriptor;
		private StandardEncoding encoding;
		private bool isItalic;
		private bool isBold;

		#endregion Private fields

		#region Constructors

		/// <summary>
		/// Initializes a new instance of <see cref="StandardFont"/> class.
		/// </summary>
		/// <param name="type">Core type.</param>
		internal StandardFont(StandardFontKind type) : base(null)
		{
			m_type = type;
			// Defaults shared by every kind, on a 1000-unit em; the switch below overrides some of
			// them per kind.
			family = FontFamilyNames.Standard;
			unitsPerEm = 1000;
			underlinePosition = -100;
			underlineThickness = 50;
			// InitFontWeight later replaces this with 700 for bold kinds and 400 for the rest.
			weight = 400;
			italicAngle = 0.0;
			size = 100.0;
			flags = 315;
			styleFlags = new FontFlagSet(false, false);
			lineGap = 150;
			generic = new WidthAdjustmentList();

			switch (type)
			{
				#region Courier

				// The Courier kinds set no metrics here; InitFontWeight supplies them in its
				// Courier branch.
				case StandardFontKind.Courier:

					fontName = Courier;

					fontBBox = new Rectangle(-23, -250, 738, 1055);
					boldBase = Courier;

					break;

				case StandardFontKind.CourierBold:
					fontName = "Courier-Bold";
					isBold = true;
					fontBBox = new Rectangle(-113, -250, 862, 1051);
					boldBase = Courier;

					break;

				case StandardFontKind.CourierBoldOblique:
					fontName = "Courier-BoldOblique";
					isBold = true;
					isItalic = true;
					fontBBox = new Rectangle(-57, -250, 926, 1051);
					boldBase = Courier;
					generic.Add(GlyphNames.Light, 50);
					generic.Add(GlyphNames.Medium, 30);

					break;

				case StandardFontKind.CourierOblique:
					fontName = "Courier-Oblique";
					isItalic = true;
					fontBBox = new Rectangle(-27, -250, 876, 1051);
					boldBase = Courier;
					generic.Add(GlyphNames.Light, 50);
					generic.Add(GlyphNames.Medium, 30);

					break;

				#endregion

				#region Helvetica

				// The Helvetica kinds also leave ascent, descent, xHeight and capHeight to
				// InitFontWeight, which sets the same values for all four.
				case StandardFontKind.Helvetica:
					fontName = Helvetica;

					fontBBox = new Rectangle(-166, -225, 1166, 1156);
					boldBase = Helvetica;
					
					generic.Add(GlyphNames.Normal);

					break;

				case StandardFontKind.HelveticaBold:
					fontName = "Helvetica-Bold";
					isBold = true;
					fontBBox = new Rectangle(-170, -228, 1173, 1190);
					boldBase = Helvetica;

					generic.Add(GlyphNames.Normal);

					break;

				case StandardFontKind.HelveticaBoldOblique:
					fontName = "Helvetica-BoldOblique";
					isBold = true;
					isItalic = true;
					fontBBox = new Rectangle(-174, -228, 1288, 1190);
					boldBase = Helvetica;

					generic.Add(GlyphNames.Normal);
					generic.Add(GlyphNames.Medium, 50);
					generic.Add(GlyphNames.Light, 50);

					break;

				case StandardFontKind.HelveticaOblique:
					fontName = "Helvetica-Oblique";
					isItalic = true;
					fontBBox = new Rectangle(-170, -225, 1286, 1156);
					boldBase = Helvetica;

					generic.Add(GlyphNames.Normal);
					generic.Add(GlyphNames.Medium, 50);
					generic.Add(GlyphNames.Light, 50);

					break;

				#endregion

				#region Symbol

				// Symbol and ZapfDingbats set their own metrics and flags here and keep them,
				// because InitFontWeight's shared branch for these and Times changes none of these
				// fields.
				case StandardFontKind.Symbol:
					fontName = Symbol;
					fontBBox = new Rectangle(-180, -293, 1270, 1303);

					xHeight = 500;
					capHeight = 700;
					ascent = 1010;
					descent = -293;
					boldBase = Symbol;
					flags = 191;

					break;

				#endregion

				#region Times

				// There is no plain Times kind. All four Times cases set their metrics here, and
				// only the italic ones set italicAngle to -12, while the oblique Courier and
				// Helvetica kinds keep 0.
				case StandardFontKind.TimesBold:
					fontName = "Times-Bold";
					isBold = true;
					fontBBox = new Rectangle(-168, -218, 1168, 1153);
					xHeight = 461;
					capHeight = 676;
					ascent = 683;
					descent = -217;
					boldBase = Times;
					generic.Add(GlyphNames.Regular);

					break;

				case StandardFontKind.TimesBoldItalic:
					fontName = "Times-BoldItalic";
					isBold = true;
					isItalic = true;
					fontBBox = new Rectangle(-200, -218, 1196, 1139);
					xHeight = 462;
					capHeight = 669;
					ascent = 683;
					descent = -217;
					italicAngle = -12;
					boldBase = Times;

					generic.Add(GlyphNames.Regular);
					generic.Add(GlyphNames.Light);
					generic.Add(GlyphNames.Medium, 30);

					break;

				case StandardFontKind.TimesItalic:
					fontName = "Times-Italic";
					isItalic = true;
					fontBBox = new Rectangle(-169, -217, 1179, 1100);
					xHeight = 441;
					capHeight = 653;
					ascent = 683;
					descent = -217;
					italicAngle = -12;
					boldBase = Times;

					generic.Add(GlyphNames.Regular);
					generic.Add(GlyphNames.Light);
					generic.Add(GlyphNames.Medium, 30);

					break;

				case StandardFontKind.TimesRoman:
					fontName = "Times-Roman";
					fontBBox = new Rectangle(-168, -218, 1168, 1116);
					xHeight = 450;
					capHeight = 662;
					ascent = 683;
					descent = -217;
					boldBase = Times;

					generic.Add(GlyphNames.Regular);

					break;

				#endregion

				#region Zapf Dingbats

				case StandardFontKind.ZapfDingbats:
					fontName = "ZapfDingbats";
					fontBBox = new Rectangle(-1, -143, 982, 963);
					xHeight = 450;
					capHeight = 700;
					ascent = 820;
					descent = -143;
					boldBase = ZapfDingbats;
					flags = 203;

					break;

				#endregion
			}

			// This must run after the switch, because it reads boldBase, isBold and isItalic as
			// set there.
			InitFontWeight();
		}

		#endregion Constructors

		#region Internal properties

		/// <summary>
		/// Gets the font type.
		/// </summary>
		internal StandardFontKind Kind
		{
			get {return m_type;}
		}

		#endregion Internal properties

		#region Private functions

		/// <summary>
		/// Initializes a font weight data of the font.
		/// </summary>
		private void InitFontWeight()
		{
			// Example: CourierBold has isBold true, so its weight becomes 700, while Courier gets
			// 400.
			weight = isBold?700:400;

			switch (boldBase)
			{
				// italicOffset and preferredSubfamilyFontWeight are set here only for the italic
				// kinds.
				case Times:
				case Symbol:
				case ZapfDingbats:

					systemFont.lineGap = 143;
					systemFont.preferredFamilyFontWeight = 453;
					if (isItalic)
					{
						systemFont.italicOffset = 22;
						systemFont.preferredSubfamilyFontWeight = 37;
					}

					break;

				case Helvetica:
					
					xHeight = 523;
					capHeight = 718;
					ascent = 718;
					descent = -207;
					systemFont.lineGap = 138;
					systemFont.preferredFamilyFontWeight = 477;
					if (isItalic)
					{
						systemFont.italicOffset = 15;
						systemFont.preferredSubfamilyFontWeight = 44;
					}

					break;

				// Every Courier kind gains a Book entry on top of any entries the switch added and
				// gets new underline values; the bold kinds then raise xHeight from 426 to 439.
				case Courier:

					generic.Add(GlyphNames.Book);
					underlinePosition = -224;
					underlineThickness = 52;
					xHeight = 426;
					capHeight = 562;
					ascent = 629;
					descent = -157;
					systemFont.lineGap = 139;
					systemFont.preferredFamilyFontWeight = 422;
					if (isBold) xHeight = 439;
					if (isItalic)
					{
						systemFont.italicOffset = 15;
						systemFont.preferredSubfamilyFontWeight = 39;
					}

					break;
			}

			// Applied to every kind after the branch, including a kind whose boldBase matches none
			// of the cases.
			systemFont.maxFamilyFontWeight = systemFont.winWeight = 700;
			systemFont.minFamilyFontWeight = systemFont.winWeightDescent = 650;
		}

		#endregion Private functions

		#region Font members

		/// <summary>
		/// Creates a font instance for the specified standard font.
		/// </summary>
		/// <param name="type">Core type.</param>
		/// <param name="source">The font source.</param>
		/// <returns>The font instance.</returns>
		internal static FontInstance Create(StandardFontKind type, FontSource source)
		{
			// A new StandardFont is built on each call, and its values are copied into the
			// returned instance.
			StandardFont font = new StandardFont(type);

			// data stays null and isStandard is set, so the instance refers to the StandardFont
			// object through font instead of carrying font data.
			return new FontInstance(source)
			{
				faceName = font.FontName,
				style = font.Style,
				size = font.DefaultSize,
				weight = font.Weight,
				data = null,
				isStandard = true,
				font = font,
				origin = 2,
				generic = font.Generic,
				attributes = font.Attributes,
				features = font.Features
			};
		}

		public override void Close()
		{
		}

		internal override void WriteSubset(List<int> glyphs, FontSaveOptions options)
		{
		}

		public override Encoding Encoding
		{
			get
			{
				// Created from the kind on first access and reused afterwards.
				if (encoding == null)
				{
					encoding = new StandardEncoding(m_type);
				}

				return encoding;
			}
		}

		public override GlyphMap Glyphs
		{
			// Not cached: the registry is asked on every access.
			get {return PaletteRegistry.GetPalette(m_type);}
		}

		public override IFontDescriptor Descriptor
		{
			get
			{
				if (descriptor == null)
				{
					descriptor = new FontDescriptorProvider(this);
				}

				return descriptor;
			}
		}

		public override int Ascent
		{
			get {return ascent;}
		}

		public override int Descent
		{
			get {return descent;}
		}

		/// <summary>
		/// Looks the glyph index up in a table keyed by kind; this class holds no per-glyph data.
		/// </summary>
		public override int Width(int glyph)
		{
			return GlyphWidthTable.GetWidth(m_type, glyph);
		}

		public override Rectangle BBox(int glyph)
		{
			return GlyphBounds.GetBounds(m_type, glyph);
		}

		public override int CapHeight
		{
			get {return capHeight;}
		}

		public override int XHeight
		{
			get {return xHeight;}
		}

		public override Font Clone()
		{
			// Only the kind is carried over and the constructor rebuilds every metric, so values
			// changed on this instance after construction are not copied.
			return new StandardFont(m_type);
		}

		#endregion Font members
	}
}
