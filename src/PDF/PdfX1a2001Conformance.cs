using Dalronia.Configuration;

namespace Dalronia.PDF
{
	/// <summary>
	/// PDF/X-1a:2001 (ISO 15930-1): CMYK and gray only, no transparency, optional content or annotations.
	/// </summary>
	internal class PdfX1a2001Conformance : ConformanceLevel
	{
		public PdfX1a2001Conformance(IccRegistry.IccRegistryItem registryItem) : base(registryItem)
		{
		}

		public PdfX1a2001Conformance(IccProfile profile) : base(profile)
		{
		}

		public override PdfConformance Level
		{
			get { return PdfConformance.PdfX1a2001; }
		}

		public override string Version
		{
			get { return "PDF/X-1:2001"; }
		}

		/// <summary>
		/// PDF/X-1a allows device CMYK and gray only: other colours become CMYK.
		/// </summary>
		public override Drawing.Colors.Color2 ConvertColor(Drawing.Colors.Color2 color)
		{
			Drawing.Colors.ColorSpaceKind kind = color.ColorSpace.Type;
			if (kind == Drawing.Colors.ColorSpaceKind.DeviceCMYK || kind == Drawing.Colors.ColorSpaceKind.DeviceGray || color.Components == null)
				return color;
			return Drawing.Colors.DeviceCMYK.Instance.FromStandard(color.ColorSpace.ToStandard(color));
		}
	}
}
