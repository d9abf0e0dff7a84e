using System.Collections.Generic;

namespace Dalronia.Xml
{
    /// <summary>
    /// An element node: its attributes, and its child elements and text in document order.
    /// </summary>
    internal class XmlElement : XmlNode
    {
        private readonly XmlAttributeCollection attributes = new XmlAttributeCollection();
        private readonly List<XmlNode> children = new List<XmlNode>();

        public XmlAttributeCollection Attributes
        {
            get { return attributes; }
        }

        public List<XmlNode> Children
        {
            get { return children; }
        }
    }
}
