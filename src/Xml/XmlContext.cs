namespace Dalronia.Xml
{
    using Dalronia.Collections;

    /// <summary>
    /// What the parsers of one dispatcher share: the attribute definitions by tag id.
    /// </summary>
    internal class XmlContext
    {
        private readonly CountedMap<int, KeywordAttributeBase> nameIndexes = new CountedMap<int, KeywordAttributeBase>();

        public XmlContext(BoundedCache names)
        {
        }

        public CountedMap<int, KeywordAttributeBase> NameIndexes
        {
            get { return nameIndexes; }
        }
    }
}
