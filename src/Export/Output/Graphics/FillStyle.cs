namespace Dalronia.Export.Output.Graphics
{
    using Dalronia.Drawing.Colors;

    /// <summary>
    /// How an area is filled.
    /// </summary>
    internal partial class FillStyle
    {
        internal Color2 color;

        public FillStyle(Color2 color)
        {
            this.color = color;
        }
    }
}
