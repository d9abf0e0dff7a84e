namespace Dalronia.Imaging.Metafiles
{
    using System.Collections.Generic;
    using Dalronia.Xml;

    /// <summary>
    /// A reader of XML documents with given root elements.
    /// </summary>
    internal interface XmlInputFormat : FormatDescriptor
    {
        IEnumerable<RootElement> RootElements { get; }

        IEnumerable<KeyValuePair<Tag, Tag>> TagMap { get; }

        IEnumerable<string> MimeTypes { get; }

        FormattedResult Read(XmlNode node, XmlReadOptions xmlOptions, ReadOptions options, Log log, BoundingBox bounds);
    }
}
