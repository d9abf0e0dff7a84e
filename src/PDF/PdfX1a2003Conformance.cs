/*
 * Labels output as PDF/X-1a:2003 while inheriting the 2001 colour conversion, so colour outside
 * device CMYK and gray still becomes CMYK.
 */
using Dalronia.Configuration;

namespace Dalronia.PDF
{
	/// <summary>
	/// PDF/X-1a:2003 (ISO 15930-4): the rules of PDF/X-1a:2001.
	/// </summary>
	internal class PdfX1a2003Conformance : PdfX1a2001Conformance
	{
		public PdfX1a2003Conformance(IccRegistry.IccRegistryItem registryItem) : base(registryItem)
		{
		}

		public PdfX1a2003Conformance(IccProfile profile) : base(profile)
		{
		}

		/// <summary>
		/// Only Level and Version are overridden here.
		/// </summary>
		public override PdfConformance Level
		{
			get { return PdfConformance.PdfX1a2003; }
		}

		public override string Version
		{
			get { return "PDF/X-1a:2003"; }
		}
	}
}
