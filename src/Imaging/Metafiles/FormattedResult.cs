namespace Dalronia.Imaging.Metafiles
{
    /// <summary>
    /// The document produced from one input source; links and labels record the one they belong
    /// to.
    /// </summary>
    internal class FormattedResult
    {
    }
}
