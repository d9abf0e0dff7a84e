/*
 * Holds one section of settings as an int-keyed map of locally set values, with static descriptor
 * objects that read and write entries by key. A read falls back from this instance to each
 * ancestor in the parent chain and then to the descriptor's default; a write validates and then
 * stores a local value. The descriptors derive from PropertyDescriptor and reach property-grid
 * style consumers through the type description provider, so grid edits use the same GetValue and
 * SetValue paths. ReadXml and WriteXml round-trip SerializedProperties as property elements inside
 * a section element, and typed subclasses supply the text forms for booleans, lengths, doubles and
 * strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Dalronia.Xml.Attributes;
using System.Xml;

namespace Dalronia.Configuration
{
  [TypeDescriptionProvider(typeof(SettingsDescriptionProvider))]
  internal abstract class SettingsBase
  {
    /// <summary>
    /// Only the second constructor sets this; GetInheritedValue walks it upward when a key has no
    /// local entry.
    /// </summary>
    private readonly SettingsBase parent;
    /// <summary>
    /// Holds only values set on this instance, keyed by each descriptor's key and boxed as object;
    /// a missing key means the value is inherited.
    /// </summary>
    private readonly Dalronia.Collections.CountedMap<int, object> values = new Dalronia.Collections.CountedMap<int, object>(10);
    /// <summary>
    /// When true, every typed SetValue throws InvalidOperationException, except callback
    /// properties, whose SetValue override does not check it.
    /// </summary>
    protected bool isReadOnly;
    /// <summary>
    /// Written as the name attribute of the section element by WriteXml.
    /// </summary>
    private readonly string sectionName;

    /// <summary>
    /// Descriptors exposed to the property grid through SettingsTypeDescriptor.
    /// </summary>
    protected abstract SettingsProperty[] Properties
    {
      get;
    }

    /// <summary>
    /// Descriptors that ReadXml, WriteXml and Set work over; may include entries that Properties
    /// leaves out.
    /// </summary>
    protected abstract SettingsProperty[] SerializedProperties
    {
      get;
    }

    protected SettingsBase(string sectionName)
    {
      this.sectionName = sectionName;
    }

    protected SettingsBase(string sectionName, SettingsBase parent)
    {
      this.parent = parent;
      this.sectionName = sectionName;
    }

    public string SectionName
    {
      get
      {
        return this.sectionName;
      }
    }

    /// <summary>
    /// Copies the effective value of every property in SerializedProperties from source, including
    /// values source only inherits. The copies become local values on this instance. Throws if this
    /// instance is read-only. The grid list (Properties) may hold composite callback properties
    /// that cannot be set, so the stored properties are copied instead.
    /// </summary>
    public void Set(SettingsBase source)
    {
      foreach (SettingsProperty property in this.SerializedProperties)
        property.Set(this, property.Get(source));
    }

    /// <summary>
    /// Returns an empty string instead of the type name.
    /// </summary>
    public override string ToString()
    {
      return string.Empty;
    }

    /// <summary>
    /// Expects the reader on the section element. Serialized descriptors are indexed by name first,
    /// so property elements with an unknown name are ignored; each known one is parsed with the XML
    /// text form and stored as a local value, even if it equals the inherited one.
    /// </summary>
    public void ReadXml(XmlReader reader)
    {
      Dalronia.Collections.CountedMap<string, SettingsProperty> propertiesByName = new Dalronia.Collections.CountedMap<string, SettingsProperty>();
      foreach (SettingsProperty property in this.SerializedProperties)
        propertiesByName.Add(property.Name, property);
      // An empty section holds no properties; the reader is left on the element itself.
      if (reader.IsEmptyElement)
        return;
      bool reading = reader.Read();
      while (reading)
      {
        XmlNodeType nodeType = reader.NodeType;
        if (nodeType == XmlNodeType.Element)
        {
          if (reader.LocalName == "property")
          {
            string name = reader.GetAttribute("name");
            string value = reader.GetAttribute("value");
            SettingsProperty property;
            if (propertiesByName.TryGetValue(name, out property))
              property.SetFromSerializedValue(this, value);
          }
          // Skip moves past a non-empty element and all its children, landing on the next sibling,
          // so no extra Read follows; an empty element needs one Read. Non-property elements are
          // passed over the same way.
          if (!reader.IsEmptyElement)
            reader.Skip();
          else
            reading = reader.Read();
        }
        else if (nodeType == XmlNodeType.EndElement)
        {
          // The first end tag reached at this level closes the section; the extra Read steps past
          // it, leaving the caller's reader on the node after the section.
          reading = false;
          reader.Read();
        }
        else
        {
          // Whitespace, comments and other non-element nodes are read past.
          reading = reader.Read();
        }
      }
    }

    /// <summary>
    /// With writeAll false, only descriptors whose ShouldSerializeValue is true are written, and
    /// nothing at all is written when none qualify. A descriptor that formats to null or an empty
    /// string is left out, so a local empty string is not saved and reads back as the inherited
    /// value.
    /// </summary>
    public void WriteXml(XmlWriter writer, bool writeAll)
    {
      IEnumerable<SettingsProperty> properties = this.SerializedProperties;
      bool hasValues = true;
      if (!writeAll)
      {
        hasValues = false;
        List<SettingsProperty> changed = new List<SettingsProperty>();
        foreach (SettingsProperty property in this.SerializedProperties)
        {
          if (property.ShouldSerializeValue(this))
          {
            changed.Add(property);
            hasValues = true;
          }
        }
        properties = changed;
      }
      if (!hasValues)
        return;
      writer.WriteStartElement("section");
      writer.WriteAttributeString("name", this.sectionName);
      foreach (SettingsProperty property in properties)
      {
        string value = property.ToSerializedValue(this);
        // If every chosen property formats to empty text, an empty section element is still
        // written.
        if (!string.IsNullOrEmpty(value))
        {
          writer.WriteStartElement("property");
          writer.WriteAttributeString("name", property.Name);
          writer.WriteAttributeString("value", value);
          writer.WriteEndElement();
        }
      }
      writer.WriteEndElement();
    }

    private class SettingsDescriptionProvider : TypeDescriptionProvider
    {
      /// <summary>
      /// Every request gets a fresh descriptor bound to the instance, so the grid lists that
      /// instance's Properties.
      /// </summary>
      public override ICustomTypeDescriptor GetTypeDescriptor(Type objectType, object instance)
      {
        return new SettingsTypeDescriptor((SettingsBase) instance);
      }
    }

    private class SettingsTypeDescriptor : CustomTypeDescriptor
    {
      private readonly SettingsBase settings;

      public SettingsTypeDescriptor(SettingsBase settings)
      {
        this.settings = settings;
      }

      /// <summary>
      /// The attributes filter is ignored; the full Properties array is returned each time.
      /// </summary>
      public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
      {
        return new PropertyDescriptorCollection(settings.Properties);
      }
    }

    /// <summary>
    /// Base for all descriptors: carries the storage key and the grid texts, and declares the
    /// untyped Get and Set and the serialized-text hooks that SettingsBase calls without knowing T.
    /// </summary>
    protected abstract class SettingsProperty : PropertyDescriptor
    {
      /// <summary>
      /// Key into the values map of whichever instance is passed in; two descriptors used on the
      /// same instance must not share a key or they overwrite each other's value.
      /// </summary>
      protected int key;
      protected string displayName;
      protected string category;
      protected string description;
      /// <summary>
      /// Filled through the Attributes and RefreshProperties setters, which append; AttributeArray
      /// hands out a copy and its setter replaces the list.
      /// </summary>
      private List<Attribute> attributeList = new List<Attribute>();
      /// <summary>
      /// Set to the owning descriptor when this one is listed in a ChildProperties array.
      /// </summary>
      internal SettingsProperty parentProperty;

      public sealed override Type ComponentType
      {
        get
        {
          return typeof (SettingsBase);
        }
      }

      /// <summary>
      /// Always editable in the grid; a read-only instance is enforced only when SetValue throws.
      /// </summary>
      public override bool IsReadOnly
      {
        get
        {
          return false;
        }
      }

      /// <summary>
      /// A null field falls back to the MemberDescriptor implementation; the same holds for
      /// Category and DisplayName.
      /// </summary>
      public sealed override string Description
      {
        get
        {
          return this.description ?? base.Description;
        }
      }

      public sealed override string Category
      {
        get
        {
          return this.category ?? base.Category;
        }
      }

      public sealed override string DisplayName
      {
        get
        {
          return this.displayName ?? base.DisplayName;
        }
      }

      public Attribute[] Attributes
      {
        set
        {
          this.attributeList.AddRange(value);
        }
      }

      public RefreshProperties RefreshProperties
      {
        set
        {
          this.attributeList.Add(new RefreshPropertiesAttribute(value));
        }
      }

      protected override Attribute[] AttributeArray
      {
        get
        {
          return this.attributeList.ToArray();
        }
        set
        {
          this.attributeList = new List<Attribute>(value);
        }
      }

      protected SettingsProperty(string name, int key)
        : base(name, null)
      {
        this.key = key;
      }

      public abstract object Get(SettingsBase settings);

      public abstract void Set(SettingsBase settings, object value);

      public virtual bool CanConvertFromString()
      {
        return true;
      }

      public abstract string ToSerializedValue(SettingsBase settings);

      public abstract void SetFromSerializedValue(SettingsBase settings, string value);
    }

    /// <summary>
    /// Pairs a value with its owning settings instance. Descriptors with child properties hand this
    /// to the grid instead of the bare value, so child descriptors receive a component from which
    /// GetSettings can recover the instance.
    /// </summary>
    private class ComponentValue
    {
      public SettingsBase settings;
      public object value;
    }

    /// <summary>
    /// Typed descriptor with a default value, used when neither the instance nor any ancestor has
    /// the key set.
    /// </summary>
    protected abstract class SettingsProperty<T> : SettingsProperty where T : IEquatable<T>
    {
      private readonly ValueConverter converter;
      private readonly T defaultValue;
      private PropertyDescriptorCollection childProperties;
      private TypeConverter.StandardValuesCollection standardValues;
      private bool standardValuesExclusive;

      /// <summary>
      /// These setters exist so object initializers can assign the grid texts; they hide the sealed
      /// overrides, whose getters they call.
      /// </summary>
      public string DisplayName
      {
        get
        {
          return base.DisplayName;
        }
        set
        {
          this.displayName = value;
        }
      }

      public string Category
      {
        get
        {
          return base.Category;
        }
        set
        {
          this.category = value;
        }
      }

      public string Description
      {
        get
        {
          return base.Description;
        }
        set
        {
          this.description = value;
        }
      }

      /// <summary>
      /// Setting this turns on a dropdown in the grid, since the converter reports standard values
      /// as supported once the collection exists.
      /// </summary>
      public T[] StandardValues
      {
        set
        {
          this.standardValues = new TypeConverter.StandardValuesCollection(value);
        }
      }

      public bool StandardValuesExclusive
      {
        set
        {
          this.standardValuesExclusive = value;
        }
      }

      /// <summary>
      /// Each child is marked with this descriptor as parent and with Repaint refresh, and the
      /// converter exposes them as expandable sub-properties; this descriptor's values are then
      /// wrapped in ComponentValue.
      /// </summary>
      public SettingsProperty[] ChildProperties
      {
        set
        {
          this.childProperties = new PropertyDescriptorCollection(value);
          foreach (SettingsProperty property in value)
          {
            property.parentProperty = this;
            property.RefreshProperties = System.ComponentModel.RefreshProperties.Repaint;
          }
        }
      }

      public sealed override Type PropertyType
      {
        get
        {
          return typeof (T);
        }
      }

      public sealed override TypeConverter Converter
      {
        get
        {
          return this.converter;
        }
      }

      /// <summary>
      /// Each descriptor gets its own converter bound to itself, so the grid sees this descriptor's
      /// standard values and children.
      /// </summary>
      protected SettingsProperty(string name, int key, T defaultValue)
        : base(name, key)
      {
        this.defaultValue = defaultValue;
        this.converter = new ValueConverter(this);
      }

      /// <summary>
      /// ParseText and FormatText give the XML form and ParseCore and FormatCore the grid form; the
      /// XML pair defaults to the grid pair, so a subclass overrides it only when the two differ,
      /// as BoolProperty does.
      /// </summary>
      protected virtual Exception ParseText(string text, out T value)
      {
        return ParseCore(text, out value);
      }

      protected virtual string FormatText(T value)
      {
        return FormatCore(value);
      }

      /// <summary>
      /// Parse failures are returned as an exception object rather than thrown; callers such as
      /// SetFromSerializedValue and ConvertFrom throw it. This default reports
      /// NotImplementedException for any text.
      /// </summary>
      protected virtual Exception ParseCore(string text, out T value)
      {
        value = default (T);
        return new NotImplementedException();
      }

      protected virtual string FormatCore(T value)
      {
        throw new NotImplementedException();
      }

      public sealed override object Get(SettingsBase settings)
      {
        return this.GetValue(settings);
      }

      /// <summary>
      /// Formats the effective value, so an inherited or default value is written as if it had been
      /// set here.
      /// </summary>
      public override string ToSerializedValue(SettingsBase settings)
      {
        return this.FormatText(this.GetValue(settings));
      }

      /// <summary>
      /// On a parse failure the exception is thrown before SetValue, so the stored value is
      /// unchanged.
      /// </summary>
      public override void SetFromSerializedValue(SettingsBase settings, string text)
      {
        T parsed;
        Exception exception = this.ParseText(text, out parsed);
        if (exception != null)
          throw exception;
        this.SetValue(settings, parsed);
      }

      /// <summary>
      /// Example: with no local entry, a child whose parent set the key returns the parent's value;
      /// with none anywhere, it returns the default passed to the constructor.
      /// </summary>
      public virtual T GetValue(SettingsBase settings)
      {
        int hashCode = settings.values.GetHashCode(this.key);
        int index = settings.values.FindIndex(this.key, hashCode);
        if (index != -1)
          return (T) settings.values.entries[index].value;
        return this.GetInheritedValue(settings);
      }

      /// <summary>
      /// Any component that is neither ComponentValue nor SettingsBase yields null, and callers
      /// then throw ArgumentException.
      /// </summary>
      private SettingsBase GetSettings(object component)
      {
        ComponentValue componentValue = component as ComponentValue;
        if (componentValue == null)
          return component as SettingsBase;
        return componentValue.settings;
      }

      private object WrapValue(SettingsBase settings, object value)
      {
        if (this.childProperties == null)
          return value;
        return new ComponentValue()
        {
          settings = settings,
          value = value
        };
      }

      /// <summary>
      /// A grid edit can pass back either a ComponentValue or a bare T from ConvertFrom, so both
      /// are accepted.
      /// </summary>
      private T UnwrapValue(object value)
      {
        if (this.childProperties == null)
          return (T) value;
        ComponentValue componentValue = value as ComponentValue;
        if (componentValue != null)
          return (T) componentValue.value;
        return (T) value;
      }

      public sealed override object GetValue(object component)
      {
        SettingsBase settings = this.GetSettings(component);
        if (settings != null)
          return this.WrapValue(settings, this.GetValue(settings));
        throw new ArgumentException("Invalid component");
      }

      /// <summary>
      /// The object-typed value picks the SetValue(object, object) overload, so a ComponentValue is
      /// unwrapped before the typed SetValue runs.
      /// </summary>
      public sealed override void Set(SettingsBase settings, object value)
      {
        this.SetValue(settings, value);
      }

      /// <summary>
      /// Validation runs before storing; a valid value is stored locally even when it equals the
      /// inherited one.
      /// </summary>
      public virtual void SetValue(SettingsBase settings, T value)
      {
        if (settings.isReadOnly)
          throw new InvalidOperationException("Settings instance is read-only");
        Exception exception = this.ValidateValue(settings, value);
        if (exception != null)
          throw exception;
        settings.values[this.key] = value;
      }

      public sealed override void SetValue(object component, object value)
      {
        SettingsBase settings = this.GetSettings(component);
        if (settings != null)
          this.SetValue(settings, this.UnwrapValue(value));
        else
          throw new ArgumentException("Invalid component");
      }

      protected virtual Exception ValidateValue(SettingsBase settings, T value)
      {
        return null;
      }

      /// <summary>
      /// Starts at the parent, skipping this instance's own entry, and returns the first ancestor's
      /// local value; the default is returned only when no ancestor has the key.
      /// </summary>
      private T GetInheritedValue(SettingsBase settings)
      {
        while (settings.parent != null)
        {
          settings = settings.parent;
          int hashCode = settings.values.GetHashCode(this.key);
          int index = settings.values.FindIndex(this.key, hashCode);
          if (index != -1)
            return (T) settings.values.entries[index].value;
        }
        return this.defaultValue;
      }

      /// <summary>
      /// True when any child descriptor needs saving, or when a local entry exists and differs from
      /// the inherited value. Example: if the parent holds false and the child sets false, the
      /// result is false; if the child sets true, it is true.
      /// </summary>
      public sealed override bool ShouldSerializeValue(object component)
      {
        SettingsBase settings = this.GetSettings(component);
        if (this.childProperties != null)
        {
          foreach (SettingsProperty property in this.childProperties)
          {
            if (property.ShouldSerializeValue(new ComponentValue()
            {
              settings = settings
            }))
              return true;
          }
        }
        if (settings != null)
        {
          int hashCode = settings.values.GetHashCode(this.key);
          int index = settings.values.FindIndex(this.key, hashCode);
          if (index == -1)
            return false;
          return !EqualityHelper.Equals<T>(this.GetInheritedValue(settings), (T) settings.values.entries[index].value);
        }
        throw new ArgumentException("Invalid component");
      }

      /// <summary>
      /// Stores the inherited value as a new local entry instead of removing the key, so the
      /// instance no longer follows later changes made on its ancestors; a read-only instance
      /// throws.
      /// </summary>
      public sealed override void ResetValue(object component)
      {
        SettingsBase settings = this.GetSettings(component);
        if (settings != null)
        {
          this.SetValue(settings, this.WrapValue(settings, this.GetInheritedValue(settings)));
          return;
        }
        throw new ArgumentException("Invalid component");
      }

      public sealed override bool CanResetValue(object component)
      {
        return true;
      }

      /// <summary>
      /// Bridges the descriptor to the grid: reports its children and standard values, and converts
      /// between T and its grid text through ParseCore and FormatCore.
      /// </summary>
      private class ValueConverter : TypeConverter
      {
        private readonly SettingsProperty<T> property;

        public ValueConverter(SettingsProperty<T> property)
        {
          this.property = property;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
          return this.property.childProperties;
        }

        /// <summary>
        /// Only descriptors with children are shown as expandable nodes.
        /// </summary>
        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
          return this.property.childProperties != null;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
          return this.property.standardValues != null;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
          return this.property.standardValues;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
          return this.property.standardValuesExclusive;
        }

        /// <summary>
        /// Casts context.Instance to SettingsBase and asks ValidateValue; a null result means
        /// valid.
        /// </summary>
        public override bool IsValid(ITypeDescriptorContext context, object value)
        {
          return this.property.ValidateValue((SettingsBase) context.Instance, (T) value) == null;
        }

        /// <summary>
        /// Unwraps a ComponentValue, so the parent row of a descriptor with children still shows
        /// its own text.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
          if (destinationType == typeof (string))
            return this.property.FormatCore(value is ComponentValue ? (T) ((ComponentValue) value).value : (T) value);
          return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
          if (value is string)
          {
            T parsed;
            Exception exception = this.property.ParseCore((string) value, out parsed);
            if (exception != null)
              throw exception;
            return parsed;
          }
          return base.ConvertFrom(context, culture, value);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
          if (destinationType == typeof (string))
            return true;
          return base.CanConvertTo(context, destinationType);
        }

        /// <summary>
        /// A CallbackStringProperty without a Setter returns false from CanConvertFromString, so
        /// the grid cannot accept typed text for it.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
          if (sourceType == typeof (string) && this.property.CanConvertFromString())
            return true;
          return base.CanConvertFrom(context, sourceType);
        }
      }
    }

    /// <summary>
    /// Grid text is Yes/No and XML text is true/false, both case-sensitive; "True" in XML is
    /// rejected with ArgumentException.
    /// </summary>
    protected class BoolProperty : SettingsProperty<bool>
    {
      public BoolProperty(string name, int key, bool defaultValue)
        : base(name, key, defaultValue)
      {
        // The second slot keeps its default false, so the dropdown offers true then false and
        // nothing else.
        bool[] values = new bool[2];
        values[0] = true;
        this.StandardValues = values;
        this.StandardValuesExclusive = true;
      }

      protected override Exception ParseCore(string text, out bool value)
      {
        switch (text)
        {
          case "Yes":
            value = true;
            return null;
          case "No":
            value = false;
            return null;
          default:
            value = false;
            return new ArgumentException();
        }
      }

      protected override string FormatCore(bool value)
      {
        if (!value)
          return "No";
        return "Yes";
      }

      protected override Exception ParseText(string text, out bool value)
      {
        switch (text)
        {
          case "true":
            value = true;
            return null;
          case "false":
            value = false;
            return null;
          default:
            value = false;
            return new ArgumentException();
        }
      }

      protected override string FormatText(bool value)
      {
        if (!value)
          return "false";
        return "true";
      }
    }

    protected class LengthProperty : SettingsProperty<LengthValue>
    {
      private double minimum;
      private double maximum;

      public double Minimum
      {
        get
        {
          return this.minimum;
        }
        set
        {
          this.minimum = value;
        }
      }

      public double Maximum
      {
        get
        {
          return this.maximum;
        }
        set
        {
          this.maximum = value;
        }
      }

      public LengthProperty(string name, int key, LengthValue defaultValue)
        : base(name, key, defaultValue)
      {
        this.minimum = double.NegativeInfinity;
        this.maximum = double.PositiveInfinity;
      }

      /// <summary>
      /// Returns BaseValue of the effective value, ignoring its unit.
      /// </summary>
      public double GetLength(SettingsBase settings)
      {
        return this.GetValue(settings).BaseValue;
      }

      public void SetLength(SettingsBase settings, double value)
      {
        // Always stores the length in points, whatever unit the stored value had before.
        this.SetValue(settings, new LengthValue(value, LengthUnit.Point));
      }

      /// <summary>
      /// Accepts a number followed by a two-letter unit, case-insensitive: pt, px, mm, cm or in. A
      /// number with no recognised unit gives FormatException. Example: "12mm" is parsed as 12 in
      /// Millimeter. The unit letters are read through the scanner, which gives '\0' past the end,
      /// so a short text such as "12" or "12p" also ends in FormatException.
      /// </summary>
      protected override Exception ParseCore(string text, out LengthValue value)
      {
        DataSpan scanner = (DataSpan) text;
        int position = 0;
        double number;
        if (scanner.SkipSpaces(ref position) && scanner.ReadNumber(ref position, out number))
        {
          // None stays set when the letters after the number match no known pair; "12px" sets
          // Pixel, but "12pc" keeps None and fails.
          LengthUnit unit = LengthUnit.None;
          switch (char.ToLower(scanner[position]))
          {
            case 'p':
              switch (char.ToLower(scanner[position + 1]))
              {
                case 't':
                  unit = LengthUnit.Point;
                  position += 2;
                  break;
                case 'x':
                  unit = LengthUnit.Pixel;
                  position += 2;
                  break;
              }
              break;
            case 'm':
              if (char.ToLower(scanner[position + 1]) == 'm')
              {
                unit = LengthUnit.Millimeter;
                position += 2;
                break;
              }
              break;
            case 'c':
              if (char.ToLower(scanner[position + 1]) == 'm')
              {
                unit = LengthUnit.Centimeter;
                position += 2;
                break;
              }
              break;
            case 'i':
              if (char.ToLower(scanner[position + 1]) == 'n')
              {
                unit = LengthUnit.Inch;
                position += 2;
                break;
              }
              break;
          }
          if (!scanner.SkipSpaces(ref position) && unit != LengthUnit.None)
          {
            value = new LengthValue(number, unit);
            return null;
          }
        }
        value = null;
        return new FormatException();
      }

      /// <summary>
      /// Used for both grid and XML text, since FormatText is not overridden.
      /// </summary>
      protected override string FormatCore(LengthValue value)
      {
        return value.ToString();
      }

      protected override Exception ValidateValue(SettingsBase settings, LengthValue value)
      {
        // Bounds are compared against BaseValue, and the message shows the bound in points. Both
        // bounds are infinite by default, so no limit applies until Minimum or Maximum is set.
        if (this.minimum > value.BaseValue)
          return new ArgumentOutOfRangeException("value", value, string.Format("Value must be non less than {0}", new LengthValue(this.minimum, LengthUnit.Point)));
        if (this.maximum < value.BaseValue)
          return new ArgumentOutOfRangeException("value", value, string.Format("Value must be non greater than {0}", new LengthValue(this.maximum, LengthUnit.Point)));
        return base.ValidateValue(settings, value);
      }
    }

    protected class DoubleProperty : SettingsProperty<double>
    {
      private double min;
      private double max;

      public double Min
      {
        get
        {
          return this.min;
        }
        set
        {
          this.min = value;
        }
      }

      public double Max
      {
        get
        {
          return this.max;
        }
        set
        {
          this.max = value;
        }
      }

      public DoubleProperty(string name, int key, double defaultValue)
        : base(name, key, defaultValue)
      {
        this.min = double.NegativeInfinity;
        this.max = double.PositiveInfinity;
      }

      protected override Exception ValidateValue(SettingsBase settings, double value)
      {
        // Bounds default to the infinities, so every non-NaN value passes until Min or Max is set.
        // Bounds in the message are formatted with FormatNumber and 2 decimals.
        if (this.min > value)
          return new ArgumentOutOfRangeException("value", value, string.Format("Value must be non less than {0}", EqualityHelper.FormatNumber(this.min, 2)));
        if (this.max < value)
          return new ArgumentOutOfRangeException("value", value, string.Format("Value must be non greater than {0}", EqualityHelper.FormatNumber(this.max, 2)));
        return base.ValidateValue(settings, value);
      }

      /// <summary>
      /// Shared by grid and XML text, so both show two decimals.
      /// </summary>
      protected override string FormatCore(double value)
      {
        return EqualityHelper.FormatNumber(value, 2);
      }

      protected override Exception ParseCore(string text, out double value)
      {
        DataSpan scanner = (DataSpan) text;
        int position = 0;
        // Fails unless the scanner reads a number and the SkipSpaces checks around it succeed. A
        // failed parse sets the out value to NaN.
        if (scanner.SkipSpaces(ref position) && scanner.ReadNumber(ref position, out value) && !scanner.SkipSpaces(ref position))
          return null;
        value = double.NaN;
        return new FormatException("data");
      }
    }

    /// <summary>
    /// Parsing never fails, so any XML text is accepted as it is; an empty value is never written
    /// back, because WriteXml skips empty text.
    /// </summary>
    protected class StringProperty : SettingsProperty<string>
    {
      public StringProperty(string name, int key, string defaultValue)
        : base(name, key, defaultValue)
      {
      }

      protected override Exception ParseCore(string text, out string value)
      {
        value = text;
        return null;
      }

      protected override string FormatCore(string value)
      {
        return value;
      }
    }

    /// <summary>
    /// Adds no behavior to StringProperty; only the type differs.
    /// </summary>
    protected class IccProfileProperty : StringProperty
    {
      public IccProfileProperty(string name, int key, string defaultValue)
        : base(name, key, defaultValue)
      {
      }
    }

    /// <summary>
    /// Reads and writes go to the Getter and Setter delegates instead of the values map, so
    /// inheritance, the read-only flag and ValidateValue are all bypassed; a missing delegate
    /// throws InvalidOperationException.
    /// </summary>
    protected class CallbackStringProperty : SettingsProperty<string>
    {
      public ValueGetter<string> Getter;
      public ValueSetter<string> Setter;

      public CallbackStringProperty(string name, int key, string defaultValue)
        : base(name, key, defaultValue)
      {
      }

      public override string GetValue(SettingsBase settings)
      {
        if (this.Getter != null)
          return this.Getter(settings);
        throw new InvalidOperationException();
      }

      public override void SetValue(SettingsBase settings, string value)
      {
        if (this.Setter != null)
          this.Setter(settings, value);
        else
          throw new InvalidOperationException();
      }

      protected override string FormatCore(string value)
      {
        return value;
      }

      protected override Exception ParseCore(string text, out string value)
      {
        value = text;
        return null;
      }

      /// <summary>
      /// ParseText throws and FormatText returns null, so WriteXml never writes this property, and
      /// ReadXml throws if it is among SerializedProperties and its name appears in the section.
      /// </summary>
      protected override Exception ParseText(string text, out string value)
      {
        throw new InvalidOperationException();
      }

      protected override string FormatText(string value)
      {
        return null;
      }

      public override bool CanConvertFromString()
      {
        return this.Setter != null;
      }
    }

    /// <summary>
    /// Signatures for the callback property delegates; they receive the instance being read or
    /// written.
    /// </summary>
    protected delegate T ValueGetter<T>(SettingsBase settings);

    protected delegate void ValueSetter<T>(SettingsBase settings, T value);
  }
}
