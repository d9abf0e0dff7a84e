/*
 * Checks that Log weights progress by stage, merges repeated identical entries and closes open
 * stages when an error is reported. It also checks that Log writes its entry tree to XML that
 * reads back unchanged. One Log builds a tree of stages and entries, which the test inspects
 * through Root. Root is then serialized, read into a fresh LogStage, and that copy is serialized
 * again so the two strings can be compared.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Xunit;

namespace Dalronia.Tests
{
    public class LogTests
    {
        [Fact]
        public void StagesProgressEntriesAndXmlRoundTrip()
        {
            Log log = new Log();
            int read = log.StartStage("read", 0.5);
            // Progress is a fraction of the current stage, so half of a stage weighted 0.5 gives
            // 0.5 × 0.5 = 0.25 overall.
            log.Progress(0.5);
            Assert.Equal(0.25, log.Completed, 6);
            int inner = log.StartStage("inner", 0.5);
            log.Write(Log.PriorityEnum.Message, "page read", null);
            // The second identical message is not added as a new child; the first one's Count goes
            // to 2, which is why the inner stage ends with two children, the message and the
            // warning.
            log.Write(Log.PriorityEnum.Message, "page read", null);
            log.Write(Log.PriorityEnum.Warning, "font missing", "Arial");
            log.EndStage(inner);
            log.EndStage(read);
            // Ending a stage credits its whole weight, so closing "read" brings Completed to 0.5
            // even though "inner" reported no progress of its own.
            Assert.Equal(0.5, log.Completed, 6);

            // An error closes its stage and the sub-stages still open in it.
            int write = log.StartStage("write", 0.5);
            log.StartStage("page", 1);
            // Passing the id of "write" closes both "write" and the nested "page"; the error lands
            // after "page" among write's children, hence index 1 below.
            log.ReportError(new InvalidOperationException("disk full"), write);
            Assert.Equal(1.0, log.Completed, 6);
            // With no stage left open, this entry and the next two go under Root as its third to
            // fifth children.
            log.Write(Log.PriorityEnum.Error, "late", "");
            // Entries with an empty or no message are read back too.
            log.Write(Log.PriorityEnum.Warning, "", null);
            log.Write(Log.PriorityEnum.Message, null, null);

            LogStage readStage = (LogStage)log.Root.Children[0];
            LogStage innerStage = (LogStage)readStage.Children[0];
            Assert.Equal(2, innerStage.Children.Count);
            Assert.Equal(2, ((LogMessage)innerStage.Children[0]).Count);
            LogStage writeStage = (LogStage)log.Root.Children[1];
            Assert.Equal("disk full", ((LogError)writeStage.Children[1]).Message);
            Assert.IsType<LogError>(log.Root.Children[2]);

            string xml = Write(log.Root);
            LogStage copy = new LogStage();
            using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
            {
                // ReadXml expects the reader to stand on the root element already.
                reader.MoveToContent();
                copy.ReadXml(reader);
            }
            Assert.Equal(xml, Write(copy));
            Assert.Equal(5, copy.Children.Count);
            Assert.Equal("", ((LogWarning)copy.Children[3]).Message);
            Assert.Equal("Arial", ((LogWarning)((LogStage)((LogStage)copy.Children[0]).Children[0]).Children[1]).Source);
        }

        private static string Write(LogStage stage)
        {
            StringBuilder text = new StringBuilder();
            // Disposing the writer flushes it into the builder, so ToString has to come after the
            // using block.
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                stage.WriteXml(writer);
            }
            return text.ToString();
        }
    }
}
