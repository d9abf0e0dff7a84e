namespace Dalronia.Mapping
{
	/// <summary>
	/// Weight names that a face also answers to besides its own.
	/// </summary>
	internal enum GlyphNames
	{
		Light,
		Medium,
		Normal,
		Regular,
		Book
	}
}
