using System;

namespace Dalronia.Xml.Attributes
{
    /// <summary>
    /// Immutable text attribute; equality needs both text and type to match.
    /// </summary>
    internal class TypedString : AttributeValue, IEquatable<AttributeValue>, IEquatable<TypedString>
    {
        private readonly int type;
        private readonly string text;
        public TypedString(int type, string text)
        {
            this.type = type;
            this.text = text;
        }

        /// <summary>
        /// Type<br></br>
        /// </summary>
        public int Type
        {
            get { return type; }
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <param name="builder"></param>
        public void ToString(TextBuilder builder)
        {
            // Only the text is written, so two values of different types can print the same.
            builder.Append(text);
        }

        #region IEquatable<AttributeValue> Members

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(AttributeValue other)
        {
            // Null, or any other AttributeValue such as an IntegerValue, gives false through the
            // failed cast.
            return Equals(other as TypedString);
        }
        #endregion

        #region IEquatable<TypedString> Members

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(TypedString other)
        {
            if (object.ReferenceEquals(other, null)) return false;
            if (this.text.Equals(other.text))
                return this.type.Equals(other.type);
            return false;
        }
        #endregion
        #region Overrides
        
        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as TypedString);
        }

        /// <summary>
        /// GetHashCode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Only the type feeds the hash. Values that are equal share a type and so a hash, but
            // every string of one type lands in the same hash bucket.
            return type;
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return text;
        }
        #endregion
    }
}
