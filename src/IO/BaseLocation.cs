namespace Dalronia.IO
{
    /// <summary>
    /// The folder that a document's stored resources, such as its fonts, are found in.
    /// </summary>
    internal class BaseLocation
    {
        public readonly string Folder;

        public BaseLocation(string folder)
        {
            Folder = folder;
        }

        /// <summary>
        /// A location without a folder. The flag is the dispatcher's parser caching, which a
        /// location does not use.
        /// </summary>
        public BaseLocation(bool cacheParsers) : this(null)
        {
        }
    }
}
