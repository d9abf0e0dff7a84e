namespace Dalronia.Drawing.OptionalContent
{
    using System.Collections.Generic;

    /// <summary>
    /// Layers a reader switches by their usage on an event (View, Print or Export). Filter holds
    /// the categories the reader leaves out; the others are consulted.
    /// </summary>
    internal class OptionalContentAutoState
    {
        private readonly List<OptionalContentEntry> groups = new List<OptionalContentEntry>();

        public string Event { get; set; }

        public UsageCategory Filter { get; set; }

        public List<OptionalContentEntry> Groups
        {
            get { return groups; }
        }
    }
}
