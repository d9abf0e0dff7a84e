namespace Dalronia.Export.Output.Graphics
{
    internal partial class FillStyle
    {
        /// <summary>
        /// A fill without a colour yet.
        /// </summary>
        public FillStyle()
        {
        }
    }
}
