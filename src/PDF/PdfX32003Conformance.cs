/*
 * Labels output as PDF/X-3:2003; only Level and Version are overridden, so all other behaviour
 * comes from PdfX32002Conformance.
 */
using Dalronia.Configuration;

namespace Dalronia.PDF
{
	/// <summary>
	/// PDF/X-3:2003 (ISO 15930-6): the rules of PDF/X-3:2002.
	/// </summary>
	internal class PdfX32003Conformance : PdfX32002Conformance
	{
		/// <summary>
		/// Both constructors just forward their argument to the base class.
		/// </summary>
		public PdfX32003Conformance(IccRegistry.IccRegistryItem registryItem) : base(registryItem)
		{
		}

		public PdfX32003Conformance(IccProfile profile) : base(profile)
		{
		}

		public override PdfConformance Level
		{
			get { return PdfConformance.PdfX32003; }
		}

		public override string Version
		{
			get { return "PDF/X-3:2003"; }
		}
	}
}
