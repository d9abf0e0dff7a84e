using System;

namespace Dalronia.Xml.Css.Attributes
{
	/// <summary>
	/// Class defines an attribute holding a dimension value.
	/// </summary>
	internal class DimensionAttribute : ParsedAttributeBase
	{
		#region Constructors

		/// <summary>
		/// Creates and initializes an instance of <see cref="DimensionAttribute"/>.
		/// </summary>
		/// <param name="name">Attribute name.</param>
		/// <param name="element">Element name.</param>
		public DimensionAttribute(Tag name, Tag element) :
			base(name, element, false, AttributeCategory.Dimension)
		{
		}

		#endregion Constructors

		#region Protected members

		/// <summary>
		/// No keyword matching here; the whole value is read as a dimension through ReadValue.
		/// </summary>
		protected internal override bool Read(DataSpan tokens, ref int position, ref int end, bool strict, ParseState state, out AttributeValue value)
		{
			return ReadValue(tokens, ref position, ref end, strict, out value);
		}

		#endregion Protected members
	}
}
