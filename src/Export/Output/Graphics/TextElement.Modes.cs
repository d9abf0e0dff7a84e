namespace Dalronia.Export.Output.Graphics
{
    using Dalronia.Drawing;
    using Dalronia.Text;

    internal partial class TextElement
    {
        // The parts each render mode paints; clipping is not kept.
        private static readonly DrawingDefaults[] ModeParts =
        {
            DrawingDefaults.Fill, DrawingDefaults.Stroke, DrawingDefaults.FillStroke, 0
        };

        /// <summary>
        /// Text painted with the state's fill and stroke, in the parts that are both allowed and
        /// painted by the render mode.
        /// </summary>
        public TextElement(TextLayout text, DrawingDefaults parts, Canvas state, TextRenderMode renderMode, AffineTransform transform)
            : this(text, state, transform, parts & ModeParts[(int)renderMode & 3])
        {
        }

        // A part that is not painted has no style.
        private TextElement(TextLayout text, Canvas state, AffineTransform transform, DrawingDefaults painted)
            : this(text, (painted & DrawingDefaults.Fill) != 0 ? state.Fill : null,
                (painted & DrawingDefaults.Stroke) != 0 ? state.Stroke : null, transform, painted)
        {
        }
    }
}
