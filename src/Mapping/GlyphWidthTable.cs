using System.Drawing;
using System.Globalization;
using System.IO;

namespace Dalronia.Mapping
{
	/// <summary>
	/// Advance widths of the standard fonts' glyphs, read with their boxes from the embedded
	/// StandardFonts.txt: per font a line with its name, then a line per glyph with its code, width
	/// and box (llx lly urx ury), in StandardFontKind order.
	/// </summary>
	internal static class GlyphWidthTable
	{
		private const int FontCount = (int)StandardFontKind.ZapfDingbats + 1;

		internal static readonly int[][] widths = new int[FontCount][];
		internal static readonly Rectangle[][] boxes = new Rectangle[FontCount][];

		static GlyphWidthTable()
		{
			using (Stream stream = typeof(GlyphWidthTable).Assembly.GetManifestResourceStream("StandardFonts.txt"))
			using (StreamReader reader = new StreamReader(stream))
			{
				int font = -1;
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (line.Length == 0 || line[0] == '#')
					{
						continue;
					}
					if (!char.IsDigit(line[0]))
					{
						font++;
						widths[font] = new int[256];
						boxes[font] = new Rectangle[256];
						continue;
					}
					string[] f = line.Split(' ');
					int code = int.Parse(f[0], CultureInfo.InvariantCulture);
					widths[font][code] = int.Parse(f[1], CultureInfo.InvariantCulture);
					boxes[font][code] = Rectangle.FromLTRB(int.Parse(f[2], CultureInfo.InvariantCulture), int.Parse(f[3], CultureInfo.InvariantCulture),
						int.Parse(f[4], CultureInfo.InvariantCulture), int.Parse(f[5], CultureInfo.InvariantCulture));
				}
			}
		}

		/// <summary>
		/// The width of a glyph (a code of the font's encoding); 0 for a code the font lacks.
		/// </summary>
		public static int GetWidth(StandardFontKind kind, int glyph)
		{
			return glyph >= 0 && glyph < 256 ? widths[(int)kind][glyph] : 0;
		}
	}
}
