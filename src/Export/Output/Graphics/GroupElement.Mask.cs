namespace Dalronia.Export.Output.Graphics
{
    using Dalronia.Drawing;
    using Dalronia.Export.Svg;

    internal partial class GroupElement
    {
        /// <summary>
        /// A group under the state's transform (identity when it has none), clip and visibility.
        /// </summary>
        public GroupElement(Canvas state)
            : this(state.Matrix ?? AffineTransform.Identity, state.Clip, state.Visibility)
        {
        }

        /// <summary>
        /// The graphics whose content masks the group, or null.
        /// </summary>
        public StatefulGraphics Mask { get; set; }
    }
}
