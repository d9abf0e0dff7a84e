using Dalronia.Collections;

namespace Dalronia.Xml
{
    /// <summary>
    /// The names shared by every parser of a dispatcher: the name table, and the names registered
    /// by id, which start with the element names of the page-description dialect.
    /// </summary>
    internal class XmlContext
    {
        private static readonly object[] DialectNames =
        {
            473, "bitmap", 704, "calgray", 706, "calrgb", 2164, "font", 2252, "form", 2352, "gradient", 2384, "group",
            2647, "image", 2896, "lab", 2943, "layers", 3972, "path", 3980, "pattern", 5454, "text"
        };

        private readonly CountedMap<int, NameIndex> nameIndexes = new CountedMap<int, NameIndex>();

        public XmlContext(BoundedCache names)
        {
            for (int i = 0; i < DialectNames.Length; i += 2)
                nameIndexes.Add((int)DialectNames[i], new NameIndex((int)DialectNames[i], (string)DialectNames[i + 1]));
        }

        public CountedMap<int, NameIndex> NameIndexes
        {
            get { return nameIndexes; }
        }

        public NameIndex GetName(string text)
        {
            return NameIndex.Intern(text, nameIndexes);
        }
    }
}
