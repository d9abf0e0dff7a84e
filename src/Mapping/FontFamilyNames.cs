namespace Dalronia.Mapping
{
	/// <summary>
	/// The kind of a font's data.
	/// </summary>
	internal enum FontFamilyNames
	{
		/// <summary>One of the built-in standard PDF fonts.</summary>
		Standard
	}
}
