namespace Dalronia.Xml
{
    /// <summary>
    /// A node of a parsed XML document: an element or text.
    /// </summary>
    internal abstract class XmlNode
    {
        /// <summary>
        /// The qualified name of an element; null for text.
        /// </summary>
        public RootElement Name { get; set; }

        // Where the node stands in its source; kept only when the parser's name table asks for it.
        public string BaseURI { get; set; }

        public int LineNumber { get; set; }

        public int LinePosition { get; set; }
    }
}
