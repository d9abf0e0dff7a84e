namespace Dalronia.Drawing.OptionalContent
{
    using System.Collections.Generic;

    /// <summary>
    /// A configuration of the layers: which are on when the document opens. A null base state
    /// means on, as in PDF.
    /// </summary>
    internal class OptionalContentGroup
    {
        private readonly Dictionary<OptionalContentEntry, bool> states = new Dictionary<OptionalContentEntry, bool>();

        private readonly List<OptionalContentEntry> locked = new List<OptionalContentEntry>();
        private readonly List<OptionalContentRadioGroup> radioGroups = new List<OptionalContentRadioGroup>();
        private readonly List<OptionalContentAutoState> autoStates = new List<OptionalContentAutoState>();

        public string Name { get; set; }

        public string Creator { get; set; }

        /// <summary>
        /// How a reader lists the layers; null leaves it to the reader.
        /// </summary>
        public OrderEntry Order { get; set; }

        /// <summary>
        /// Layers the user cannot switch.
        /// </summary>
        public List<OptionalContentEntry> Locked
        {
            get { return locked; }
        }

        public List<OptionalContentRadioGroup> RadioGroups
        {
            get { return radioGroups; }
        }

        public List<OptionalContentAutoState> AutoStates
        {
            get { return autoStates; }
        }

        public bool? BaseState { get; set; }

        /// <summary>
        /// Layers whose state differs from the base state.
        /// </summary>
        public Dictionary<OptionalContentEntry, bool> States
        {
            get { return states; }
        }
    }
}
