namespace Dalronia.Imaging.Metafiles
{
    using System.Collections.Generic;
    using Dalronia.IO;

    /// <summary>
    /// A reader of a stream format. Read gives null for data that is not its format.
    /// </summary>
    internal interface InputFormat : FormatDescriptor
    {
        IEnumerable<string> Extensions { get; }

        IEnumerable<string> MimeTypes { get; }

        FormattedResult Read(ImageSource source, ReadOptions options, Log log, BoundingBox bounds);
    }
}
