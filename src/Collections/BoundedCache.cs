namespace Dalronia.Collections
{
    /// <summary>
    /// The table of XML names that the parsers of one dispatcher share, so equal names are one
    /// string. EnableMetadata asks parsers to keep each node's line and column.
    /// </summary>
    internal class BoundedCache : System.Xml.NameTable
    {
        /// <summary>
        /// The table grows as needed, so capacity is only the expected number of names.
        /// </summary>
        public BoundedCache(int capacity, bool enableMetadata)
        {
            EnableMetadata = enableMetadata;
        }

        public bool EnableMetadata { get; set; }
    }
}
