/*
 * Holds one logged message as a kind, a text, a source and a separate Count, and compares
 * instances by kind, text and source only. WriteXml emits a log-message element with message-type
 * and count attributes and message and source children. ReadXml expects the reader on that start
 * element; it reads the attributes there, then the children until the closing tag, and throws
 * SerializationException on any other node. Only the Unknown kind has a name, so other kinds throw
 * NotImplementedException on write, and other names throw it on read.
 */
namespace Dalronia
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml;

    /// <summary>
    /// Defines a single Messages.
    /// </summary>
    internal class LogMessage : LogEntry, IEquatable<LogMessage>
	{
        #region Members

        /// <summary>
        /// Left out of Equals and GetHashCode, so two messages that differ only in count are equal;
        /// ReadXml overwrites it from the count attribute.
        /// </summary>
        internal int Count;
		private string message;
		private string source;

		private MessageKind type;

		#endregion
		#region Constructors

		internal LogMessage(MessageKind type, string message, string source)
		{
			this.type = type;
			this.message = message;
			this.source = source;
        }

        /// <summary>
        /// Starts with empty strings, so a document without a source element reads back with an
        /// empty source rather than null.
        /// </summary>
        internal LogMessage()
            : this(MessageKind.Unknown, string.Empty, string.Empty)
        {
        }

        #endregion
		#region Properties

		public string Message
		{
			get
			{
				return this.message;
			}
		}

		public string Source
		{
			get
			{
				return this.source;
			}
		}

		public MessageKind Type
		{
			get
			{
				return this.type;
			}
		}

        #endregion
		#region Public Methods

		public bool Equals(LogMessage other)
		{
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }

			// The static string.Equals treats two null texts as equal, and Count takes no part
			// here.
			return this.type == other.type
				&& string.Equals(this.message, other.message)
				&& string.Equals(this.source, other.source);
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as LogMessage);
		}

		public override int GetHashCode()
		{
			// Uses the same three fields as Equals, so equal messages get equal hashes even when
			// their Count differs.
			return this.type.GetHashCode()
				^ EqualityHelper.GetHashCode(this.message)
				^ EqualityHelper.GetHashCode(this.source);
		}

		public override string ToString()
		{
			// Only a null source drops the suffix; an empty source still gives "Message: text in
			// ".
			if (this.source != null)
			{
				return string.Format("Message: {0} in {1}", this.message, this.source);
			}
			else
			{
				return string.Format("Message: {0}", this.message);
			}
		} 

        #endregion
		#region Internal Methods

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("log-message");
            // The type name is looked up after the start element has already been written.
            writer.WriteAttributeString("message-type", this.GetMessageTypeName());
            writer.WriteAttributeString("count", this.Count.ToString());

            writer.WriteStartElement("message");
            writer.WriteString(this.message);
            writer.WriteEndElement();

            // Left out when null or empty; a read then keeps the empty default.
            if (!string.IsNullOrEmpty(this.source))
            {
                writer.WriteStartElement("source");
                writer.WriteString(this.source);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }

        public void ReadXml(XmlReader reader)
        {
            // Attributes are read from the current node, so this must run while the reader is
            // still on the log-message start element.
            this.type = this.ParseMessageType(reader.GetAttribute("message-type"));
            // For example, count="3" gives 3, while a missing attribute or count="x" gives 1.
            if (!int.TryParse(reader.GetAttribute("count"), out this.Count))
            {
                this.Count = 1;
            }

            // ReadElementText consumes each child's closing tag, so the first EndElement seen here
            // belongs to log-message itself. Children may come in any order or repeat, and the
            // last one wins.
            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        if (reader.Name == "message")
                        {
                            this.message = this.ReadElementText(reader);
                        }
                        else if (reader.Name == "source")
                        {
                            this.source = this.ReadElementText(reader);
                        }
                        else
                        {
                            throw new SerializationException("Corrupted file.");
                        }
                        break;
                    case XmlNodeType.EndElement:
                        return;
                    case XmlNodeType.Comment:
                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                        break;
                    default:
                        throw new SerializationException("Corrupted file.");
                }
            }
        }

        #endregion
        #region Private Methods

		/// <summary>
		/// Keeps only the last text node; an element with no text gives an empty string. The reader
		/// ends on the closing tag, or stays on an empty element (null).
		/// </summary>
		private string ReadElementText(XmlReader reader)
		{
			// The default makes <message></message> give an empty string rather than null.
			string message = string.Empty;

			// An empty element (<message />), which a null text writes, has no closing tag and
			// reads back as null.
			if (reader.IsEmptyElement)
				return null;

			while (reader.Read())
			{
				switch (reader.NodeType)
				{
					case XmlNodeType.Text:
						// Each text node replaces the last, so <message>a<!--c-->b</message> gives
						// "b".
						message = reader.Value;
						break;
					case XmlNodeType.EndElement:
						return message;
					case XmlNodeType.Comment:
					case XmlNodeType.Whitespace:
					case XmlNodeType.SignificantWhitespace:
						break;
					default:
						throw new SerializationException("Corrupted file.");
				}
			}

			// Reached only when the input ends before the element's closing tag.
			throw new SerializationException("Corrupted file.");
        }

        private string GetMessageTypeName()
        {
            switch (this.type)
            {
                // Unknown is the only kind with a name here; any other MessageKind makes WriteXml
                // throw.
                case MessageKind.Unknown:
                    return "unknown";
            }

            throw new NotImplementedException("LogMessage");
        }

        private MessageKind ParseMessageType(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                // A missing or empty attribute counts as Unknown, but any unlisted name throws
                // NotImplementedException rather than SerializationException.
                return MessageKind.Unknown;
            }

            switch (value)
            {
                case "unknown":
                    return MessageKind.Unknown;
            }

            throw new NotImplementedException("LogMessage");
        }

		#endregion
    }
}
