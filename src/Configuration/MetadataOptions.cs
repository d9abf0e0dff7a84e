namespace Dalronia.Configuration
{
    /// <summary>
    /// Document information for the output, used when Enabled; unset texts are empty.
    /// </summary>
    internal class MetadataOptions
    {
        public bool Enabled { get; set; }

        public string Title { get; set; } = string.Empty;

        public string Author { get; set; } = string.Empty;

        public string Subject { get; set; } = string.Empty;

        public string Keywords { get; set; } = string.Empty;
    }
}
