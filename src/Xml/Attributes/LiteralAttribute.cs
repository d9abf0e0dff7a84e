namespace Dalronia.Xml.Attributes {
	using System.Xml;
	using System;
	
	
	/// <summary>
	/// The attribute value representation.
	/// </summary>
	internal class LiteralAttribute : AttributeValue, IEquatable<AttributeValue>, IEquatable<LiteralAttribute> {
		private readonly string value;
		/// <summary>
		/// Initializes a new instance of the <see cref="LiteralAttribute"/> class.
		/// </summary>
		/// <param name="value">The value of the attribute</param>
		public LiteralAttribute(string value) {
			// The value is stored without a null check, yet Equals and GetHashCode call methods on
			// it, so it must not be null.
			this.value = value;
		}
		
		/// <summary>
		/// Gets the attribute value.
		/// </summary>
		public string Value {
			get {
				return this.value;
			}
		}
		
		/// <summary>
		/// Gets the actual type of the <see cref="AttributeValue"/>
		/// </summary>
		/// <returns>the actual type of the <see cref="AttributeValue"/></returns>
		public int Type {
			get {
				return -2;
			}
		}
		
		/// <summary>
		/// Write the attribute value to specified <paramref name="builder"/>.
		/// </summary>
		/// <param name="builder">The builder to write to.</param>
		public void ToString(TextBuilder builder) {
			builder.Append(value);
		}
		
		/// <summary>
		/// Determines whether the specified <see cref="AttributeValue"/> is equal to the current <see cref="LiteralAttribute"/>.
		/// </summary>
		/// <returns>
		/// true if the specified <see cref="AttributeValue"/> is equal to the current <see cref="LiteralAttribute"/>; otherwise, false.
		/// </returns>
		/// <param name="other">The <see cref="AttributeValue"/> to compare.</param>
		public bool Equals(AttributeValue other) {
			// Any other attribute kind casts to null and so compares unequal.
			return Equals(other as LiteralAttribute);
		}
		
		/// <summary>
		/// Determines whether the specified <see cref="LiteralAttribute"/> is equal to the current <see cref="LiteralAttribute"/>.
		/// </summary>
		/// <param name="other">The <see cref="LiteralAttribute"/> to compare</param>
		/// <returns>
		/// true if the specified <see cref="LiteralAttribute"/> is equal to the current <see cref="LiteralAttribute"/>; otherwise, false.
		/// </returns>
		public bool Equals(LiteralAttribute other) {
			// Null, including a failed cast from the other Equals overloads, is never equal.
			if (object.ReferenceEquals(other, null)) {
				return false;
			}
			// Ordinal, case-sensitive comparison: "Bold" and "bold" are unequal.
			return value.Equals(other.value);
		}
		
		/// <summary>
		/// Determines whether the specified <see cref="object"/> is equal to the current <see cref="LiteralAttribute"/>.
		/// </summary>
		/// <returns>
		/// true if the specified <see cref="object"/> is equal to the current <see cref="LiteralAttribute"/>; otherwise, false.
		/// </returns>
		/// <param name="obj">The <see cref="object"/> to compare.</param>
		public override bool Equals(object obj) {
			return Equals(obj as LiteralAttribute);
		}
		
		/// <summary>
		/// Obtain hash from current <see cref="LiteralAttribute"/>.
		/// </summary>
		/// <returns>hash from current <see cref="LiteralAttribute"/></returns>
		public override int GetHashCode() {
			// Uses the same string as Equals, so equal attributes hash alike; change both
			// together.
			return value.GetHashCode();
		}
		
		/// <summary>
		/// Obtain the XML representation of the the current <see cref="LiteralAttribute"/>.
		/// </summary>
		/// <returns>XML representation of the the current <see cref="LiteralAttribute"/>.</returns>
		public override string ToString() {
			// Returns the raw value unchanged, the same text ToString(TextBuilder) appends.
			return value;
		}
	}
}
