using System;
using System.Collections.Generic;
using Dalronia.Mapping;
using Dalronia.Mapping.Instances;
using Dalronia.Mapping;

namespace Dalronia
{
	/// <summary>
	/// Hands out fonts by family and style: the resolvers are asked in the order they were
	/// registered, and a family that none provides falls back to the nearest standard font.
	/// </summary>
	internal class FontSource
	{
		/// <summary>
		/// The standard faces of Helvetica, Times and Courier, each family by style: regular, bold,
		/// italic, bold italic (the FontStyle bits).
		/// </summary>
		private static readonly StandardFontKind[] fallbacks = new StandardFontKind[]
		{
			StandardFontKind.Helvetica, StandardFontKind.HelveticaBold, StandardFontKind.HelveticaOblique, StandardFontKind.HelveticaBoldOblique,
			StandardFontKind.TimesRoman, StandardFontKind.TimesBold, StandardFontKind.TimesItalic, StandardFontKind.TimesBoldItalic,
			StandardFontKind.Courier, StandardFontKind.CourierBold, StandardFontKind.CourierOblique, StandardFontKind.CourierBoldOblique
		};

		private readonly List<FontResolver> resolvers = new List<FontResolver>();

		public void Register(FontResolver resolver)
		{
			resolvers.Add(resolver);
		}

		public FontInstance GetFont(string family, FontStyle style)
		{
			foreach (FontResolver resolver in resolvers)
			{
				FontInstance font = resolver.Resolve(family, style);
				if (font != null)
				{
					return font;
				}
			}
			return StandardFont.Create(GetStandardKind(family ?? "", style), this);
		}

		/// <summary>
		/// Symbol and Dingbats families get those fonts, a Times or Courier family (Times New Roman,
		/// Courier New) that family's face of the style, and any other Helvetica's.
		/// </summary>
		private static StandardFontKind GetStandardKind(string family, FontStyle style)
		{
			if (Names(family, "Symbol"))
			{
				return StandardFontKind.Symbol;
			}
			if (Names(family, "Dingbats"))
			{
				return StandardFontKind.ZapfDingbats;
			}
			int row = Names(family, "Times") ? 4 : Names(family, "Courier") ? 8 : 0;
			return fallbacks[row + ((int)style & 3)];
		}

		private static bool Names(string family, string word)
		{
			return family.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0;
		}
	}
}
