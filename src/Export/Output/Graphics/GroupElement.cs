namespace Dalronia.Export.Output.Graphics
{
    using System.Collections.Generic;
    using Dalronia.Drawing;
    using Dalronia.Drawing.Graphics;
    using Dalronia.Drawing.OptionalContent;

    /// <summary>
    /// Elements drawn under one transform, clip and visibility; disposing the group disposes them.
    /// </summary>
    internal partial class GroupElement : DisposableGraphics
    {
        private AffineTransform transform;
        private GeometryFactory clip;
        private readonly OptionalContentExpression optionalContent;
        private readonly List<DisposableGraphics> children = new List<DisposableGraphics>();

        /// <summary>
        /// A null clip means no clipping and a null expression means always visible.
        /// </summary>
        public GroupElement(AffineTransform transform, GeometryFactory clip, OptionalContentExpression optionalContent)
        {
            this.transform = transform;
            this.clip = clip;
            this.optionalContent = optionalContent;
        }

        public AffineTransform Transform
        {
            get { return transform; }
            set { transform = value; }
        }

        public GeometryFactory Clip
        {
            get { return clip; }
            set { clip = value; }
        }

        public OptionalContentExpression OptionalContent
        {
            get { return optionalContent; }
        }

        public List<DisposableGraphics> Children
        {
            get { return children; }
        }

        /// <summary>
        /// A soft mask over the group; with a Flatness other than -1 it stands for that constant
        /// opacity instead.
        /// </summary>
        public Dalronia.Export.Svg.StatefulGraphics Mask { get; set; }

        public override GraphicsKind Kind
        {
            get { return GraphicsKind.Group; }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !disposed)
            {
                foreach (DisposableGraphics child in children)
                    child.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
