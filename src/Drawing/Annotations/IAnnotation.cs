namespace Dalronia.Drawing.Annotations
{
    /// <summary>
    /// Something placed on a page over its content, such as a link.
    /// </summary>
    internal interface IAnnotation
    {
    }
}
