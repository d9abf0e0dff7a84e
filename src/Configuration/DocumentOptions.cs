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
        /// In dots per inch; raster output is rendered at it, by default one pixel per point.
        /// </summary>
        public double MaxResolution { get; set; } = 72;

        public string CreationDate { get; set; }
    }
}
