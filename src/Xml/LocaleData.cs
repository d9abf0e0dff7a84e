using System.Collections.Generic;
using System.Globalization;

namespace Dalronia.Xml
{
    /// <summary>
    /// The locales documents may name, read from the embedded locales.xml: each locale's id with
    /// the culture that formats its numbers and dates.
    /// </summary>
    internal class LocaleData
    {
        private readonly Dictionary<string, CultureInfo> cultures = new Dictionary<string, CultureInfo>(System.StringComparer.OrdinalIgnoreCase);

        public static LocaleData Create(System.Xml.XmlReader reader)
        {
            LocaleData data = new LocaleData();
            while (reader.ReadToFollowing("locale"))
            {
                string id = reader.GetAttribute("id");
                data.cultures[id] = CultureInfo.GetCultureInfo(reader.GetAttribute("culture") ?? id);
            }
            return data;
        }
    }
}
