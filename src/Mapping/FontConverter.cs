using System;

namespace Dalronia.Mapping
{
	/// <summary>
	/// Gives a font's program in a form GDI+ loads. A Type 1 program is handed on as it is: FreeType,
	/// which libgdiplus loads fonts with, reads Type 1 itself.
	/// </summary>
	internal static class FontConverter
	{
		/// <summary>
		/// A built-in font has no program to convert and throws NotSupportedException.
		/// </summary>
		public static FontFile Convert(Font font)
		{
			FontFile program = font.Source;
			if (program == null)
				throw new NotSupportedException("The font " + font.FontName + " has no program.");
			return program;
		}
	}
}
