namespace Dalronia.Drawing.OptionalContent
{
    using System.Collections.Generic;

    /// <summary>
    /// One node of the layer list a reader shows: a layer (Group), or a labelled or unlabelled
    /// list of nodes below the layer before it.
    /// </summary>
    internal class OrderEntry
    {
        private readonly List<OrderEntry> items = new List<OrderEntry>();

        public object Group { get; set; }

        public string Label { get; set; }

        public IList<OrderEntry> Items
        {
            get { return items; }
        }
    }
}
