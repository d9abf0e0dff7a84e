/*
 * Keeps one logged error's message and source as a log-tree entry, with equality and hashing on
 * those two fields only, so repeats can share an entry and add to Count. WriteXml emits a
 * log-error element with a count attribute and message and source children; ReadXml, called on
 * that element, restores Count and then fills the fields from the children.
 */
namespace Dalronia
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml;

    /// <summary>
    /// A logged error. Like the other entries, Count is left out of equality so that repeats of
    /// one error are counted on a single entry.
    /// </summary>
    internal class LogError : LogEntry, IEquatable<LogError>
    {
        /// <summary>
        /// How often the error occurred; constructors leave it 0, and ReadXml falls back to 1.
        /// </summary>
        internal int Count;
        private string message;
        private string source;

        internal LogError(string message, string source)
        {
            this.message = message;
            this.source = source;
        }

        /// <summary>
        /// Empty fields for an entry that ReadXml fills in afterwards.
        /// </summary>
        internal LogError()
            : this(string.Empty, string.Empty)
        {
        }

        public string Message
        {
            get { return this.message; }
        }

        public string Source
        {
            get { return this.source; }
        }

        public bool Equals(LogError other)
        {
            return !ReferenceEquals(other, null)
                && string.Equals(this.message, other.message)
                && string.Equals(this.source, other.source);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as LogError);
        }

        public override int GetHashCode()
        {
            return EqualityHelper.GetHashCode(this.message) ^ EqualityHelper.GetHashCode(this.source);
        }

        public override string ToString()
        {
            return string.Format("Error: {0} in {1}", this.message, this.source);
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("log-error");
            writer.WriteAttributeString("count", this.Count.ToString());
            writer.WriteElementString("message", this.message);
            // An empty source is omitted, so reading it back keeps the constructor's value.
            if (!string.IsNullOrEmpty(this.source))
            {
                writer.WriteElementString("source", this.source);
            }
            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader)
        {
            if (!int.TryParse(reader.GetAttribute("count"), out this.Count))
            {
                this.Count = 1;
            }
            if (reader.IsEmptyElement)
            {
                return;
            }

            reader.Read();
            // Stops on the entry's end tag, leaving the reader there as LogEntry requires.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    // Skips whitespace and other non-element nodes; running out of input before
                    // the end tag means a truncated file.
                    if (!reader.Read())
                    {
                        throw new SerializationException("Corrupted file.");
                    }
                    continue;
                }

                string name = reader.Name;
                // Reading the content also moves past the child's end tag, so no extra Read is
                // needed.
                string text = reader.ReadElementContentAsString();
                if (name == "message")
                {
                    this.message = text;
                }
                else if (name == "source")
                {
                    this.source = text;
                }
                else
                {
                    throw new SerializationException("Corrupted file.");
                }
            }
        }
    }
}
