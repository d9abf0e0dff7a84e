/*
 * Attribute value that carries plain text along with an XML prefix and local name; equality,
 * hashing and string output all use only the text.
 */
using System;

namespace Dalronia.Xml.Attributes
{
	class TextAttribute : AttributeValue, IEquatable<AttributeValue>, IEquatable<TextAttribute>
	{
        private readonly string value;
        private readonly string prefix;
        private readonly string localName;

        public TextAttribute(string value, string prefix, string localName)
        {
            this.value = value;
            this.prefix = prefix;
            this.localName = localName;
        }
        
        #region Properties

        public string Value { get { return value; } }
        public string LocalName { get { return localName; } }
        public string Prefix { get { return prefix; } }

        public int Type { get { return -7; } }

        #endregion

        public void ToString(TextBuilder builder)
        {
            builder.Append(value);
        }

        public bool Equals(AttributeValue other)
        {
            // Any AttributeValue that is not a TextAttribute becomes null here and compares
            // unequal.
            return Equals(other as TextAttribute);
        }
        public bool Equals(TextAttribute other)
        {
            if (object.ReferenceEquals(other, null)) return false;

            // Prefix and local name are ignored, so equal text under different names compares
            // equal; value must not be null or this throws.
            return value.Equals(other.value);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TextAttribute);
        }

        public override int GetHashCode()
        {
            // Hashes only the text, which keeps it consistent with Equals.
            return value.GetHashCode();
        }

        public override string ToString()
        {
            return this.value;
        }
	}
}
