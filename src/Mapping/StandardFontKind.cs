namespace Dalronia.Mapping
{
	/// <summary>
	/// The 14 standard PDF fonts, then the other symbol fonts that have a built-in glyph map. The
	/// metrics data lists the standard fonts in this order.
	/// </summary>
	internal enum StandardFontKind
	{
		Courier,
		CourierBold,
		CourierBoldOblique,
		CourierOblique,
		Helvetica,
		HelveticaBold,
		HelveticaBoldOblique,
		HelveticaOblique,
		Symbol,
		TimesBold,
		TimesBoldItalic,
		TimesItalic,
		TimesRoman,
		ZapfDingbats,
		SymbolAlt,
		DingbatsAlt,
		Wingdings,
		Webdings,
		Marlett,
		ReferenceSpecialty
	}
}
