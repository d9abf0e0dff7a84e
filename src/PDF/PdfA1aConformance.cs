using Dalronia.Configuration;

namespace Dalronia.PDF
{
	/// <summary>
	/// PDF/A-1a (ISO 19005-1): the rules of PDF/A-1b, marked as tagged.
	/// </summary>
	internal class PdfA1aConformance : PdfA1bConformance
	{
		public PdfA1aConformance(IccRegistry.IccRegistryItem registryItem) : base(registryItem)
		{
		}

		public PdfA1aConformance(IccProfile profile) : base(profile)
		{
		}

		public override PdfConformance Level
		{
			get { return PdfConformance.PdfA1a; }
		}

		public override bool MarkInfo
		{
			get { return true; }
		}
	}
}
