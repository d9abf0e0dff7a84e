using System;

namespace Dalronia.Xml
{
    /// <summary>
    /// The qualified name of an element: namespace URI and local name. XML formats are chosen by
    /// the name of the document's root element.
    /// </summary>
    internal sealed class RootElement : IEquatable<RootElement>
    {
        private readonly string namespaceUri;
        private readonly NameIndex localName;

        public RootElement(string namespaceUri, NameIndex localName)
        {
            this.namespaceUri = namespaceUri ?? string.Empty;
            this.localName = localName;
        }

        public NameIndex LocalName
        {
            get { return localName; }
        }

        /// <summary>
        /// The id of the local name; names in different namespaces share it.
        /// </summary>
        public int Key
        {
            get { return localName.Id; }
        }

        public bool Equals(RootElement other)
        {
            return other != null && other.namespaceUri == namespaceUri && other.localName.Equals(localName);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as RootElement);
        }

        public override int GetHashCode()
        {
            return namespaceUri.GetHashCode() ^ localName.GetHashCode();
        }

        public override string ToString()
        {
            return namespaceUri.Length == 0 ? localName.ToString() : "{" + namespaceUri + "}" + localName;
        }
    }
}
