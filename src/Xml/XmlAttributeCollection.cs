using System.Collections.Generic;

namespace Dalronia.Xml
{
    /// <summary>
    /// The attributes of an element in the order written.
    /// </summary>
    internal class XmlAttributeCollection : List<XmlAttribute>
    {
        /// <summary>
        /// The attribute with the local name, or null.
        /// </summary>
        public XmlAttribute this[NameIndex name]
        {
            get
            {
                foreach (XmlAttribute attribute in this)
                    if (attribute.Name.Equals(name))
                        return attribute;
                return null;
            }
        }
    }
}
