using System.Collections;
using System.Collections.Generic;
using Dalronia.Drawing;
using Dalronia.Export.Svg;

namespace Dalronia.Pdf.OptionalContent.Collections
{
  /// <summary>
  /// The layers of one page or form, made on first use and enumerated in key order, which is
  /// the order they are drawn in.
  /// </summary>
  internal class FormObjectCollection : IEnumerable<FormObject>
  {
    private readonly StatefulGraphics owner;
    private readonly SortedList<Zoom2, FormObject> items = new SortedList<Zoom2, FormObject>();

    public FormObjectCollection(StatefulGraphics owner)
    {
      this.owner = owner;
    }

    public FormObject this[Zoom2 key]
    {
      get
      {
        FormObject item;
        if (!items.TryGetValue(key, out item))
        {
          item = new FormObject(owner, key);
          items.Add(key, item);
        }
        return item;
      }
    }

    public IEnumerator<FormObject> GetEnumerator()
    {
      return items.Values.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }
  }
}
