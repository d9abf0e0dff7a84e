/*
 * A plain list exposed as is, so callers search it and add to it directly; the constructor takes
 * the context but keeps nothing from it.
 */
using System.Collections.Generic;
using Dalronia.Drawing.Destinations;
using Dalronia.Export.Svg;

namespace Dalronia.Pdf.OptionalContent.Collections
{
  /// <summary>
  /// The named destinations of a document.
  /// </summary>
  internal class OutlineCollection
  {
    private readonly List<TagLayout> destinations = new List<TagLayout>();

    public OutlineCollection(RenderContext context)
    {
    }

    public List<TagLayout> Destinations
    {
      get { return destinations; }
    }
  }
}
