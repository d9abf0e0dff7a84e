namespace Dalronia.Export.Svg
{
    using System.IO;

    /// <summary>
    /// A writer of a whole document in one output format.
    /// </summary>
    internal interface DocumentOptions
    {
        void Save(Stream stream, Log log, double weight);
    }
}
