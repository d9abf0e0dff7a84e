namespace Dalronia.Export.Output.Graphics
{
    using Dalronia.Drawing;

    internal partial class GroupElement
    {
        /// <summary>
        /// A group under the state's transform (identity when it has none), clip and visibility.
        /// </summary>
        public GroupElement(Canvas state)
            : this(state.Matrix ?? AffineTransform.Identity, state.Clip, state.Visibility)
        {
        }
    }
}
