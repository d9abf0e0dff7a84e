namespace Dalronia.Mapping
{
	/// <summary>
	/// The line styles a face draws with its text.
	/// </summary>
	internal class FontFlagSet
	{
		public readonly bool Underline;
		public readonly bool Strikeout;

		public FontFlagSet(bool underline, bool strikeout)
		{
			Underline = underline;
			Strikeout = strikeout;
		}
	}
}
