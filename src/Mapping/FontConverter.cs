using System;

namespace Dalronia.Mapping
{
	/// <summary>
	/// Gives a font whose program GDI+ loads. A Type 1 program is handed on as it is: FreeType,
	/// which libgdiplus loads fonts with, reads Type 1 itself.
	/// </summary>
	internal static class FontConverter
	{
		/// <summary>
		/// A font without a program of its own (a built-in font) has nothing to convert and throws
		/// NotSupportedException.
		/// </summary>
		public static Font Convert(Font font)
		{
			if (!font.CanSubset)
				throw new NotSupportedException("The font " + font.FontName + " has no program.");
			return font;
		}
	}
}
