namespace Dalronia.Xml
{
    /// <summary>
    /// A parsed XML element: its name and where it stands in its document.
    /// </summary>
    internal class XmlNode
    {
        private readonly RootElement name;
        private readonly string baseUri;
        private readonly int lineNumber;
        private readonly int linePosition;

        public XmlNode(RootElement name, string baseUri, int lineNumber, int linePosition)
        {
            this.name = name;
            this.baseUri = baseUri;
            this.lineNumber = lineNumber;
            this.linePosition = linePosition;
        }

        public RootElement Name
        {
            get { return name; }
        }

        public string BaseURI
        {
            get { return baseUri; }
        }

        public int LineNumber
        {
            get { return lineNumber; }
        }

        public int LinePosition
        {
            get { return linePosition; }
        }
    }
}
