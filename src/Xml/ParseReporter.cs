using System.Xml;

namespace Dalronia.Xml
{
    /// <summary>
    /// Receives the attribute values no definition accepts and writes each to the log as a
    /// warning, with its place in the source when the reader knows it.
    /// </summary>
    internal class ParseReporter
    {
        private readonly Log log;

        public ParseReporter(Log log)
        {
            this.log = log;
        }

        public void ReportInvalidValue(Tag attribute, string value, IXmlLineInfo lineInfo)
        {
            string message = Formatter.Format("Invalid value \"{0}\" of attribute {1}", value, attribute);
            if (lineInfo != null && lineInfo.HasLineInfo())
                message += Formatter.Format(" at line {0}, position {1}", lineInfo.LineNumber, lineInfo.LinePosition);
            log.Write(Log.PriorityEnum.Warning, message, null);
        }
    }
}
