using System;
namespace Dalronia.Xml.Attributes
{
    internal class TextAttribute2 : AttributeToken, IEquatable<AttributeToken>, IEquatable<TextAttribute2>
    {
        private readonly string value;
        private readonly int lineNumber;
        private readonly int linePosition;
        /// <summary>
        /// Initializes a new instance of the <see cref="TextAttribute2"/> class.
        /// </summary>
        public TextAttribute2(string value, int lineNumber, int linePosition)
        {
            // Value is stored without a null check, yet Equals and GetHashCode need it non-null.
            this.value = value;
            this.lineNumber = lineNumber;
            this.linePosition = linePosition;
        }
        /// <summary>
        /// Gets the value of the attribute token.
        /// </summary>
        /// <value>The value of the attribute token.</value>
        public string Value
        {
            get
            {
                return value;
            }
        }
        /// <summary>
        /// Gets the line number.
        /// </summary>
        /// <value>The line number.</value>
        public int LineNumber
        {
            get
            {
                return lineNumber;
            }
        }
        /// <summary>
        /// Gets the line position.
        /// </summary>
        /// <value>The line position.</value>
        public int LinePosition
        {
            get
            {
                return linePosition;
            }
        }
        /// <summary>
        /// Gets the attribute token type.
        /// </summary>
        /// <value>The attribute token type.</value>
        public int Type
        {
            get
            {
                return 1;
            }
        }
        /// <summary>
        /// Converts the type of the attribute to string.
        /// </summary>
        /// <param name="builder">The output string buffer.</param>
        public void ToString(TextBuilder builder)
        {
            // Appends the text as is, with nothing added around it, so it matches the
            // parameterless ToString.
            builder.Append(value);
        }
        /// <summary>
        /// Returns a value indicating whether this instance is equal to a specified object.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns><c>true</c> if <paramref name="other"/> equals the type and value of this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(AttributeToken other)
        {
            // Any token that is not a TextAttribute2 fails the cast and compares unequal, even
            // with the same text.
            return this.Equals(other as TextAttribute2);
        }
        /// <summary>
        /// Returns a value indicating whether this instance is equal to a specified object.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns><c>true</c> if <paramref name="other"/> equals the type and value of this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(TextAttribute2 other)
        {
            if (object.ReferenceEquals(other, null))
                return false;

            // Only the text is compared, with an ordinal, case-sensitive match; line and column
            // are ignored, so tokens found at different places are equal. A null value throws here
            // when other is not null.
            return value.Equals(other.value);
        }
        /// <summary>
        /// Returns a value indicating whether this instance is equal to a specified object.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns><c>true</c> if <paramref name="obj"/> equals the type and value of this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as TextAttribute2);
        }
        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>
        /// A 32-bit signed integer hash code.
        /// </returns>
        public override int GetHashCode()
        {
            // Hashes the text alone to stay consistent with Equals; a null value throws here.
            return value.GetHashCode();
        }
        /// <summary>
        /// Converts the value of this instance to a <see cref="T:System.String"></see>.
        /// </summary>
        /// <returns>
        /// The value of this instance.
        /// </returns>
        public override string ToString()
        {
            return value;
        }
    }
}
