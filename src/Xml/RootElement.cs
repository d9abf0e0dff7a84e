namespace Dalronia.Xml
{
    using System;

    /// <summary>
    /// The root element name by which an XML input format is chosen. Roots with the same local
    /// name share a key.
    /// </summary>
    internal class RootElement : IEquatable<RootElement>
    {
        private readonly string namespaceUri;
        private readonly string localName;

        public RootElement(string namespaceUri, string localName)
        {
            this.namespaceUri = namespaceUri ?? "";
            this.localName = localName;
        }

        public int Key
        {
            get { return StringComparer.Ordinal.GetHashCode(localName); }
        }

        public bool Equals(RootElement other)
        {
            return !ReferenceEquals(other, null) && namespaceUri == other.namespaceUri && localName == other.localName;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RootElement);
        }

        public override int GetHashCode()
        {
            return Key ^ StringComparer.Ordinal.GetHashCode(namespaceUri);
        }
    }
}
