using System.Collections.Generic;

namespace Dalronia.Xml.Attributes
{
    /// <summary>
    /// A value made of several values in order.
    /// </summary>
    internal class ListAttribute : AttributeValue
    {
        private readonly List<AttributeValue> items;

        /// <summary>
        /// The attribute text the list was read from, when the parser keeps it.
        /// </summary>
        public string SourceText;

        public ListAttribute()
        {
            items = new List<AttributeValue>();
        }

        public ListAttribute(int capacity)
        {
            items = new List<AttributeValue>(capacity);
        }

        public List<AttributeValue> Items
        {
            get { return items; }
        }

        public int Type
        {
            get { return -5; }
        }

        /// <summary>
        /// Writes the items separated by spaces.
        /// </summary>
        public void ToString(TextBuilder builder)
        {
            for (int i = 0; i < items.Count; i++)
            {
                if (i > 0)
                    builder.Append(' ');
                items[i].ToString(builder);
            }
        }
    }
}
