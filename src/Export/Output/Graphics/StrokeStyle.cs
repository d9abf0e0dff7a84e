namespace Dalronia.Export.Output.Graphics
{
    using Dalronia.Drawing;
    using Dalronia.Drawing.Colors;

    /// <summary>
    /// How a line is drawn.
    /// </summary>
    internal partial class StrokeStyle
    {
        internal Color2 color;

        public double Width { get; set; }

        public double MiterLimit { get; set; }

        public LineCap2 LineCap { get; set; }

        /// <summary>
        /// The join by the numbers PDF gives joins: Cut for miter, Round, Projecting for bevel.
        /// </summary>
        public LineCap2 LineJoin { get; set; }

        public DashStyle DashStyle { get; set; }

        /// <summary>
        /// The dash style, or a solid line ([] 0) without one.
        /// </summary>
        public DashStyle Dashes
        {
            get { return DashStyle ?? new DashStyle(new double[] { 0 }); }
        }

        internal StrokeStyle Clone()
        {
            return (StrokeStyle)MemberwiseClone();
        }
    }
}
