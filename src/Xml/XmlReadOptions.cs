namespace Dalronia.Xml
{
    /// <summary>
    /// How the rest of a parsed document is read: the reader stands on its root element.
    /// </summary>
    internal class XmlReadOptions
    {
        private readonly System.Xml.XmlReader reader;

        public XmlReadOptions(System.Xml.XmlReader reader)
        {
            this.reader = reader;
        }

        public System.Xml.XmlReader Reader
        {
            get { return reader; }
        }
    }
}
