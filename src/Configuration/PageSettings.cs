/*
 * Holds a page's size and crop margins as settings, each kept in a static property descriptor that
 * reads and writes this instance through SettingsBase. Two composite string properties sit on top:
 * "crops" formats the four crop lengths as a one-, two- or four-value string, and "size" maps
 * width and height to and from the names of the read-only preset pages. Properties returns only
 * those two composites, while SerializedProperties returns the six lengths they are built from.
 * Static fields initialize in textual order, so the descriptors come first, then the presets that
 * write through them, then the preset list.
 */
using System;
using Dalronia.Export;
using Dalronia.Configuration;
using Dalronia.Xml.Attributes;

namespace Dalronia.Configuration
{
  internal class PageSettings : SettingsBase
  {
    protected override SettingsProperty[] Properties
    {
      get { return properties; }
    }

    protected override SettingsProperty[] SerializedProperties
    {
      get { return serializedProperties; }
    }

    public PageSettings()
      : base("page")
    {
    }

    public PageSettings(PageSettings other)
      : base("page", other)
    {
    }

    /// <summary>
    /// Builds a preset page: width and height are written through their descriptors first, and the
    /// read-only flag is set last.
    /// </summary>
    private PageSettings(
      LengthValue width,
      LengthValue height,
      string name,
      bool isReadOnly)
      : base("page")
    {
      WidthValue = width;
      HeightValue = height;
      PresetName = name;
      this.isReadOnly = isReadOnly;
    }

    /// <summary>
    /// Assigned only by the private constructor, so it names the preset pages; GetSizeName returns
    /// it and SetSizeName matches against it.
    /// </summary>
    internal string PresetName;
    /// <summary>
    /// Each crop length defaults to 0pt with a Minimum of 0, and all four crop descriptors are
    /// children of cropsProperty.
    /// </summary>
    private static readonly LengthProperty cropLeftProperty =
      new LengthProperty("crop-left", 0, new LengthValue(0D, LengthUnit.Point))
      {
        DisplayName = "Crop Left",
        Description = "Default crop-left of page.",
        Category = "Page Setup",
        Minimum = 0D,
      };

    public double CropLeft
    {
      set { cropLeftProperty.SetLength(this, value); }
      get { return cropLeftProperty.GetLength(this); }
    }

    /// <summary>
    /// The LengthValue with its unit, which GetCrops compares and formats instead of the double
    /// from CropLeft.
    /// </summary>
    private LengthValue CropLeftValue
    {
      get { return cropLeftProperty.GetValue(this); }
    }

    private static readonly LengthProperty cropBottomProperty =
  new LengthProperty("crop-bottom", 1, new LengthValue(0D, LengthUnit.Point))
  {
    DisplayName = "Crop Bottom",
    Description = "Default crop-bottom of page.",
    Category = "Page Setup",
    Minimum = 0D,
  };

    public double CropBottom
    {
      set { cropBottomProperty.SetLength(this, value); }
      get { return cropBottomProperty.GetLength(this); }
    }

    private LengthValue CropBottomValue
    {
      get { return cropBottomProperty.GetValue(this); }
    }

    private static readonly LengthProperty cropRightProperty =
  new LengthProperty("crop-right", 2, new LengthValue(0D, LengthUnit.Point))
  {
    DisplayName = "Crop Right",
    Description = "Default crop-right of page.",
    Category = "Page Setup",
    Minimum = 0D,
  };

    public double CropRight
    {
      set { cropRightProperty.SetLength(this, value); }
      get { return cropRightProperty.GetLength(this); }
    }

    private LengthValue CropRightValue
    {
      get { return cropRightProperty.GetValue(this); }
    }

    private static readonly LengthProperty cropTopProperty =
  new LengthProperty("crop-top", 3, new LengthValue(0D, LengthUnit.Point))
  {
    DisplayName = "Crop Top",
    Description = "Default crop-top of page.",
    Category = "Page Setup",
    Minimum = 0D,
  };

    public double CropTop
    {
      set { cropTopProperty.SetLength(this, value); }
      get { return cropTopProperty.GetLength(this); }
    }

