namespace Dalronia.Export.Output.Graphics
{
    using Dalronia.Drawing;
    using Dalronia.Drawing.Colors;

    /// <summary>
    /// How a line is drawn.
    /// </summary>
    internal class StrokeStyle
    {
        internal Color2 color;

        public double Width { get; set; }

        public double MiterLimit { get; set; }

        public LineJoinStyle LineJoin { get; set; }

        public LineCap2 LineCap { get; set; }

        /// <summary>
        /// A solid line has a dash style without dashes.
        /// </summary>
        public DashStyle DashStyle { get; set; } = new DashStyle(null);

        internal StrokeStyle Clone()
        {
            return (StrokeStyle)MemberwiseClone();
        }
    }
}
