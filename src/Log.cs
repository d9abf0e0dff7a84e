namespace Dalronia
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The progress and error log of one operation: a tree of weighted stages holding messages,
    /// warnings and errors. A stage's weight is a fraction of its parent stage, and progress is
    /// the completed fraction of the whole operation, from 0 to 1.
    /// </summary>
    internal class Log
    {
        internal enum PriorityEnum
        {
            Message,
            Warning,
            Error
        }

        private readonly List<LogStage> stages = new List<LogStage>();
        private readonly List<int> parents = new List<int>();
        private int current;
        private double completed;

        public Log()
        {
            LogStage root = new LogStage(null, 1, string.Empty);
            root.Start = DateTime.Now;
            root.pendingWeight = 1;
            this.stages.Add(root);
            this.parents.Add(-1);
        }

        /// <summary>
        /// The root stage; its children are the log's top-level stages and entries.
        /// </summary>
        internal LogStage Root
        {
            get { return this.stages[0]; }
        }

        /// <summary>
        /// The completed fraction of the whole operation.
        /// </summary>
        internal double Completed
        {
            get { return this.completed; }
        }

        /// <summary>
        /// Opens a stage under the current one and makes it current. The weight is the fraction
        /// of the current stage that the new stage takes.
        /// </summary>
        public int StartStage(string description, double weight)
        {
            LogStage stage = new LogStage(this.stages[this.current], weight, description);
            stage.Start = DateTime.Now;
            stage.pendingWeight = 1;
            this.stages[this.current].Children.Add(stage);
            this.stages.Add(stage);
            this.parents.Add(this.current);
            this.current = this.stages.Count - 1;
            return this.current;
        }

        /// <summary>
        /// Closes the stage and any of its sub-stages still open, credits the part of it not yet
        /// reported and makes its parent current. A stage that is not open is left alone.
        /// </summary>
        public void EndStage(int stageId)
        {
            if (!this.IsOpen(stageId))
            {
                return;
            }

            int id;
            do
            {
                id = this.current;
                LogStage stage = this.stages[id];
                stage.End = DateTime.Now;
                this.completed += Math.Max(stage.pendingWeight, 0) * stage.cumulativeWeight;
                stage.pendingWeight = 0;
                this.current = this.parents[id];
                this.stages[this.current].pendingWeight -= stage.weight;
            }
            while (id != stageId);
        }

        /// <summary>
        /// Reports a fraction of the current stage as done.
        /// </summary>
        public void Progress(double fraction)
        {
            LogStage stage = this.stages[this.current];
            this.completed += fraction * stage.cumulativeWeight;
            stage.pendingWeight -= fraction;
        }

        /// <summary>
        /// Records the error in the stage and closes it; callers report the error instead of
        /// ending the stage.
        /// </summary>
        public void ReportError(Exception error, int stageId)
        {
            this.Add(this.stages[stageId], new LogError(error.Message, error.GetType().FullName));
            this.EndStage(stageId);
        }

        /// <summary>
        /// Records a message, warning or error in the current stage; an equal entry already there
        /// is counted again instead.
        /// </summary>
        public void Write(PriorityEnum priority, string message, object source)
        {
            string text = source == null ? string.Empty : source.ToString();
            LogEntry entry;
            switch (priority)
            {
                case PriorityEnum.Message:
                    entry = new LogMessage(MessageKind.Unknown, message, text);
                    break;
                case PriorityEnum.Warning:
                    entry = new LogWarning(WarningKind.Unknown, message, text);
                    break;
                default:
                    entry = new LogError(message, text);
                    break;
            }
            this.Add(this.stages[this.current], entry);
        }

        private void Add(LogStage stage, LogEntry entry)
        {
            int index = stage.Children.IndexOf(entry);
            if (index >= 0)
            {
                entry = stage.Children[index];
            }
            else
            {
                stage.Children.Add(entry);
            }

            if (entry is LogMessage)
                ((LogMessage)entry).Count++;
            else if (entry is LogWarning)
                ((LogWarning)entry).Count++;
            else
                ((LogError)entry).Count++;
        }

        private bool IsOpen(int stageId)
        {
            if (stageId <= 0)
            {
                return false;
            }
            for (int id = this.current; id > 0; id = this.parents[id])
            {
                if (id == stageId)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
