namespace Dalronia.Drawing.OptionalContent
{
    /// <summary>
    /// Says when content is shown: a single layer, or a policy over several.
    /// </summary>
    internal abstract class OptionalContentExpression
    {
        public abstract bool IsVisible(OptionalContentContext context);
    }
}
