/*
 * Fixes the level to PDF/A-1b with "/GTS_PDFA1" as its output-intent type, answers yes to
 * annotations and metadata, and passes the ICC registry item or profile to ConformanceLevel
 * unchanged.
 */
using Dalronia.Configuration;

namespace Dalronia.PDF
{
	/// <summary>
	/// PDF/A-1b (ISO 19005-1): no transparency or optional content; XMP metadata.
	/// </summary>
	internal class PdfA1bConformance : ConformanceLevel
	{
		public PdfA1bConformance(IccRegistry.IccRegistryItem registryItem) : base(registryItem)
		{
		}

		public PdfA1bConformance(IccProfile profile) : base(profile)
		{
		}

		public override PdfConformance Level
		{
			get { return PdfConformance.PdfA1b; }
		}

		protected override string IntentType
		{
			get { return "/GTS_PDFA1"; }
		}

		public override bool AllowsAnnotations()
		{
			return true;
		}

		public override bool HasMetadata()
		{
			return true;
		}
	}
}
