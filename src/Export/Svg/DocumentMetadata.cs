namespace Dalronia.Export.Svg
{
    /// <summary>
    /// The document information a writer records with the output.
    /// </summary>
    internal class DocumentMetadata
    {
        public string Author { get; set; }

        public string Subject { get; set; }

        public string Keywords { get; set; }
    }
}