    private LengthValue CropTopValue
    {
      get { return cropTopProperty.GetValue(this); }
    }

    private static readonly CallbackStringProperty cropsProperty =
  new CallbackStringProperty("crops", 4, "0pt")
  {
    DisplayName = "Page Crops",
    Category = "Page Setup",
    Description = "Default crops of page.",
    Getter = GetCrops,
    ChildProperties = new[] {
      cropLeftProperty,
      cropBottomProperty,
      cropRightProperty,
      cropTopProperty,
    },
  };

    /// <summary>
    /// Writes the crop lengths in top, right, bottom, left order and shortens the string when sides
    /// match. If all four are equal, it gives one value, so every side at 0pt gives "0pt". If top =
    /// bottom = T and left = right = R with T ≠ R, it gives "T R". Any other mix writes all four
    /// values; no three-value form is produced.
    /// </summary>
    private static string GetCrops(SettingsBase settings)
    {
      PageSettings page = (PageSettings)settings;
      if (page.CropLeftValue.Equals(page.CropRightValue) &&
        page.CropTopValue.Equals(page.CropBottomValue))
      {
        // This line is reached only when left = right and top = bottom, so this one check makes
        // all four equal.
        if (page.CropLeftValue.Equals(page.CropTopValue))
        {
          return page.CropLeftValue.ToString();
        }
        TextBuilder builder = new TextBuilder();
        page.CropTopValue.ToString(builder);
        builder.Append(' ');
        page.CropRightValue.ToString(builder);
        return builder.ToString();
      }
      TextBuilder fullBuilder = new TextBuilder();
      page.CropTopValue.ToString(fullBuilder);
      fullBuilder.Append(' ');
      page.CropRightValue.ToString(fullBuilder);
      fullBuilder.Append(' ');
      page.CropBottomValue.ToString(fullBuilder);
      fullBuilder.Append(' ');
      page.CropLeftValue.ToString(fullBuilder);
      return fullBuilder.ToString();
    }

    /// <summary>
    /// Passes the four crop lengths as doubles in left, bottom, right, top order.
    /// </summary>
    public CropMargins CropArea
    {
      get
      {
        return new CropMargins(CropLeft, CropBottom ,CropRight, CropTop);
      }
    }

    /// <summary>
    /// The default of 21cm by 29.7cm uses the same lengths as the A4 preset.
    /// </summary>
    private static readonly LengthProperty widthProperty =
      new LengthProperty("width", 5, new LengthValue(21D, LengthUnit.Centimeter))
      {
        DisplayName = "Page Width",
        Category = "Page Setup",
        Description = "Default width of page.",
        Minimum = 10D,
        Maximum = 10000D,
      };

    private static readonly LengthProperty heightProperty =
      new LengthProperty("height", 6, new LengthValue(29.7D, LengthUnit.Centimeter))
      {
        DisplayName = "Page Height",
        Category = "Page Setup",
        Description = "Default Height Of Page",
        Minimum = 10D,
        Maximum = 10000D,
      };

    /// <summary>
    /// Width's limits stand for both dimensions; heightProperty declares the same Minimum and
    /// Maximum.
    /// </summary>
    public static double MaxSize
    {
      get { return widthProperty.Maximum; }
    }

    public static double MinSize
    {
      get { return widthProperty.Minimum; }
    }

    public double Width
    {
      get { return widthProperty.GetLength(this); }
      set { widthProperty.SetLength(this, value); }
    }

    /// <summary>
    /// Private LengthValue accessors, used by the preset constructor, GetSizeName and SetSizeName
    /// to copy and compare lengths together with their units.
    /// </summary>
    private LengthValue WidthValue
    {
      get { return widthProperty.GetValue(this); }
      set { widthProperty.SetValue(this, value); }
    }

    public double Height
    {
      get { return heightProperty.GetLength(this); }
      set { heightProperty.SetLength(this, value); }
    }

    private LengthValue HeightValue
    {
      get { return heightProperty.GetValue(this); }
      set { heightProperty.SetValue(this, value); }
    }

