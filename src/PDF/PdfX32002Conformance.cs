using Dalronia.Configuration;

namespace Dalronia.PDF
{
	/// <summary>
	/// PDF/X-3:2002 (ISO 15930-3): device-independent colour, no transparency, optional content or annotations.
	/// </summary>
	internal class PdfX32002Conformance : ConformanceLevel
	{
		public PdfX32002Conformance(IccRegistry.IccRegistryItem registryItem) : base(registryItem)
		{
		}

		public PdfX32002Conformance(IccProfile profile) : base(profile)
		{
		}

		public override PdfConformance Level
		{
			get { return PdfConformance.PdfX32002; }
		}

		public override string Version
		{
			get { return "PDF/X-3:2002"; }
		}
	}
}
