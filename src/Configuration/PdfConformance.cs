namespace Dalronia.Configuration
{
    /// <summary>
    /// The PDF/A or PDF/X standard the PDF output conforms to.
    /// </summary>
    internal enum PdfConformance
    {
        Default,
        PdfA1a,
        PdfA1b,
        PdfX1a,
        PdfX1a2001,
        PdfX1a2003,
        PdfX32002,
        PdfX32003,
        PdfX4
    }
}
