namespace Dalronia.Export.Output.Graphics
{
    internal partial class Canvas
    {
        public Canvas()
        {
        }

        public Canvas(FillStyle fill, StrokeStyle stroke)
        {
            this.fill = fill;
            this.stroke = stroke;
        }
    }
}
