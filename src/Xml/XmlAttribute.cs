namespace Dalronia.Xml
{
    /// <summary>
    /// An attribute as written in the source: its local name and its text.
    /// </summary>
    internal class XmlAttribute
    {
        private readonly NameIndex name;
        private readonly string value;

        public XmlAttribute(NameIndex name, string value)
        {
            this.name = name;
            this.value = value;
        }

        public NameIndex Name
        {
            get { return name; }
        }

        public override string ToString()
        {
            return value;
        }
    }
}
