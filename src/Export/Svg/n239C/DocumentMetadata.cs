namespace Dalronia.Export.Svg.n239C
{
    /// <summary>
    /// The document information a writer records with the output.
    /// </summary>
    internal class DocumentMetadata
    {
    }
}
