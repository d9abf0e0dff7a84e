namespace Dalronia.Imaging.Metafiles
{
    using Dalronia.IO;
    using Dalronia.Xml;

    /// <summary>
    /// The reader of last resort: it logs that no format took the source and gives a document
    /// without pages. No source at all gives an empty document silently.
    /// </summary>
    internal class FallbackReader
    {
        public FormattedResult Read(ImageSource source, ReadOptions options, Log log, BoundingBox bounds)
        {
            if (source != null)
                log.Write(Log.PriorityEnum.Error, "Unknown input format", source.Uri);
            return new FormattedResult(source);
        }

        public FormattedResult Read(XmlNode node, XmlReadOptions xmlOptions, ReadOptions options, Log log, BoundingBox bounds)
        {
            log.Write(Log.PriorityEnum.Error, "Unknown input format", node.BaseURI);
            return new FormattedResult(null);
        }
    }
}
