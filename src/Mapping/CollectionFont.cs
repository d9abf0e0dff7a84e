using System.Collections.Generic;
using System.Drawing;
using Dalronia.Drawing;
using Dalronia.Mapping.Instances;

namespace Dalronia.Mapping
{
	/// <summary>
	/// A face drawn through another font: the parent's glyphs under a matrix (a slant for a
	/// synthetic italic, say), stroked with a width above 0 (a synthetic bold). Everything but
	/// the drawing comes from the parent.
	/// </summary>
	internal class CollectionFont : Font
	{
		private readonly Font parent;
		private readonly AffineTransform matrix;
		private readonly double strokeWidth;

		public CollectionFont(Font parent, AffineTransform matrix, double strokeWidth) : base(null)
		{
			this.parent = parent;
			this.matrix = matrix;
			this.strokeWidth = strokeWidth;
			family = FontFamilyNames.Collection;
			fontName = parent.FontName;
		}

		public Font Parent
		{
			get { return parent; }
		}

		public double StrokeWidth
		{
			get { return strokeWidth; }
		}

		public AffineTransform GetMatrix()
		{
			return matrix;
		}

		public override void Close()
		{
			parent.Close();
		}

		internal override void WriteSubset(List<int> glyphs, FontSaveOptions options)
		{
			parent.WriteSubset(glyphs, options);
		}

		public override Encoding Encoding
		{
			get { return parent.Encoding; }
		}

		public override GlyphMap Glyphs
		{
			get { return parent.Glyphs; }
		}

		public override IFontDescriptor Descriptor
		{
			get { return parent.Descriptor; }
		}

		public override int Ascent
		{
			get { return parent.Ascent; }
		}

		public override int Descent
		{
			get { return parent.Descent; }
		}

		public override int CapHeight
		{
			get { return parent.CapHeight; }
		}

		public override int XHeight
		{
			get { return parent.XHeight; }
		}

		public override int Width(int glyph)
		{
			return parent.Width(glyph);
		}

		public override Rectangle BBox(int glyph)
		{
			return parent.BBox(glyph);
		}

		public override Font Clone()
		{
			return new CollectionFont(parent.Clone(), matrix, strokeWidth);
		}
	}
}
