/*
 * Keeps laid-out text with its transform from text space, its fill and stroke styles and the parts
 * it paints, tagged Text. The constructors in the other partial part narrow the requested parts by
 * the render mode and pass a null style for each part left unpainted before calling this
 * constructor.
 */
namespace Dalronia.Export.Output.Graphics
{
    using Dalronia.Drawing;
    using Dalronia.Text;

    /// <summary>
    /// A line of text placed by a transform from text space; a null fill or stroke means that part
    /// is not painted.
    /// </summary>
    internal partial class TextElement : DisposableGraphics
    {
        private readonly TextLayout text;
        private readonly FillStyle fill;
        private readonly StrokeStyle stroke;
        private readonly AffineTransform transform;
        /// <summary>
        /// Fill and Stroke flags of the painted parts; for example, render mode 2 with parts Fill
        /// gives Fill &amp; FillStroke, which leaves only Fill.
        /// </summary>
        private readonly DrawingDefaults renderingMode;

        public TextElement(TextLayout text, FillStyle fill, StrokeStyle stroke, AffineTransform transform, DrawingDefaults renderingMode)
        {
            this.text = text;
            this.fill = fill;
            this.stroke = stroke;
            this.transform = transform;
            this.renderingMode = renderingMode;
        }

        public TextLayout Text
        {
            get { return text; }
        }

        public FillStyle Fill
        {
            get { return fill; }
        }

        public StrokeStyle Stroke
        {
            get { return stroke; }
        }

        public AffineTransform Transform
        {
            get { return transform; }
        }

        public DrawingDefaults RenderingMode
        {
            get { return renderingMode; }
        }

        public override GraphicsKind Kind
        {
            get { return GraphicsKind.Text; }
        }
    }
}
