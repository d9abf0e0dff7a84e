namespace Dalronia.Export.Output.Graphics
{
    using Dalronia.Drawing;
    using Dalronia.Drawing.Colors;
    using Dalronia.Drawing.Graphics;
    using Dalronia.Drawing.OptionalContent;

    /// <summary>
    /// The graphics state. Its fill and stroke styles are copied before a change, so elements
    /// already drawn keep the styles they were drawn with.
    /// </summary>
    internal partial class Canvas
    {
        private FillStyle fill = new FillStyle(null);
        private StrokeStyle stroke = new StrokeStyle();

        public Canvas()
        {
        }

        /// <summary>
        /// A state painting with these styles (a null stroke keeps the empty one) under the
        /// identity transform, without clip.
        /// </summary>
        public Canvas(FillStyle fill, StrokeStyle stroke)
        {
            this.fill = fill;
            if (stroke != null)
                this.stroke = stroke;
            Matrix = BoundsMatrix = AffineTransform.Identity;
        }

        /// <summary>
        /// Clips of the drawing and of the bounds tracking; Intersect replaces them, never changes
        /// them in place, so a saved state keeps its own.
        /// </summary>
        public GeometryFactory Clip, BoundsClip;

        public AffineTransform Matrix { get; set; }

        /// <summary>
        /// The transform used to grow the bounds; it takes the same changes as Matrix.
        /// </summary>
        public AffineTransform BoundsMatrix { get; set; }

        public OptionalContentExpression Visibility { get; set; }

        public OptionalContentExpression BoundsVisibility { get; set; }

        public FillStyle Fill
        {
            get { return fill; }
        }

        public StrokeStyle Stroke
        {
            get { return stroke; }
        }

        public Color2 FillColor
        {
            set { fill = new FillStyle(value); }
        }

        public Color2 StrokeColor
        {
            set { EditStroke().color = value; }
        }

        public double LineWidth
        {
            get { return stroke.Width; }
            set { EditStroke().Width = value; }
        }

        public double MiterLimit
        {
            set { EditStroke().MiterLimit = value; }
        }

        public LineCap2 LineJoin
        {
            set { EditStroke().LineJoin = value; }
        }

        public DashStyle DashStyle
        {
            set { EditStroke().DashStyle = value; }
        }

        /// <summary>
        /// A pattern has no phase of its own, so it is kept with phase 0: { 3, 1 } becomes
        /// { 3, 1, 0 }.
        /// </summary>
        public DashPattern DashPattern
        {
            set
            {
                double[] dashes = null;
                if (value != null)
                {
                    dashes = new double[value.Dashes.Length + 1];
                    value.Dashes.CopyTo(dashes, 0);
                }
                DashStyle = dashes == null ? null : new DashStyle(dashes);
            }
        }

        private StrokeStyle EditStroke()
        {
            stroke = stroke.Clone();
            return stroke;
        }

        public Canvas Clone()
        {
            return (Canvas)MemberwiseClone();
        }
    }
}
