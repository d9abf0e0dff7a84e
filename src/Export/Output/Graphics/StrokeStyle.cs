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

        public LineCap2 LineJoin { get; set; }

        public DashStyle DashStyle { get; set; }

        internal StrokeStyle Clone()
        {
            return (StrokeStyle)MemberwiseClone();
        }
    }
}
