using Dalronia.PDF;

namespace Dalronia.Mapping
{
	internal partial class StandardFont : FontResource
	{
		/// <summary>
		/// Standard fonts of one kind are alike, so text in one face shares one PDF font.
		/// </summary>
		public override bool Equals(object obj)
		{
			StandardFont other = obj as StandardFont;
			return other != null && other.Kind == this.Kind;
		}

		public override int GetHashCode()
		{
			return (int)this.Kind;
		}

		/// <summary>
		/// A standard font is named, not embedded: its glyph codes are WinAnsi codes, except in
		/// Symbol and ZapfDingbats, which keep their built-in encodings.
		/// </summary>
		void FontResource.Save(PdfObjectWriter writer)
		{
			writer.BeginObject(this);
			writer.BeginDictionary();
			writer.Dictionary.AddName("/Type", "/Font");
			writer.Dictionary.AddName("/Subtype", "/Type1");
			writer.Dictionary.AddName("/BaseFont", "/" + this.FontName);
			if (this.Kind != StandardFontKind.Symbol && this.Kind != StandardFontKind.ZapfDingbats)
				writer.Dictionary.AddName("/Encoding", "/WinAnsiEncoding");
			writer.Dictionary.Close();
			writer.EndObject();
		}
	}
}
