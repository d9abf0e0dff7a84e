namespace Dalronia.Configuration
{
  /// <summary>
  /// The settings sections a document configuration hands out.
  /// </summary>
  internal enum ConfigurationKey
  {
    PdfOutput,
    DocumentOptions,
    Metadata,
    TiffOptions,
    GeneralInput,
    ResolverSettings
  }
}
