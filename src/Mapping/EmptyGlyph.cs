namespace Dalronia.Mapping
{
	/// <summary>
	/// A glyph without an outline, such as a space.
	/// </summary>
	internal class EmptyGlyph : CompiledGlyph
	{
	}
}
