using Dalronia.Collections;
using System.Xml;

namespace Dalronia.Xml.Css.Attributes
{
	/// <summary>
	/// Class defines an attribute of <c>WritingMode</c> type.
	/// </summary>
	internal class WritingModeAttribute : KeywordAttributeBase
	{
		#region Public constants

		/// <summary>
		/// Defines equavilent to "inherit" keyword.
		/// </summary>
		public const int Inherit = 0;

		/// <summary>
		/// Defines equavilent to "lr-tb" keyword.
		/// </summary>
		public const int LrTb = 1;

		/// <summary>
		/// Defines equavilent to "rl-tb" keyword.
		/// </summary>
		public const int RlTb = 2;

		/// <summary>
		/// Defines equavilent to "tb-rl" keyword.
		/// </summary>
		public const int TbRl = 3;

		/// <summary>
		/// Defines equavilent to "tb-lr" keyword.
		/// </summary>
		public const int TbLr = 4;

		/// <summary>
		/// Defines equavilent to "bt-lr" keyword.
		/// </summary>
		public const int BtLr = 5;

		/// <summary>
		/// Defines equavilent to "bt-rl" keyword.
		/// </summary>
		public const int BtRl = 6;

		/// <summary>
		/// Defines equavilent to "lr" keyword.
		/// </summary>
		public const int Lr = 7;

		/// <summary>
		/// Defines equavilent to "rl" keyword.
		/// </summary>
		public const int Rl = 8;

		/// <summary>
		/// Defines equavilent to "tb" keyword.
		/// </summary>
		public const int Tb = 9;

		#endregion Public constants

		#region Fields

		/// <summary>
		/// Each number equals the constant of the same keyword; keep both in step when adding
		/// modes.
		/// </summary>
		private readonly KeywordTable<AttributeValue> keywords =
			KeywordTableFactory.Create(Inherit, "inherit", LrTb, "lr-tb", RlTb, "rl-tb", TbRl, "tb-rl", TbLr, "tb-lr",
								  BtLr, "bt-lr", BtRl, "bt-rl", Lr, "lr", Rl, "rl", Tb, "tb");

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Creates and initializes an instance of <see cref="WritingModeAttribute"/>.
		/// </summary>
		/// <param name="name">Attribute name.</param>
		/// <param name="element">Element name.</param>
		internal WritingModeAttribute(Tag name, Tag element) :
			base(name, element)
		{
		}

		#endregion Constructors

		#region Public members

		/// <summary>
		/// Parses the attribute value.
		/// </summary>
		public override void Parse(DataSpan tokens, ParseState state, IXmlLineInfo lineInfo, ParseReporter reporter)
		{
			// Unlike the other keyword attributes here, a match sets no state flags, and inherit
			// is matched only through the table.
			if (MatchKeyword(tokens, state, keywords))
			{
				return;
			}

			ReportInvalidValue(tokens, state, lineInfo, reporter);
		}

		#endregion Public members
	}
}
