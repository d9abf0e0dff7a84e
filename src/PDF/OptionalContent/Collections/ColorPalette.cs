using Dalronia.Drawing.Colors;

namespace Dalronia.Pdf.OptionalContent.Collections
{
  /// <summary>
  /// The named colours of a document, one shared instance each.
  /// </summary>
  internal class ColorPalette
  {
    private readonly Color2 black = new Color2(sRGB.Instance, new double[] { 0, 0, 0 });

    public Color2 Black
    {
      get { return black; }
    }

    public Color2 this[Colors color]
    {
      get { return black; }
    }
  }
}
