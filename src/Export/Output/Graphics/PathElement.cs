/*
 * Keeps a painted path with the styles it was painted with, tagged Path; FormObject.Paint builds
 * it from the pending path and passes the state's fill or stroke only for the parts the mode
 * paints.
 */
namespace Dalronia.Export.Output.Graphics
{
    using Dalronia.Drawing;

    /// <summary>
    /// A painted path; a null fill or stroke means that part is not painted.
    /// </summary>
    internal class PathElement : DisposableGraphics
    {
        private readonly PathBase<double> path;
        /// <summary>
        /// Shared with the Canvas, which replaces or clones its styles before any change, so these
        /// stay as they were at paint time.
        /// </summary>
        private readonly FillStyle fill;
        private readonly StrokeStyle stroke;

        public PathElement(PathBase<double> path, FillStyle fill, StrokeStyle stroke)
        {
            this.path = path;
            this.fill = fill;
            this.stroke = stroke;
        }

        public PathBase<double> Path
        {
            get { return path; }
        }

        public FillStyle Fill
        {
            get { return fill; }
        }

        public StrokeStyle Stroke
        {
            get { return stroke; }
        }

        public override GraphicsKind Kind
        {
            get { return GraphicsKind.Path; }
        }
    }
}
