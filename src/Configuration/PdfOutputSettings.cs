/*
 * Declares the PDF output options as static typed descriptors and exposes each one as an instance
 * property that reads or writes this instance's value through SettingsBase. The conformance level
 * is stored as display text and converted to and from PdfConformance by two matching name tables.
 * The ICC profile and registry name appear as its children in the grid but are listed on their own
 * for XML. The instance also holds the security and document-options objects given to its
 * constructor, and uses the latter's resolution limit when clamping image resolutions. The image
 * color and skip queries return fixed answers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

namespace Dalronia.Configuration
{
  /// <summary>
  /// Keys 0 through 11 passed to the descriptor constructors index this instance's value map, so
  /// each must be unique within the class; a repeated key would make two options share one stored
  /// value.
  /// </summary>
  internal class PdfOutputSettings : SettingsBase
  {
    private static readonly BoolProperty useStdType1Property = new BoolProperty("use-std-type1", 0, false){ DisplayName = "Use Standard Type1 Fonts", Description = "Allows to use standard PDF Type1 fonts", Category = "Fonts Options" };
    private static readonly BoolProperty useStdType1OnlyProperty = new BoolProperty("use-std-type1-only", 1, false){ DisplayName = "Use Only Standard Type1 Fonts", Description = "Allows to use only standard PDF Type1 fonts", Category = "Fonts Options" };
    private static readonly BoolProperty ignoreOpacityProperty = new BoolProperty("ignore-opacity", 2, false){ DisplayName = "Ignore Image Opacity", Description = "Ignores opacity in images.", Category = "Image Options" };
    private readonly SecuritySettings security;
    private readonly DocumentOptions documentOptions;
    /// <summary>
    /// The ICC profile and registry name descriptors are declared before conformanceLevelProperty
    /// because static initializers run in text order; placed after it, they would still be null
    /// when its ChildProperties setter walks them.
    /// </summary>
    private static readonly IccProfileProperty iccProfileProperty = new IccProfileProperty("icc-profile", 3, ""){ DisplayName = "ICC Profile", Description = "ICC Profile", Category = "Conformance" };
    /// <summary>
    /// StandardValues is computed once, during type initialization, from the ICC registry as it is
    /// at that moment: "custom" first, then each registry key.
    /// </summary>
    private static readonly StringProperty registryNameProperty = new StringProperty("registry-name", 4, "custom"){ DisplayName = "Registry name", Description = "Registry name", Category = "Conformance", StandardValues = GetRegistryNames() };
    /// <summary>
    /// The level is stored as its display name rather than the enum, so the grid offers these eight
    /// names in a dropdown and the XML holds the same text; Conformance converts on each access.
    /// </summary>
    private static readonly StringProperty conformanceLevelProperty = new StringProperty("conformance-level", 5, ConformanceToName(PdfConformance.Default)){ DisplayName = "Conformance level", Description = "Conformance level", Category = "Conformance", StandardValues = new string[8]
    {
      ConformanceToName(PdfConformance.Default),
      ConformanceToName(PdfConformance.PdfA1a),
      ConformanceToName(PdfConformance.PdfA1b),
      ConformanceToName(PdfConformance.PdfX1a2001),
      ConformanceToName(PdfConformance.PdfX1a2003),
      ConformanceToName(PdfConformance.PdfX32002),
      ConformanceToName(PdfConformance.PdfX32003),
      ConformanceToName(PdfConformance.PdfX4)
    }, ChildProperties = new StringProperty[2]
    {
      iccProfileProperty,
      registryNameProperty
    } };
    private static readonly BoolProperty useEncodingProperty = new BoolProperty("use-encoding", 6, true){ DisplayName = "Use Encoding", Description = "Use Encoding", Category = "General" };
    private static BoolProperty useBookmarksProperty = new BoolProperty("use-bookmarks", 7, true){ DisplayName = "Use Bookmarks", Description = "Enable Bookmarks in output PDF document", Category = "General" };
    private static readonly BoolProperty embedCmapProperty = new BoolProperty("embed-cmap", 8, false){ DisplayName = "Embed CMAP", Description = "Embed CMAP, only works with embeded fonts", Category = "General" };
    private static readonly BoolProperty embedFontsProperty = new BoolProperty("embed-fonts", 9, true){ DisplayName = "Embed Fonts", Description = "Embed Fonts to PDF", Category = "General" };
    private static readonly BoolProperty useAnsiEncodingProperty = new BoolProperty("use-ansi-encoding", 10, false){ DisplayName = "Use Ansi Encoding", Description = "Use Ansi Encoding for TrueType fonts", Category = "General" };
    private static readonly BoolProperty subsetFontsProperty = new BoolProperty("subset-fonts", 11, true){ DisplayName = "Subset Fonts", Description = "Subset Fonts when embeding to PDF", Category = "General" };
    /// <summary>
    /// Properties feeds the property grid; the ICC profile and registry name are left out here
    /// because they appear nested under the conformance level.
    /// </summary>
    private static readonly SettingsProperty[] properties = new SettingsProperty[10]{ useStdType1Property, useStdType1OnlyProperty, ignoreOpacityProperty, conformanceLevelProperty, useEncodingProperty, useBookmarksProperty, embedCmapProperty, embedFontsProperty, useAnsiEncodingProperty, subsetFontsProperty };
    /// <summary>
    /// SerializedProperties drives XML reading, writing and Set, so it also lists the two child
    /// properties that Properties omits; without them their values would not be saved or copied.
    /// </summary>
    private static readonly SettingsProperty[] serializedProperties = new SettingsProperty[12]{ useStdType1Property, useStdType1OnlyProperty, ignoreOpacityProperty, conformanceLevelProperty, useEncodingProperty, useBookmarksProperty, embedCmapProperty, embedFontsProperty, useAnsiEncodingProperty, subsetFontsProperty, iccProfileProperty, registryNameProperty };

    public bool UseStandardType1Fonts
    {
      get
      {
        return useStdType1Property.GetValue(this);
      }
      set
      {
        useStdType1Property.SetValue(this, value);
      }
    }

    public bool UseOnlyStandardType1Fonts
    {
      get
      {
        return useStdType1OnlyProperty.GetValue(this);
      }
      set
      {
        useStdType1OnlyProperty.SetValue(this, value);
      }
    }

    public bool IgnoreImageOpacity
    {
      get
      {
        return ignoreOpacityProperty.GetValue(this);
      }
      set
      {
        ignoreOpacityProperty.SetValue(this, value);
      }
    }

    public string IccProfile
    {
      get
      {
        return iccProfileProperty.GetValue(this);
      }
      set
      {
        iccProfileProperty.SetValue(this, value);
      }
    }

    public string RegistryName
    {
      get
      {
        return registryNameProperty.GetValue(this);
      }
      set
      {
        registryNameProperty.SetValue(this, value);
      }
    }

    /// <summary>
    /// A stored name that ConformanceFromName does not know, such as one read from edited XML, is
    /// accepted by the string property but makes this getter throw ArgumentOutOfRangeException.
    /// </summary>
    public PdfConformance Conformance
    {
      get
      {
        return ConformanceFromName(conformanceLevelProperty.GetValue(this));
      }
      set
      {
        conformanceLevelProperty.SetValue(this, ConformanceToName(value));
      }
    }

    public bool UseEncoding
    {
      get
      {
        return useEncodingProperty.GetValue(this);
      }
      set
      {
        useEncodingProperty.SetValue(this, value);
      }
    }

    public bool UseBookmarks
    {
      get
      {
        return useBookmarksProperty.GetValue(this);
      }
      set
      {
        useBookmarksProperty.SetValue(this, value);
      }
    }

    public bool EmbedCmap
    {
      get
      {
        return embedCmapProperty.GetValue(this);
      }
      set
      {
        embedCmapProperty.SetValue(this, value);
      }
    }

    public bool EmbedFonts
    {
      get
      {
        return embedFontsProperty.GetValue(this);
      }
      set
      {
        embedFontsProperty.SetValue(this, value);
      }
    }

    public bool UseAnsiEncoding
    {
      get
      {
        return useAnsiEncodingProperty.GetValue(this);
      }
      set
      {
        useAnsiEncodingProperty.SetValue(this, value);
      }
    }

    public bool SubsetFonts
    {
      get
      {
        return subsetFontsProperty.GetValue(this);
      }
      set
      {
        subsetFontsProperty.SetValue(this, value);
      }
    }

    /// <summary>
    /// Maps each of the nine enum members to the exact text ConformanceFromName expects; the two
    /// must stay in step or a saved level will not read back. Any other value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static string ConformanceToName(PdfConformance value)
    {
      switch (value)
      {
        case PdfConformance.Default:
          return "default";
        case PdfConformance.PdfX1a:
          return "PDF/X-1a";
        case PdfConformance.PdfX1a2001:
          return "PDF/X-1a 2001";
        case PdfConformance.PdfX1a2003:
          return "PDF/X-1a 2003";
        case PdfConformance.PdfX32002:
          return "PDF/X-3 2002";
        case PdfConformance.PdfX32003:
          return "PDF/X-3 2003";
        case PdfConformance.PdfX4:
          return "PDF/X-4";
        case PdfConformance.PdfA1a:
          return "PDF/A-1a";
        case PdfConformance.PdfA1b:
          return "PDF/A-1b";
        default:
          throw new ArgumentOutOfRangeException("conformance");
      }
    }

    /// <summary>
    /// Comparisons are exact and case-sensitive: "pdf/x-4" or a null name reaches the throw, while
    /// "PDF/X-4" gives PdfX4.
    /// </summary>
    public static PdfConformance ConformanceFromName(string name)
    {
      if (name == "default")
        return PdfConformance.Default;
      if (name == "PDF/X-1a")
        return PdfConformance.PdfX1a;
      if (name == "PDF/X-1a 2001")
        return PdfConformance.PdfX1a2001;
      if (name == "PDF/X-1a 2003")
        return PdfConformance.PdfX1a2003;
      if (name == "PDF/X-3 2002")
        return PdfConformance.PdfX32002;
      if (name == "PDF/X-3 2003")
        return PdfConformance.PdfX32003;
      if (name == "PDF/X-4")
        return PdfConformance.PdfX4;
      if (name == "PDF/A-1a")
        return PdfConformance.PdfA1a;
      if (name == "PDF/A-1b")
        return PdfConformance.PdfA1b;
      throw new ArgumentOutOfRangeException("");
    }

    private static string[] GetRegistryNames()
    {
      // One slot more than the registry count leaves index 0 for "custom"; with two registry
      // entries the array holds three names, "custom" followed by the two keys in the order Keys
      // enumerates them.
      string[] names = new string[Dalronia.PDF.IccRegistry.Instance.Items.Count + 1];
      names.SetValue("custom", 0);
      Dalronia.PDF.IccRegistry.Instance.Items.Keys.CopyTo(names, 1);
      return names;
    }

    protected override SettingsProperty[] Properties
    {
      get
      {
        return properties;
      }
    }

    protected override SettingsProperty[] SerializedProperties
    {
      get
      {
        return serializedProperties;
      }
    }

    /// <summary>
    /// Without a parent, an option not set on this instance reads as its declared default.
    /// </summary>
    public PdfOutputSettings(SecuritySettings security, DocumentOptions documentOptions)
      : base("pdf-output")
    {
      this.security = security;
      this.documentOptions = documentOptions;
    }

    /// <summary>
    /// With a parent, an option not set here reads from the nearest ancestor that has it set, and
    /// only then from the default.
    /// </summary>
    public PdfOutputSettings(SecuritySettings security, DocumentOptions documentOptions, SettingsBase parent)
      : base("pdf-output", parent)
    {
      this.security = security;
      this.documentOptions = documentOptions;
    }

    public SecuritySettings Security
    {
      get
      {
        return this.security;
      }
    }

    /// <summary>
    /// Returns the same DocumentOptions object that ApplyImageResolutionLimit reads its limit from.
    /// </summary>
    public DocumentOptions ImageOptions
    {
      get
      {
        return this.documentOptions;
      }
    }

    /// <summary>
    /// Clamps both resolutions to MaxResolution when LimitResolution is set, and returns true only
    /// when a value was lowered. The product of Width times HorizontalResolution/72 and Height times
    /// VerticalResolution/72 is compared against 1e8. Example: MaxResolution = 150 and xResolution
    /// = 300 gives 150 and returns true; 100 stays 100.
    /// </summary>
    public bool ApplyImageResolutionLimit(Image image, ref double xResolution, ref double yResolution)
    {
      if (image.Width * image.HorizontalResolution / 72f * (image.Height * image.VerticalResolution / 72f) > 1e+08f)
      {
        // Working copies keep the incoming values so the lowered test can compare against them
        // before the refs are overwritten.
        double xLimited = xResolution;
        double yLimited = yResolution;
        if (this.documentOptions.LimitResolution)
        {
          xLimited = Math.Min(this.documentOptions.MaxResolution, xLimited);
          yLimited = Math.Min(this.documentOptions.MaxResolution, yLimited);
        }
        // Example: MaxResolution 150 with x 200 and y 100 gives x 150, y 100 and true; a value
        // exactly equal to the maximum is left alone and does not count as lowered.
        bool lowered = xLimited != xResolution || yLimited != yResolution;
        xResolution = xLimited;
        yResolution = yLimited;
        return lowered;
      }
      if (this.documentOptions.LimitResolution)
      {
        double xLimited = Math.Min(this.documentOptions.MaxResolution, xResolution);
        double yLimited = Math.Min(this.documentOptions.MaxResolution, yResolution);
        bool lowered = xLimited != xResolution || yLimited != yResolution;
        xResolution = xLimited;
        yResolution = yLimited;
        return lowered;
      }
      return false;
    }

    /// <summary>
    /// Returns false for every bitmap, so this check keeps all images.
    /// </summary>
    public bool ShouldSkipImage(Bitmap bitmap)
    {
      return false;
    }

    /// <summary>
    /// Gives KeepOriginal whatever the pixel format is.
    /// </summary>
    public ImageColorMode GetColorMode(Bitmap bitmap)
    {
      PixelFormat pixelFormat = bitmap.PixelFormat;
      return ImageColorMode.KeepOriginal;
    }

    /// <summary>
    /// Also gives KeepOriginal for every bitmap.
    /// </summary>
    public ImageColorMode GetOutputColorMode(Bitmap bitmap)
    {
      return ImageColorMode.KeepOriginal;
    }
  }
}
