using System.Collections.Generic;

namespace Dalronia.Configuration
{
  /// <summary>
  /// The settings of one conversion, a section per key; a section never set reads as null.
  /// </summary>
  internal class DocumentConfiguration
  {
    private readonly Dictionary<ConfigurationKey, object> sections = new Dictionary<ConfigurationKey, object>();

    public object this[ConfigurationKey key]
    {
      get
      {
        object section;
        sections.TryGetValue(key, out section);
        return section;
      }
      set { sections[key] = value; }
    }
  }
}
