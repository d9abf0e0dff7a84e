/*
 * Represents one layer by a display name and a key, tied to the RenderContext it belongs to; its
 * visibility is whatever the context reports for it. Two entries are equal only when they share
 * the same document object and have equal keys, so equal keys from different documents never
 * match, and the name plays no part.
 */
namespace Dalronia.Drawing.OptionalContent
{
    using System;
    using Dalronia.Export.Svg;

    /// <summary>
    /// One layer (an optional-content group). Entries compare by key, so adding a key twice gives
    /// back the first entry.
    /// </summary>
    internal class OptionalContentEntry : OptionalContentExpression, IEquatable<OptionalContentEntry>
    {
        private readonly string name;
        private readonly object key;
        private readonly RenderContext document;

        public OptionalContentEntry(string name, object key, RenderContext document)
        {
            this.name = name;
            this.key = key;
            this.document = document;
        }

        public string Name
        {
            get { return name; }
        }

        public object Key
        {
            get { return key; }
        }

        public override bool IsVisible(OptionalContentContext context)
        {
            return context.IsOn(this);
        }

        public bool Equals(OptionalContentEntry other)
        {
            // Key comparison uses object.Equals, so boxed values and strings compare by value, not
            // by reference.
            return !ReferenceEquals(other, null) && ReferenceEquals(document, other.document) && Equals(key, other.key);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as OptionalContentEntry);
        }

        public override int GetHashCode()
        {
            // Only the key is hashed, which stays consistent with Equals because equal entries
            // have equal keys; same-key entries of different documents just share a hash.
            return EqualityHelper.GetHashCode(key);
        }

        public override string ToString()
        {
            return name;
        }
    }
}
