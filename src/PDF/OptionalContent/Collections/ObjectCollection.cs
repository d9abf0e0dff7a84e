using System.Collections.Generic;
using Dalronia.Drawing.Destinations;
using Dalronia.Export.Svg;

namespace Dalronia.Pdf.OptionalContent.Collections
{
  /// <summary>
  /// Outline (bookmark) entries in order; each entry holds its children in another collection.
  /// </summary>
  internal class ObjectCollection
  {
    private readonly List<LegendEntry> items = new List<LegendEntry>();

    public ObjectCollection(RenderContext context)
    {
    }

    public List<LegendEntry> Items
    {
      get { return items; }
    }
  }
}
