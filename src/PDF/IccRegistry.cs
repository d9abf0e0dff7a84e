/*
 * A single shared registry, filled once by its private constructor, maps each registry name to an
 * item that holds the same name and a description. The name is both the dictionary key and the
 * item's Name, so a lookup by name gives back an item that carries it.
 */
using System.Collections.Generic;

namespace Dalronia.PDF
{
    /// <summary>
    /// The registered printing conditions (ICC characterization registry names) that PDF/X and
    /// PDF/A output can name as its output intent instead of embedding a profile.
    /// </summary>
    internal class IccRegistry
    {
        internal class IccRegistryItem
        {
            public readonly string Name;
            public readonly string Description;

            public IccRegistryItem(string name, string description)
            {
                Name = name;
                Description = description;
            }
        }

        /// <summary>
        /// Created when the class is first used; the constructor is private, so this is the only
        /// instance.
        /// </summary>
        public static readonly IccRegistry Instance = new IccRegistry();

        private readonly Dictionary<string, IccRegistryItem> items = new Dictionary<string, IccRegistryItem>();

        private IccRegistry()
        {
            Add("CGATS TR 001", "SWOP (Publication) Grade 1 Paper, web offset, coated");
            Add("FOGRA27", "Offset commercial printing, coated paper (ISO 12647-2:1996)");
            Add("FOGRA29", "Offset commercial printing, uncoated white paper (ISO 12647-2:1996)");
            Add("FOGRA39", "Offset commercial printing, coated paper (ISO 12647-2:2004/Amd 1)");
            Add("JC200103", "Japan Color 2001 Coated, sheet-fed offset");
            Add("IFRA26", "Newspaper coldset offset (ISO 12647-3:2004)");
            Add("sRGB IEC61966-2.1", "sRGB, the standard RGB colour space of IEC 61966-2-1");
        }

        /// <summary>
        /// The live dictionary, not a copy, keyed by registry name with the default ordinal,
        /// case-sensitive string matching.
        /// </summary>
        public Dictionary<string, IccRegistryItem> Items
        {
            get { return items; }
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated name, so each name can be added only once.
        /// </summary>
        private void Add(string name, string description)
        {
            items.Add(name, new IccRegistryItem(name, description));
        }
    }
}
