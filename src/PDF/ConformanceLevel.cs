using Dalronia.Configuration;
using Dalronia.Drawing.Colors;

namespace Dalronia.PDF
{
	/// <summary>
	/// What a PDF/X or PDF/A level allows (transparency, optional content, annotations), what it
	/// requires (XMP metadata, marked content) and its output intent: a registered printing
	/// condition or an embedded ICC profile. The base allows no transparency, optional content
	/// or annotations.
	/// </summary>
	internal abstract class ConformanceLevel
	{
		private const string ColorRegistry = "http://www.color.org";

		private readonly IccRegistry.IccRegistryItem registryItem;
		private readonly IccProfile profile;

		protected ConformanceLevel()
		{
		}

		protected ConformanceLevel(IccRegistry.IccRegistryItem registryItem)
		{
			this.registryItem = registryItem;
		}

		protected ConformanceLevel(IccProfile profile)
		{
			this.profile = profile;
		}

		public abstract PdfConformance Level { get; }

		public virtual bool AllowsTransparency
		{
			get { return false; }
		}

		public virtual bool AllowsOptionalContent
		{
			get { return false; }
		}

		public virtual bool MarkInfo
		{
			get { return false; }
		}

		public virtual bool AllowsAnnotations()
		{
			return false;
		}

		public virtual bool HasMetadata()
		{
			return false;
		}

		/// <summary>
		/// The /GTS_PDFXVersion of a PDF/X level.
		/// </summary>
		public virtual string Version
		{
			get { return null; }
		}

		/// <summary>
		/// The output intent's /S.
		/// </summary>
		protected virtual string IntentType
		{
			get { return "/GTS_PDFX"; }
		}

		/// <summary>
		/// True when the output intent describes RGB output: the sRGB registry entry or an RGB
		/// profile. Registered printing conditions are CMYK.
		/// </summary>
		protected bool RgbIntent
		{
			get { return this.profile != null ? this.profile.ComponentCount == 3 : this.registryItem != null && this.registryItem.Name.StartsWith("sRGB"); }
		}

		/// <summary>
		/// Device-independent output: device RGB becomes sRGB (written ICC-based), and so does
		/// device CMYK under an RGB intent. Gray and gradients stay as they are.
		/// </summary>
		public virtual Color2 ConvertColor(Color2 color)
		{
			ColorSpaceKind kind = color.ColorSpace.Type;
			if (kind == ColorSpaceKind.DeviceRGB || (kind == ColorSpaceKind.DeviceCMYK && this.RgbIntent))
				return color.ColorSpace.ToStandard(color);
			return color;
		}

		/// <summary>
		/// Writes the output intent under the key "/OutputIntents", then its profile.
		/// </summary>
		public void Save(PdfObjectWriter writer)
		{
			writer.BeginObject("/OutputIntents");
			writer.BeginDictionary();
			writer.Dictionary.AddName("/Type", "/OutputIntent");
			writer.Dictionary.AddName("/S", this.IntentType);
			if (this.registryItem != null)
			{
				writer.Dictionary.AddString("/OutputConditionIdentifier", this.registryItem.Name);
				writer.Dictionary.AddString("/RegistryName", ColorRegistry);
				writer.Dictionary.AddString("/Info", this.registryItem.Description);
			}
			else
			{
				writer.Dictionary.AddString("/OutputConditionIdentifier", "Custom");
				writer.Dictionary.AddString("/Info", "Custom");
				writer.Dictionary.AddReference("/DestOutputProfile", this.profile);
			}
			writer.Dictionary.Close();
			writer.EndObject();
			if (this.profile != null)
				this.profile.Save(writer, this.profile);
		}
	}
}
