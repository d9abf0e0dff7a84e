using Dalronia.Configuration;

namespace Dalronia.PDF
{
	/// <summary>
	/// Plain PDF: everything allowed, colours as drawn, no output intent.
	/// </summary>
	internal class DefaultConformance : ConformanceLevel
	{
		public override PdfConformance Level
		{
			get { return PdfConformance.Default; }
		}

		public override bool AllowsTransparency
		{
			get { return true; }
		}

		public override bool AllowsOptionalContent
		{
			get { return true; }
		}

		public override bool AllowsAnnotations()
		{
			return true;
		}

		public override Drawing.Colors.Color2 ConvertColor(Drawing.Colors.Color2 color)
		{
			return color;
		}
	}
}
