namespace Dalronia.Drawing.OptionalContent
{
    using System.Collections.Generic;

    /// <summary>
    /// Layers of which at most one is on: switching one on switches the others off.
    /// </summary>
    internal class OptionalContentRadioGroup
    {
        private readonly List<OptionalContentEntry> items = new List<OptionalContentEntry>();

        public List<OptionalContentEntry> Items
        {
            get { return items; }
        }
    }
}
