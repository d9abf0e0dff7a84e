namespace Dalronia.Export.Svg
{
    using System.IO;

    /// <summary>
    /// A writer of a whole document in one output format: Save runs BeginDocument, WritePage for
    /// each page and EndDocument within one log stage.
    /// </summary>
    internal interface DocumentOptions
    {
        bool SupportsAppend { get; }

        void BeginDocument(Stream stream, Log log, double weight);

        void WritePage(Page page);

        void EndDocument();

        void Save(Stream stream, Log log, double weight);
    }
}
