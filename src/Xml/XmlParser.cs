using System.Collections.Generic;
using System.IO;
using System.Text;
using Dalronia.Collections;
using Dalronia.Export;
using Dalronia.IO;

namespace Dalronia.Xml
{
    /// <summary>
    /// Reads an XML source into a tree of nodes whose names come from the shared name table.
    /// Only documents whose root element a registered format claims are taken; white space
    /// between elements, comments and processing instructions are dropped.
    /// </summary>
    internal class XmlParser
    {
        private readonly List<RootElement> roots;
        private readonly BoundedCache nameTable;
        private readonly CountedMap<Tag, Tag> tagMap;
        private readonly CountedMap<int, NameIndex> nameIndexes;

        public XmlParser(List<RootElement> roots, BoundedCache nameTable, FormatDispatcher dispatcher, CountedMap<Tag, Tag> tagMap, CountedMap<int, NameIndex> nameIndexes)
        {
            this.roots = roots;
            this.nameTable = nameTable;
            this.tagMap = tagMap;
            this.nameIndexes = nameIndexes;
        }

        /// <summary>
        /// The parsed document, or null when the source is not XML or its root element is not
        /// claimed; a document that breaks off after its root element began throws.
        /// </summary>
        public ParseResult Parse(ImageSource source, Log log)
        {
            Stream stream = source.GetStream();
            if (stream == null)
                return null;
            System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
            settings.IgnoreWhitespace = true;
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            settings.DtdProcessing = System.Xml.DtdProcessing.Ignore;
            settings.XmlResolver = null;
            settings.CloseInput = false;
            settings.NameTable = nameTable;
            // A charset given with the content type overrides the one the document declares.
            string mime, charset;
            FormatDispatcher.SplitMime(source.ContentType, out mime, out charset);
            System.Xml.XmlReader reader;
            if (string.IsNullOrEmpty(charset))
                reader = System.Xml.XmlReader.Create(stream, settings, source.Uri);
            else
                reader = System.Xml.XmlReader.Create(new StreamReader(stream, Encoding.GetEncoding(charset)), settings, source.Uri);
            using (reader)
            {
                try
                {
                    if (reader.MoveToContent() != System.Xml.XmlNodeType.Element)
                        return null;
                }
                catch (System.Xml.XmlException)
                {
                    return null;
                }
                if (!roots.Contains(GetName(reader)))
                    return null;
                return new ParseResult(ReadElement(reader, source.Uri), new XmlReadOptions());
            }
        }

        private RootElement GetName(System.Xml.XmlReader reader)
        {
            // Formats may map the tags of a source onto the tags of their own dialect.
            string name = reader.LocalName;
            Tag mapped;
            if (tagMap.TryGetValue(new Tag(0, name), out mapped))
                name = mapped.Name;
            return new RootElement(reader.NamespaceURI, NameIndex.Intern(name, nameIndexes));
        }

        /// <summary>
        /// Reads the element the reader stands on, with everything inside it.
        /// </summary>
        private XmlElement ReadElement(System.Xml.XmlReader reader, string baseUri)
        {
            System.Xml.IXmlLineInfo lineInfo = reader as System.Xml.IXmlLineInfo;
            Stack<XmlElement> open = new Stack<XmlElement>();
            XmlElement root = null;
            do
            {
                switch (reader.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        XmlElement element = new XmlElement();
                        element.Name = GetName(reader);
                        if (nameTable.EnableMetadata && lineInfo != null)
                        {
                            element.BaseURI = baseUri;
                            element.LineNumber = lineInfo.LineNumber;
                            element.LinePosition = lineInfo.LinePosition;
                        }
                        bool empty = reader.IsEmptyElement;
                        while (reader.MoveToNextAttribute())
                            if (reader.Prefix != "xmlns" && reader.LocalName != "xmlns")
                                element.Attributes.Add(new XmlAttribute(NameIndex.Intern(reader.LocalName, nameIndexes), reader.Value));
                        if (open.Count > 0)
                            open.Peek().Children.Add(element);
                        else
                            root = element;
                        if (!empty)
                            open.Push(element);
                        break;
                    case System.Xml.XmlNodeType.Text:
                    case System.Xml.XmlNodeType.CDATA:
                    case System.Xml.XmlNodeType.SignificantWhitespace:
                        open.Peek().Children.Add(new XmlText(reader.Value));
                        break;
                    case System.Xml.XmlNodeType.EndElement:
                        open.Pop();
                        break;
                }
            } while (open.Count > 0 && reader.Read());
            return root;
        }
    }
}
