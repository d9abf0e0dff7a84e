namespace Dalronia.Xml
{
    /// <summary>
    /// The locale table read from the embedded locales.xml.
    /// </summary>
    internal class LocaleData
    {
        /// <summary>
        /// A document that is not well-formed XML throws.
        /// </summary>
        public static LocaleData Create(System.Xml.XmlReader reader)
        {
            while (reader.Read())
            {
            }
            return new LocaleData();
        }
    }
}
