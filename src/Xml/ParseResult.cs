namespace Dalronia.Xml
{
    /// <summary>
    /// The root of a parsed document and the options to read the rest with.
    /// </summary>
    internal class ParseResult
    {
        private readonly XmlNode root;
        private readonly XmlReadOptions options;

        public ParseResult(XmlNode root, XmlReadOptions options)
        {
            this.root = root;
            this.options = options;
        }

        public XmlNode Root
        {
            get { return root; }
        }

        public XmlReadOptions Options
        {
            get { return options; }
        }
    }
}
