using System.Collections.Generic;

namespace Dalronia.Xml
{
    /// <summary>
    /// What parsing an element's attributes gives: each parsed value stored under the attribute
    /// definition that read it, and the bits the definitions set to mark what was given.
    /// </summary>
    internal class ParseState
    {
        private readonly Dictionary<KeywordAttributeBase, AttributeValue> attributes = new Dictionary<KeywordAttributeBase, AttributeValue>();

        public int Flags { get; set; }

        public Dictionary<KeywordAttributeBase, AttributeValue> Attributes
        {
            get { return attributes; }
        }
    }
}
