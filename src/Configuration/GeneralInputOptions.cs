/*
 * Declares the "general-input" settings section with two typed settings, an input resolution in
 * pixels per inch and a switch for rasterizing WMF images. Each public property reads and writes
 * its value through a static descriptor, passing this instance. The same descriptor array is
 * returned as both the serialized set and the full set.
 */
namespace Dalronia.Configuration
{
	/// <summary>
	/// General options applied when reading input documents.
	/// </summary>
	internal class GeneralInputOptions : SettingsBase
	{
		/// <summary>
		/// Defaults to 96, and Min and Max bound it to the range 36 to 600.
		/// </summary>
		private static readonly DoubleProperty PixelsPerInchProperty =
			new DoubleProperty("px-per-inch", 0, 96.0)
			{
				DisplayName = "Pixels Per Inch",
				Description = "Input resolution. Defines physical length of 1px.",
				Category = "General Options",
				Min = 36.0,
				Max = 600.0
			};

		private static readonly BoolProperty RasterWmfProperty =
			new BoolProperty("raster-wmf", 1, true)
			{
				DisplayName = "Raster WMF",
				Description = "Supports WMF image format through rasterization.",
				Category = "General Options"
			};

		private static readonly SettingsProperty[] AllProperties =
			new SettingsProperty[] { PixelsPerInchProperty, RasterWmfProperty };

		public GeneralInputOptions() : base("general-input")
		{
		}

		/// <summary>
		/// Uses the same section name as the parameterless constructor and also passes the parent
		/// settings to the base.
		/// </summary>
		public GeneralInputOptions(SettingsBase parent) : base("general-input", parent)
		{
		}

		/// <summary>
		/// Gets or sets the input resolution.
		/// </summary>
		public double PixelsPerInch
		{
			get { return PixelsPerInchProperty.GetValue(this); }
			set { PixelsPerInchProperty.SetValue(this, value); }
		}

		/// <summary>
		/// Gets or sets whether WMF images are supported through rasterization.
		/// </summary>
		public bool RasterWmf
		{
			get { return RasterWmfProperty.GetValue(this); }
			set { RasterWmfProperty.SetValue(this, value); }
		}

		protected override SettingsProperty[] SerializedProperties
		{
			get { return AllProperties; }
		}

		protected override SettingsProperty[] Properties
		{
			get { return AllProperties; }
		}
	}
}
