using System.Collections;
using System.Collections.Generic;
using Dalronia.Export.Svg;

namespace Dalronia.Pdf.OptionalContent.Collections
{
  /// <summary>
  /// The pages of a document in order.
  /// </summary>
  internal class PageCollection : IEnumerable<Page>
  {
    private readonly RenderContext context;
    private readonly List<Page> pages = new List<Page>();

    public PageCollection(RenderContext context)
    {
      this.context = context;
    }

    public int Count
    {
      get { return pages.Count; }
    }

    public Page this[int index]
    {
      get { return pages[index]; }
    }

    /// <summary>
    /// Adds a page with the default graphics state; its index is its place in the document, from 0.
    /// </summary>
    public Page Add(BoundingBox bounds)
    {
      Page page = new Page(context, bounds, context.CreateDefaultGraphicsState(), pages.Count);
      pages.Add(page);
      return page;
    }

    public IEnumerator<Page> GetEnumerator()
    {
      return pages.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