    private static readonly CallbackStringProperty sizeProperty =
      new CallbackStringProperty("size", 7, "A4")
      {
        DisplayName = "Default Page Size",
        Description = "Default Page Size",
        Category = "Page Setup",
        ChildProperties = new[] { widthProperty, heightProperty },
        StandardValues = new[] { 
          "A4", 
          "A3", 
          "A5",
          "B5",
          "Ledger",
          "Letter",
        },
        StandardValuesExclusive = true,
        Getter = GetSizeName,
        Setter = SetSizeName,
      };

    /// <summary>
    /// Returns the name of the first preset, in presets order, whose width and height both equal
    /// this page's, or "(custom)" when none matches. Width is compared only with width, so a
    /// landscape A4 page (29.7cm by 21cm) gives "(custom)".
    /// </summary>
    private static string GetSizeName(SettingsBase settings)
    {
      PageSettings page = (PageSettings)settings;
      foreach (PageSettings preset in presets)
      {
        if (page.WidthValue.Equals(preset.WidthValue) &&
          page.HeightValue.Equals(preset.HeightValue))
        {
          return preset.PresetName;
        }
      }
      return "(custom)";
    }

    /// <summary>
    /// Copies width and height from the first preset whose name matches value by ordinal,
    /// case-sensitive string.Equals; for example, "Letter" sets 8.5in by 11in. An unknown,
    /// differently cased or null name leaves the page unchanged without an error.
    /// </summary>
    private static void SetSizeName(SettingsBase settings, string value)
    {
      PageSettings page = (PageSettings)settings;
      foreach (PageSettings preset in presets)
      {
        if (preset.PresetName.Equals(value))
        {
          page.WidthValue = preset.WidthValue;
          page.HeightValue = preset.HeightValue;
          break;
        }
      }
    }

    /// <summary>
    /// Properties returns only the two composites, which reach the individual lengths through their
    /// child properties; SerializedProperties returns the six lengths that back them.
    /// </summary>
    private static readonly SettingsProperty[] properties = new SettingsProperty[] { sizeProperty, cropsProperty };
    private static readonly SettingsProperty[] serializedProperties = new SettingsProperty[] {
      widthProperty, heightProperty, cropLeftProperty, cropBottomProperty, cropRightProperty, cropTopProperty };

    /// <summary>
    /// The presets come after every descriptor because their constructor writes through
    /// widthProperty and heightProperty, which would still be null if these fields came first.
    /// </summary>
    public static readonly PageSettings PaperA3 =
      new PageSettings(
          new LengthValue(29.7D, LengthUnit.Centimeter),
          new LengthValue(42D, LengthUnit.Centimeter),
                string.Intern("A3"), true);

    public static readonly PageSettings PaperA4 =
      new PageSettings(
          new LengthValue(21D, LengthUnit.Centimeter),
          new LengthValue(29.7D, LengthUnit.Centimeter),
                string.Intern("A4"), true);

    public static readonly PageSettings PaperA5 =
      new PageSettings(
          new LengthValue(14.85D, LengthUnit.Centimeter),
          new LengthValue(21D, LengthUnit.Centimeter),
                string.Intern("A5"), true);

    public static readonly PageSettings PaperB5 =
      new PageSettings(
          new LengthValue(18.2D, LengthUnit.Centimeter),
          new LengthValue(25.72D, LengthUnit.Centimeter),
                string.Intern("B5"), true);

    public static readonly PageSettings PaperLedger =
      new PageSettings(
          new LengthValue(27.9D, LengthUnit.Centimeter), // 11 in
          new LengthValue(43.2D, LengthUnit.Centimeter), // 17 in
                string.Intern("Ledger"), true);

    public static readonly PageSettings PaperLetter =
      new PageSettings(
          new LengthValue(8.5D, LengthUnit.Inch),
          new LengthValue(11D, LengthUnit.Inch),
                string.Intern("Letter"), true);

    /// <summary>
    /// Declared after the six preset fields so that it holds the built instances, not nulls. Its
    /// order decides which preset GetSizeName and SetSizeName check first.
    /// </summary>
    private static readonly PageSettings[] presets =
      new PageSettings[] {
      PaperA4, PaperA3, PaperA5, PaperB5, PaperLedger, PaperLetter };
  }
}
