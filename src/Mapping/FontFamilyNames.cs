namespace Dalronia.Mapping
{
	/// <summary>
	/// The kind of a font's data.
	/// </summary>
	internal enum FontFamilyNames
	{
		/// <summary>One of the built-in standard PDF fonts.</summary>
		Standard,
		TrueType,
		/// <summary>One font of a collection, whose program is its parent's.</summary>
		CollectionFont
	}
}
