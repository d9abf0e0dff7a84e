namespace Dalronia.Configuration
{
    using System.Drawing.Imaging;

    /// <summary>
    /// TIFF output options.
    /// </summary>
    internal class TiffOptions
    {
        /// <summary>
        /// CompressionCCITT4 writes every page in black and white.
        /// </summary>
        public EncoderValue Compression { get; set; } = EncoderValue.CompressionNone;
    }
}
