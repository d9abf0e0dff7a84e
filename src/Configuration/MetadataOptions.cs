namespace Dalronia.Configuration
{
    /// <summary>
    /// Document information for the output, used when Enabled.
    /// </summary>
    internal class MetadataOptions
    {
        public bool Enabled { get; set; }

        public string Title { get; set; }

        public string Author { get; set; }

        public string Subject { get; set; }

        public string Keywords { get; set; }
    }
}
