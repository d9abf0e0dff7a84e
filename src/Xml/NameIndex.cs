using System;
using Dalronia.Collections;

namespace Dalronia.Xml
{
    /// <summary>
    /// An interned local name with its id. The names of the page-description dialect have fixed
    /// ids, which readers compare; other names get ids above them in the order they are first met.
    /// Names are equal when their text is.
    /// </summary>
    internal sealed class NameIndex : IEquatable<NameIndex>
    {
        private const int FirstFreeId = 0x10000;
        private readonly int id;
        private readonly string name;

        public NameIndex(int id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public int Id
        {
            get { return id; }
        }

        /// <summary>
        /// The name registered for the text, or a new one, which is registered.
        /// </summary>
        public static NameIndex Intern(string text, CountedMap<int, NameIndex> indexes)
        {
            for (int i = 0; i < indexes.Count; i++)
                if (indexes.entries[i].value.name == text)
                    return indexes.entries[i].value;
            NameIndex result = new NameIndex(FirstFreeId + indexes.Count, text);
            indexes.Add(result.id, result);
            return result;
        }

        public bool Equals(NameIndex other)
        {
            return other != null && other.name == name;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as NameIndex);
        }

        public override int GetHashCode()
        {
            return name.GetHashCode();
        }

        public override string ToString()
        {
            return name;
        }
    }
}
