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
    }
}
