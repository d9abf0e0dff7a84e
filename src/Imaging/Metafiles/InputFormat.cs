namespace Dalronia.Imaging.Metafiles
{
    using Dalronia.IO;

    /// <summary>
    /// A reader of a stream format, chosen by extension (with its dot) or MIME type, either list
    /// may be null, or by trying it. Read gives null for data that is not its format.
    /// </summary>
    internal interface InputFormat : FormatDescriptor
    {
        string[] FileExtensions { get; }

        string[] MimeTypes { get; }

        FormattedResult Read(ImageSource source, ReadOptions options, Log log, BoundingBox bounds);
    }
}
