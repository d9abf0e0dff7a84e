/*
 * A node in a tree of log entries that records one timed stage. It holds a description, a display
 * mode, start and end times and child entries, plus a weight whose product with its ancestors'
 * weights is fixed as cumulativeWeight. WriteXml emits a "log-stage" element with attributes and
 * then writes the children. ReadXml rebuilds that tree, creating each child by element name and
 * letting it read itself.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Runtime.Serialization;

namespace Dalronia
{
    internal class LogStage : LogEntry
    {
        /// <summary>
        /// Weight relative to the parent. For example, weight 0.4 under a parent with cumulative
        /// weight 0.5 gives 0.2. Changing weight later does not update cumulativeWeight.
        /// </summary>
        internal double weight;
        internal readonly double cumulativeWeight;
        internal double pendingWeight;
        private readonly List<LogEntry> children = new List<LogEntry>();
        private string description;
        private LogStageMode mode;
        internal DateTime startTime;
        internal DateTime endTime;

        internal LogStage(LogStage parent, double weight, string description)
        {
            this.weight = weight;
            this.description = description;

            if (parent == null)
                cumulativeWeight = weight;
            else
                cumulativeWeight = weight * parent.cumulativeWeight;
        }

        /// <summary>
        /// Makes a root stage with weight 0. ReadXml uses it for nested stages, so stages read back
        /// have cumulativeWeight 0.
        /// </summary>
        internal LogStage() : this(null, 0, "")
        { }


        #region Properties

        public DateTime Start
        {
            get { return startTime; }
            set { startTime = value; }
        }

        public DateTime End
        {
            get { return endTime; }
            set { endTime = value; }
        }

        public string Description
        {
            get { return description; }
        }

        public LogStageMode Mode
        {
            get { return mode; }
            set { mode = value; }
        }

        public TimeSpan TimeUsed
        {
            // Negative if End precedes Start, including when End was never set.
            get { return endTime - startTime; }
        }

        public List<LogEntry> Children
        {
            get { return children; }
        }

        #endregion

        public override string ToString()
        {
            // For example, "Stage: Parse(time used : 1.250sec)".
            return string.Format("Stage: {0}(time used : {1:f3}sec)",
                description, TimeUsed.TotalSeconds);
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("log-stage");
            writer.WriteAttributeString("description", description);
            writer.WriteAttributeString("mode", GetModeName());
            // Times are written with DateTime.ToString in the current culture and read back with
            // TryParse, which also uses the current culture.
            writer.WriteAttributeString("start-time", startTime.ToString());
            writer.WriteAttributeString("end-time", endTime.ToString());

            foreach (LogEntry item in children)
            {
                item.WriteXml(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects the reader on this stage's start element. It leaves the reader on the matching
        /// end element, or on the element itself when it is empty.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            description = reader.GetAttribute("description");
            mode = ParseMode(reader.GetAttribute("mode"));

            // A missing or unparsable time falls back to the current time.
            if (!DateTime.TryParse(reader.GetAttribute("start-time"), out startTime))
                startTime = DateTime.Now;
            if (!DateTime.TryParse(reader.GetAttribute("end-time"), out endTime))
                endTime = DateTime.Now;

            // A self-closing element has no children and no end tag, so reading further would
            // consume the parent's content.
            if (reader.IsEmptyElement)
                return;

            // The loop begins on the first node inside the stage; each child's ReadXml ends on the
            // child's end tag, which the read at the bottom of the loop moves past.
            reader.Read();
            while (true)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        string name = reader.Name;
                        LogEntry item;

                        switch (name)
                        {
                            case "log-stage": item = new LogStage(); break;
                            case "log-message": item = new LogMessage(); break;
                            case "log-warning": item = new LogWarning(); break;
                            case "log-error": item = new LogError(); break;

                            default:
                                // Any element name other than the four entry types is rejected.
                                throw new SerializationException("Corrupted file.");
                        }

                        item.ReadXml(reader);
                        children.Add(item);
                        break;

                    case XmlNodeType.EndElement:
                        // Returns on this stage's end tag, leaving the caller's read to step past
                        // it.
                        return;

                    case XmlNodeType.Whitespace:
                    case XmlNodeType.SignificantWhitespace:
                    case XmlNodeType.Comment:
                        break;

                    default:
                        // Text, CDATA and other node types inside a stage are rejected.
                        throw new SerializationException("Corrupted file.");
                }

                // End of input before the end tag ends the read with no error.
                if (!reader.Read())
                    break;
            }
        }

        /// <summary>
        /// Throws for any mode other than the three named ones, so WriteXml fails for them.
        /// </summary>
        private string GetModeName()
        {
            switch(mode)
            {
                case LogStageMode.Invisible: return "invisible";
                case LogStageMode.Normal: return "normal";
                case LogStageMode.Transparent: return "transparent";
                default: throw new NotImplementedException("LogStage.");
            }
        }

        /// <summary>
        /// A missing or empty mode reads as Normal; an unknown name throws.
        /// </summary>
        private LogStageMode ParseMode(string value)
        {
            if (string.IsNullOrEmpty(value))
                return LogStageMode.Normal;

            switch (value)
            {
                case "invisible": return LogStageMode.Invisible;
                case "normal": return LogStageMode.Normal;
                case "transparent": return LogStageMode.Transparent;
                default: throw new NotImplementedException("LogStage.");
            }
        }
    }
}
