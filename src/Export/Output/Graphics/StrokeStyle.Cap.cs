namespace Dalronia.Export.Output.Graphics
{
    using Dalronia.Drawing;

    internal partial class StrokeStyle
    {
        public LineCap2 LineCap { get; set; }
    }
}
