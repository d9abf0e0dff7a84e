/*
 * Marks output as PDF/X-4 by fixing its level and version string and switching on transparency,
 * optional content and metadata, which the other PDF/X levels here leave to the base class.
 */
using Dalronia.Configuration;

namespace Dalronia.PDF
{
	/// <summary>
	/// PDF/X-4 (ISO 15930-7): transparency and optional content allowed; XMP metadata instead of /Info.
	/// </summary>
	internal class PdfX4Conformance : ConformanceLevel
	{
		/// <summary>
		/// Both constructors pass the output profile straight to the base class, as this level
		/// keeps no state of its own.
		/// </summary>
		public PdfX4Conformance(IccRegistry.IccRegistryItem registryItem) : base(registryItem)
		{
		}

		public PdfX4Conformance(IccProfile profile) : base(profile)
		{
		}

		public override PdfConformance Level
		{
			get { return PdfConformance.PdfX4; }
		}

		public override string Version
		{
			get { return "PDF/X-4"; }
		}

		public override bool AllowsTransparency
		{
			get { return true; }
		}

		public override bool AllowsOptionalContent
		{
			get { return true; }
		}

		public override bool HasMetadata()
		{
			return true;
		}
	}
}
