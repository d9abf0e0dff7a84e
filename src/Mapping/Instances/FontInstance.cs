namespace Dalronia.Mapping.Instances
{
	/// <summary>
	/// A font as a font source hands it out: the face's names and style, where it came from
	/// (origin 0 the storage, 1 the system, 2 built in), its data and the font read from it.
	/// </summary>
	internal class FontInstance
	{
		internal readonly FontSource source;
		internal string faceName;
		internal FontStyle style;
		internal double size;
		internal int weight;
		internal byte[] data;
		internal bool isStandard;
		internal Font font;
		internal int origin;
		internal WidthAdjustmentList generic;
		internal FontFlagSet attributes;
		internal PairMap features;

		public FontInstance(FontSource source)
		{
			this.source = source;
		}
	}
}
