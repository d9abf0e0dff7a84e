namespace Dalronia.Xml
{
    /// <summary>
    /// The text content between element tags.
    /// </summary>
    internal class XmlText : XmlNode
    {
        private readonly string text;

        public XmlText(string text)
        {
            this.text = text;
        }

        public string Text
        {
            get { return text; }
        }
    }
}
