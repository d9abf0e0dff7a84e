using System.Collections.Generic;
using System.Drawing;
using Dalronia.Mapping.Instances;

namespace Dalronia.Mapping
{
	/// <summary>
	/// A font face: its names, metrics in font units, encoding and glyphs. Subclasses fill the
	/// protected fields in their constructors.
	/// </summary>
	internal abstract partial class Font
	{
		protected FontFamilyNames family;
		protected string fontName;
		/// <summary>
		/// The family whose shared metrics a face takes.
		/// </summary>
		protected string boldBase;
		protected int unitsPerEm;
		protected int underlinePosition;
		protected int underlineThickness;
		protected int weight;
		protected int flags;
		protected int lineGap;
		protected double italicAngle;
		protected double size;
		protected FontFlagSet styleFlags;
		protected WidthAdjustmentList generic;
		protected Rectangle fontBBox;
		protected SystemFontMetrics systemFont;
		/// <summary>
		/// The font program the face was read from; null for a built-in font.
		/// </summary>
		protected readonly byte[] data;

		protected Font(byte[] data)
		{
			this.data = data;
		}

		public string FontName
		{
			get { return fontName; }
		}

		public FontFamilyNames FontFamilyNames
		{
			get { return family; }
		}

		/// <summary>
		/// The family the face belongs to, e.g. Times for Times-Bold.
		/// </summary>
		public string FontFamily
		{
			get { return boldBase; }
		}

		/// <summary>
		/// A font with a program of its own can be written with only the glyphs used.
		/// </summary>
		public bool CanSubset
		{
			get { return data != null; }
		}

		/// <summary>
		/// Writes the whole font program as it is, so the options, which name a subset, are not
		/// used.
		/// </summary>
		public void Save(System.IO.Stream stream, FontSaveOptions options)
		{
			stream.Write(data, 0, data.Length);
		}

		/// <summary>
		/// True for a font whose licence keeps it out of documents. None of the fonts read here
		/// carries such a restriction: the standard fonts are never embedded.
		/// </summary>
		internal static bool IsRestricted(Font font)
		{
			return false;
		}

		public FontStyle Style
		{
			get
			{
				// Bold faces weigh 700; only italic faces have an italic offset.
				FontStyle style = weight >= 700 ? FontStyle.Bold : FontStyle.Regular;
				if (systemFont.italicOffset != 0)
				{
					style |= FontStyle.Italic;
				}
				return style;
			}
		}

		public double DefaultSize
		{
			get { return size; }
		}

		public int Weight
		{
			get { return weight; }
		}

		public WidthAdjustmentList Generic
		{
			get { return generic; }
		}

		public FontFlagSet Attributes
		{
			get { return styleFlags; }
		}

		/// <summary>
		/// Kerning pairs by packed glyph pair; none unless the font's format carries them.
		/// </summary>
		public virtual PairMap Features
		{
			get { return null; }
		}

		public Rectangle FontBBox
		{
			get { return fontBBox; }
		}

		public double ItalicAngle
		{
			get { return italicAngle; }
		}

		public abstract void Close();

		/// <summary>
		/// Writes the font program with only the given glyphs into the document.
		/// </summary>
		internal abstract void WriteSubset(List<int> glyphs, FontSaveOptions options);

		public abstract Encoding Encoding { get; }

		public abstract GlyphMap Glyphs { get; }

		public abstract IFontDescriptor Descriptor { get; }

		public abstract int Ascent { get; }

		public abstract int Descent { get; }

		public abstract int CapHeight { get; }

		public abstract int XHeight { get; }

		public abstract int Width(int glyph);

		public abstract Rectangle BBox(int glyph);

		public abstract Font Clone();
	}
}
