namespace Dalronia.Mapping
{
	/// <summary>
	/// The metrics a font reports to the operating system's font tables, in font units.
	/// </summary>
	internal struct SystemFontMetrics
	{
		public int lineGap;
		public int italicOffset;
		public int winWeight;
		public int winWeightDescent;
		public int preferredFamilyFontWeight;
		public int preferredSubfamilyFontWeight;
		public int minFamilyFontWeight;
		public int maxFamilyFontWeight;
	}
}
