using System.Collections;
using System.Collections.Generic;
using Dalronia.Export.Svg;

namespace Dalronia.Pdf.OptionalContent.Collections
{
  /// <summary>
  /// The reusable forms of a document.
  /// </summary>
  internal class FormCollection : IEnumerable<StatefulGraphics>
  {
    private readonly RenderContext context;
    private readonly List<StatefulGraphics> forms = new List<StatefulGraphics>();

    public FormCollection(RenderContext context)
    {
      this.context = context;
    }

    /// <summary>
    /// Without bounds the form starts empty and takes the bounds of what is drawn on it.
    /// </summary>
    public StatefulGraphics Add(BoundingBox bounds)
    {
      StatefulGraphics form = new StatefulGraphics(context, bounds ?? BoundingBox.Empty(), context.CreateDefaultGraphicsState());
      forms.Add(form);
      return form;
    }

    public IEnumerator<StatefulGraphics> GetEnumerator()
    {
      return forms.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
