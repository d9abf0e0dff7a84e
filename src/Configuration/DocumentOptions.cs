namespace Dalronia.Configuration
{
    /// <summary>
    /// Document-wide output options: the image resolution limit and the creation date.
    /// </summary>
    internal class DocumentOptions
    {
        /// <summary>
        /// When set, image resolutions above MaxResolution are lowered to it.
        /// </summary>
        public bool LimitResolution { get; set; }

        /// <summary>
        /// In dots per inch.
        /// </summary>
        public double MaxResolution { get; set; }

        public string CreationDate { get; set; }
    }
}
