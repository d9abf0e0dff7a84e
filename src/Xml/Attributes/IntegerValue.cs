using System;

namespace Dalronia.Xml.Attributes
{
    /// <summary>
    /// Immutable integer attribute; equality and hashing use only the stored value.
    /// </summary>
    internal class IntegerValue : AttributeValue, IEquatable<AttributeValue>, IEquatable<IntegerValue>
    {
        private readonly int value;

        /// <summary>
        /// IntegerValue<br></br>
        /// </summary>
        /// <param name="value"></param>
        public IntegerValue(int value)
        {
            this.value = value;
        }

        /// <summary>
        /// Value<br></br>
        /// </summary>
        public int Value
        {
            get { return value; }
        }
        
        #region AttributeValue Members

        /// <summary>
        /// Type<br></br>
        /// </summary>
        public int Type
        {
            // Every instance reports type -3, whatever its value.
            get { return -3; }
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <param name="builder"></param>
        public void ToString(TextBuilder builder)
        {
            // Writes only the number, with no type marker.
            builder.Append(value);
        }
        #endregion
        #region IEquatable<AttributeValue> Members

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(AttributeValue other)
        {
            // Only another IntegerValue can be equal. Any other AttributeValue, even one whose
            // Type is also -3, gives false.
            return Equals(other as IntegerValue);
        }
        #endregion
        #region IEquatable<IntegerValue> Members

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(IntegerValue other)
        {
            if (object.ReferenceEquals(other, null)) return false;
            return value.Equals(other.value);
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Equals<br></br>
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as IntegerValue);
        }

        /// <summary>
        /// GetHashCode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The value is its own hash, so equal values always hash alike.
            return value;
        }

        /// <summary>
        /// ToString<br></br>
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return value.ToString();
        }
        #endregion
    }
}
