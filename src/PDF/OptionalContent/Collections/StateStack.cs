namespace Dalronia.Pdf.OptionalContent.Collections
{
  /// <summary>
  /// The files embedded in a document.
  /// </summary>
  internal class StateStack
  {
    private readonly System.Collections.Generic.List<Dalronia.PDF.EmbeddedFile> items = new System.Collections.Generic.List<Dalronia.PDF.EmbeddedFile>();

    public System.Collections.Generic.List<Dalronia.PDF.EmbeddedFile> Items
    {
      get { return items; }
    }
  }
}
