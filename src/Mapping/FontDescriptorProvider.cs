using System.Drawing;

namespace Dalronia.Mapping
{
	/// <summary>
	/// The font descriptor of a font, read from the font's own metrics.
	/// </summary>
	internal class FontDescriptorProvider : IFontDescriptor
	{
		private readonly Font font;

		public FontDescriptorProvider(Font font)
		{
			this.font = font;
		}

		public string FontName { get { return font.FontName; } }
		public Rectangle FontBBox { get { return font.FontBBox; } }
		public double ItalicAngle { get { return font.ItalicAngle; } }
		public int Ascent { get { return font.Ascent; } }
		public int Descent { get { return font.Descent; } }
		public int CapHeight { get { return font.CapHeight; } }
	}
}
