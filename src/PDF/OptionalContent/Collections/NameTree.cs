using System;
using Dalronia.Drawing;
using Dalronia.Drawing.Destinations;
using Dalronia.Drawing.Jumps;
using Dalronia.Export.Svg;
using Dalronia.Imaging.Metafiles;

namespace Dalronia.Pdf.OptionalContent.Collections
{
  /// <summary>
  /// Turns link targets into jumps: a "#name" reference inside a document goes to that document's
  /// named destination, which is made on first use and kept in the context's destinations.
  /// </summary>
  internal class NameTree
  {
    private readonly RenderContext context;

    public NameTree(RenderContext context)
    {
      this.context = context;
    }

    /// <summary>
    /// An external or non-fragment reference becomes a URI jump, resolved against baseUri when
    /// one is given.
    /// </summary>
    public JumpNodeBase ResolveUri(string uri, FormattedResult host, bool external, string baseUri)
    {
      if (!external && uri.StartsWith("#", StringComparison.Ordinal))
      {
        TagLayout target = new TagLayout(host, new Tag(0, uri.Substring(1)));
        int index = context.NamedDestinations.Destinations.IndexOf(target);
        if (index == -1)
          context.NamedDestinations.Destinations.Add(target);
        else
          target = context.NamedDestinations.Destinations[index];
        return new GotoPair(target, host);
      }
      return new UriAction(baseUri == null ? uri : new Uri(new Uri(baseUri), uri).ToString());
    }
  }
}
