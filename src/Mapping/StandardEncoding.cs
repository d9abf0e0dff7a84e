using System;
using Dalronia.Mapping.Instances;

namespace Dalronia.Mapping
{
	/// <summary>
	/// The encoding of a standard font, whose glyphs are its one-byte codes: WinAnsiEncoding for the
	/// text fonts, and for Symbol and ZapfDingbats their built-in codes, which their glyph maps give
	/// for each character.
	/// </summary>
	internal class StandardEncoding : Encoding
	{
		/// <summary>
		/// The characters of WinAnsi codes 128 to 159; 0 where a code has none. The other codes from
		/// 32 to 255 (but 127) are the characters of the same number.
		/// </summary>
		private static readonly int[] winAnsiHigh = new int[]
		{
			0x20AC, 0, 0x201A, 0x0192, 0x201E, 0x2026, 0x2020, 0x2021, 0x02C6, 0x2030, 0x0160, 0x2039, 0x0152, 0, 0x017D, 0,
			0, 0x2018, 0x2019, 0x201C, 0x201D, 0x2022, 0x2013, 0x2014, 0x02DC, 0x2122, 0x0161, 0x203A, 0x0153, 0, 0x017E, 0x0178
		};

		private readonly GlyphMap symbols;

		public StandardEncoding(StandardFontKind kind)
		{
			if (kind == StandardFontKind.Symbol || kind == StandardFontKind.ZapfDingbats)
			{
				symbols = PaletteRegistry.GetPalette(kind);
			}
		}

		private static bool IsLatin(int code)
		{
			return (code >= 32 && code < 127) || (code >= 160 && code < 256);
		}

		public override int GetCharCode(int glyph)
		{
			if (symbols != null)
			{
				return symbols.GetCharCode(glyph);
			}
			if (glyph >= 128 && glyph < 160 && winAnsiHigh[glyph - 128] != 0)
			{
				return winAnsiHigh[glyph - 128];
			}
			return IsLatin(glyph) ? glyph : -1;
		}

		public override int GetGlyph(int charCode)
		{
			if (symbols != null)
			{
				return symbols.GetGlyph(charCode);
			}
			if (IsLatin(charCode))
			{
				return charCode;
			}
			int index = charCode == 0 ? -1 : Array.IndexOf(winAnsiHigh, charCode);
			return index < 0 ? -1 : 128 + index;
		}
	}
}
