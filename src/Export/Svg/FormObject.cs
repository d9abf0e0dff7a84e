namespace Dalronia.Export.Svg
{
    using System.IO;
    using Dalronia.Drawing;
    using Dalronia.Drawing.Graphics;
    using Dalronia.Export.Output.Graphics;

    /// <summary>
    /// One drawing layer of a page or form. Path calls build the pending path; paint, image, text
    /// and form calls add elements to its content, in a group that carries the parent's current
    /// transform, clip and visibility, and grow the parent's bounds.
    /// </summary>
    internal class FormObject : GlyphPathSink
    {
        private readonly Zoom2 zIndex;
        private StatefulGraphics parent;
        private GroupElement content = new GroupElement(AffineTransform.Identity, null, null);
        private GroupElement group;
        private PathGeometry<double> path = new PathGeometry<double>();

        public FormObject(StatefulGraphics parent, Zoom2 zIndex)
        {
            this.parent = parent;
            this.zIndex = zIndex;
        }

        public Zoom2 ZIndex
        {
            get { return zIndex; }
        }

        public StatefulGraphics Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        public GroupElement Content
        {
            get { return content; }
            set { content = value; }
        }

        /// <summary>
        /// The path built so far and not yet painted; clipping takes it from here.
        /// </summary>
        public PathGeometry<double> PendingClip
        {
            get { return path; }
            set { path = value; }
        }

        public override void MoveTo(double x, double y)
        {
            path.MoveTo(x, y);
            base.MoveTo(x, y);
        }

        public override void LineTo(double x, double y)
        {
            path.LineTo(x, y);
            base.LineTo(x, y);
        }

        public override void CurveTo(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            path.CurveTo(x1, y1, x2, y2, x3, y3);
            base.CurveTo(x1, y1, x2, y2, x3, y3);
        }

        public override void ClosePath()
        {
            path.ClosePath();
            base.ClosePath();
        }

        public override void SetEvenOddFillMode()
        {
            path.SetEvenOddFillMode();
        }

        public void AddPath(PathSegment<double> segment)
        {
            segment.Replay(this);
        }

        /// <summary>
        /// Paints the pending path and starts a new one. A path painted with neither part, or an
        /// empty one, adds nothing.
        /// </summary>
        public void Paint(DrawingDefaults mode)
        {
            PathGeometry<double> painted = path;
            path = new PathGeometry<double>();
            if (painted.IsEmpty || (mode & DrawingDefaults.FillStroke) == 0)
                return;
            Canvas state = parent.State;
            bool stroke = (mode & DrawingDefaults.Stroke) != 0;
            Add(new PathElement(painted, (mode & DrawingDefaults.Fill) != 0 ? state.Fill : null, stroke ? state.Stroke : null));
            var bounds = new BoundsSink(parent, stroke ? state.LineWidth : 0);
            foreach (PathSegment<double> segment in painted.Segments)
                segment.Replay(bounds);
        }

        public void DrawImage(Image2 image, BoundingBox bounds)
        {
            Add(new BitmapElement(image, bounds));
            AddToBounds(bounds);
        }

        public void LoadImage(Stream stream, BoundingBox bounds)
        {
            DrawImage(new ImageSource(System.Drawing.Image.FromStream(stream)), bounds);
        }

        /// <summary>
        /// The transform takes text space to the current user space.
        /// </summary>
        public void DrawText(Dalronia.Text.TextLayout layout, AffineTransform transform, TextFormat format, DrawingDefaults mode)
        {
            Canvas state = parent.State;
            Add(new TextElement(layout, (mode & DrawingDefaults.Fill) != 0 ? state.Fill : null,
                (mode & DrawingDefaults.Stroke) != 0 ? state.Stroke : null, transform, mode));
        }

        /// <summary>
        /// Fills the text with its baseline starting at (x, y).
        /// </summary>
        public TextElement DrawText(Dalronia.Text.TextLayout layout, double x, double y, TextFormat format)
        {
            TextElement text = new TextElement(layout, parent.State.Fill, null, new AffineTransform(1, 0, 0, 1, x, y), DrawingDefaults.Fill);
            Add(text);
            return text;
        }

        /// <summary>
        /// Places another layer, mapping its parent's box onto bounds.
        /// </summary>
        public void ApplyState(FormObject state, BoundingBox bounds)
        {
            Add(new FormGraphics(state, bounds));
            AddToBounds(bounds);
        }

        /// <summary>
        /// After a restore the next element opens a new group, under the restored state.
        /// </summary>
        public void PopState()
        {
            group = null;
        }

        private void Add(DisposableGraphics element)
        {
            Canvas state = parent.State;
            GeometryFactory clip = state.Clip != null && state.Clip.Items.Count != 0 ? state.Clip : null;
            if (group == null || group.Transform != state.Matrix || group.Clip != clip || group.OptionalContent != state.Visibility)
            {
                group = new GroupElement(state.Matrix, clip, state.Visibility);
                content.Children.Add(group);
            }
            group.Children.Add(element);
        }

        private void AddToBounds(BoundingBox box)
        {
            parent.AddToBounds(box.Left, box.Bottom, 0);
            parent.AddToBounds(box.Right, box.Top, 0);
            parent.AddToBounds(box.Left, box.Top, 0);
            parent.AddToBounds(box.Right, box.Bottom, 0);
        }

        /// <summary>
        /// Grows the parent's bounds by each point of a painted path, control points included.
        /// </summary>
        private sealed class BoundsSink : GlyphPathSink
        {
            private readonly StatefulGraphics target;
            private readonly double weight;

            public BoundsSink(StatefulGraphics target, double weight)
            {
                this.target = target;
                this.weight = weight;
            }

            public override void MoveTo(double x, double y)
            {
                target.AddToBounds(x, y, weight);
            }

            public override void LineTo(double x, double y)
            {
                target.AddToBounds(x, y, weight);
            }

            public override void CurveTo(double x1, double y1, double x2, double y2, double x3, double y3)
            {
                target.AddToBounds(x1, y1, weight);
                target.AddToBounds(x2, y2, weight);
                target.AddToBounds(x3, y3, weight);
            }
        }
    }
}
