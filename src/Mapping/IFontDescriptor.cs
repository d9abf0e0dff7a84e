using System.Drawing;

namespace Dalronia.Mapping
{
	/// <summary>
	/// The entries of a font's PDF font descriptor.
	/// </summary>
	internal interface IFontDescriptor
	{
		string FontName { get; }
		Rectangle FontBBox { get; }
		double ItalicAngle { get; }
		int Ascent { get; }
		int Descent { get; }
		int CapHeight { get; }
	}
}
