using System.Xml;

namespace Dalronia
{
    /// <summary>
    /// A node of the log tree (stage, message, warning or error) that writes and reads itself as
    /// XML. ReadXml starts on the entry's start element and ends on its end tag.
    /// </summary>
    internal interface LogEntry
    {
        void WriteXml(XmlWriter writer);

        void ReadXml(XmlReader reader);
    }

    internal enum LogStageMode
    {
        Normal = 0,
        Invisible,
        Transparent
    }
}
