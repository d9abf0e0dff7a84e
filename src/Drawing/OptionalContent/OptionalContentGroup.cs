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

        public string Name { get; set; }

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
