/*
 * Holds one logged warning as a kind, a text, a source and a separate Count, with equality and
 * hashing taken from kind, text and source only. WriteXml writes a log-warning element with
 * warning-type and count attributes followed by message and optional source children. ReadXml must
 * start on that element; it takes the attributes, then walks the children until the matching end
 * tag, rejecting unexpected nodes with SerializationException. GetWarningTypeName and
 * ParseWarningType map four kinds to names in both directions, and an unlisted kind or name throws
 * NotImplementedException.
 */
namespace Dalronia
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml;

    internal class LogWarning : LogEntry, IEquatable<LogWarning>
	{
        #region Members

        /// <summary>
        /// Not compared by Equals or hashed, so warnings differing only in count are equal; ReadXml
        /// replaces it with the count attribute.
        /// </summary>
        internal int Count;
		private string message;
		private string source;

		private WarningKind type;

		#endregion

		#region Constructors

		internal LogWarning(WarningKind type, string message, string source)
		{
			this.message = message;
			this.type = type;
			this.source = source;
        }

        /// <summary>
        /// Empty strings here let a document without a source element read back with an empty
        /// source, not null.
        /// </summary>
        internal LogWarning()
            : this(WarningKind.Unknown, string.Empty, string.Empty)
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

		public WarningKind Type
		{
			get
			{
				return this.type;
			}
		}

		#endregion

		#region Public Methods

		public bool Equals(LogWarning other)
		{
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }
            if (object.ReferenceEquals(other, this))
            {
                return true;
            }

			// Count is ignored, and two null texts or sources count as equal through the static
			// string.Equals.
			return this.type == other.type
				&& string.Equals(this.message, other.message)
                && string.Equals(this.source, other.source);
		}

		public override bool Equals(object obj)
		{
			return this.Equals(obj as LogWarning);
		}

		public override int GetHashCode()
		{
			// Hashes the same fields Equals compares, so a change to Count never changes the hash.
			return this.type.GetHashCode()
				^ EqualityHelper.GetHashCode(this.message)
				^ EqualityHelper.GetHashCode(this.source);
		}

		public override string ToString()
		{
			// An empty source is not null, so it still gives "Warning: text in ".
			if (this.source != null)
			{
				return string.Format("Warning: {0} in {1}", this.message, this.source);
			}
			else
			{
				return string.Format("Warning: {0}", this.message);
			}
		} 

		#endregion

		#region Internal Methods

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteStartElement("log-warning");
            writer.WriteAttributeString("warning-type", this.GetWarningTypeName());
            // Written with int.ToString; ReadXml parses it back with int.TryParse.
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
			// GetAttribute reads the current node, so the reader has to be on the log-warning
			// start element when this runs.
			this.type = this.ParseWarningType(reader.GetAttribute("warning-type"));
			// For example, count="2" gives 2, and a missing or unreadable count gives 1.
			if (!int.TryParse(reader.GetAttribute("count"), out this.Count))
			{
				this.Count = 1;
			}

			// Each child's closing tag is consumed inside ReadElementText, so the EndElement that
			// returns here is the one for log-warning. A repeated child overwrites the earlier
			// value.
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
		/// Returns the last text node, so text split by a comment keeps only the part after it.
		/// An element with no text gives an empty string. The reader ends on the closing tag, or
		/// stays on an empty element (null).
		/// </summary>
		private string ReadElementText(XmlReader reader)
		{
			// An element with no text, <message></message>, keeps this empty default.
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

			// Only reached if the input ends inside the element.
			throw new SerializationException("Corrupted file.");
        }

        private string GetWarningTypeName()
        {
            switch (this.type)
            {
                case WarningKind.Unknown:
                    return "unknown";
                case WarningKind.CssAttribute:
                    return "css-attribute";
                case WarningKind.FoAttribute:
                    return "fo-attribute";
                case WarningKind.ImageNotFound:
                    // This name contains spaces, and ParseWarningType must match it exactly for a
                    // round trip.
                    return "image not found";
            }

            throw new NotImplementedException("LogWarning");
        }

        private WarningKind ParseWarningType(string value)
        {
            // A missing or empty warning-type reads as Unknown.
            if (string.IsNullOrEmpty(value))
            {
                return WarningKind.Unknown;
            }

            switch (value)
            {
                case "unknown":
                    return WarningKind.Unknown;
                case "css-attribute":
                    return WarningKind.CssAttribute;
                case "fo-attribute":
                    return WarningKind.FoAttribute;
                case "image not found":
                    return WarningKind.ImageNotFound;
            }

            // Names are matched exactly and are case-sensitive, so "Unknown" lands here and
            // throws.
            throw new NotImplementedException("LogWarning");
        }

		#endregion
    }
}
