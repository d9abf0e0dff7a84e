namespace Dalronia.Mapping
{
	/// <summary>
	/// The kind of a font's data.
	/// </summary>
	internal enum FontFamilyNames
	{
		/// <summary>One of the built-in standard PDF fonts.</summary>
		Standard,
		Type1,
		Type1C,
		Type3,
		TrueType,
		/// <summary>A face drawn through another (CollectionFont), whose kind is its parent's.</summary>
		Collection
	}
}
