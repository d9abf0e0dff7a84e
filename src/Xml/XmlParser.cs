namespace Dalronia.Xml
{
    using System.Collections.Generic;
    using System.Xml;
    using Dalronia.Collections;
    using Dalronia.Export;
    using Dalronia.IO;

    /// <summary>
    /// Reads a source as far as its root element, which chooses the format; that format reads
    /// the rest from the reader in the result.
    /// </summary>
    internal class XmlParser
    {
        private readonly BoundedCache nameTable;

        public XmlParser(List<RootElement> rootElements, BoundedCache nameTable, FormatDispatcher dispatcher, CountedMap<Tag, Tag> tagMap, CountedMap<int, KeywordAttributeBase> nameIndexes)
        {
            this.nameTable = nameTable;
        }

        /// <summary>
        /// Null when the source is not XML.
        /// </summary>
        public ParseResult Parse(ImageSource source, Log log)
        {
            XmlReaderSettings settings = new XmlReaderSettings { NameTable = nameTable, DtdProcessing = DtdProcessing.Ignore };
            XmlReader reader = XmlReader.Create(source.GetStream(), settings, source.Uri);
            try
            {
                if (reader.MoveToContent() != XmlNodeType.Element)
                    return null;
            }
            catch (XmlException)
            {
                return null;
            }
            IXmlLineInfo position = (IXmlLineInfo)reader;
            XmlNode root = new XmlNode(new RootElement(reader.NamespaceURI, reader.LocalName), source.Uri, position.LineNumber, position.LinePosition);
            return new ParseResult(root, new XmlReadOptions(reader));
        }
    }
}
