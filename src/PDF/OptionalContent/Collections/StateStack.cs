namespace Dalronia.Pdf.OptionalContent.Collections
{
  /// <summary>
  /// The files embedded in a document.
  /// </summary>
  internal class StateStack
  {
  }
}
