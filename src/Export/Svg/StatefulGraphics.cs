/*
 * Records vector drawing for an export target, splitting the work between a stack of Canvas
 * graphics states and a set of form objects keyed by Zoom2. Path building, painting, image and
 * text calls go to whichever form object is active, chosen with SelectState or NestState. Colors,
 * line settings, the matrix, the clip and visibility are kept on the current Canvas instead. Save,
 * BeginOptionalContent, Concatenate and IntersectClip can push a copy of the Canvas onto the
 * stack. Restore, RestoreTo, PopState and Dispose pop it again, and each pop is also passed to
 * every form object. AddToBounds grows a bounding box with what is drawn.
 */
namespace Dalronia.Export.Svg
{
    using System;
    using Dalronia.Drawing;
    using Dalronia.Drawing.Colors;
    using Dalronia.Drawing.Graphics;
    using Dalronia.Drawing.OptionalContent;
    using Dalronia.Pdf.OptionalContent.Collections;
    using Dalronia.Export.Output.Graphics;
    using System.Collections.Generic;
    using Dalronia.Drawing.Annotations;

    /// <summary>
    /// Drawing calls arrive through the GlyphPathSink overrides and through overloads that take
    /// points, which split them into coordinates and call the double versions.
    /// </summary>
    internal class StatefulGraphics : GlyphPathSink
    {
        /// <summary>
        /// Supplies the writer, the color palette, the optional content combiner and the default
        /// graphics state.
        /// </summary>
        private readonly RenderContext context;
        /// <summary>
        /// Starts as whatever the constructor receives; only AddToBounds and the BBox setter change
        /// it.
        /// </summary>
        private BoundingBox bbox;
        private FormObjectCollection states;
        /// <summary>
        /// After a push this is a clone, and the object it was cloned from sits on stateStack.
        /// </summary>
        private Canvas state;
        /// <summary>
        /// Target of every forwarded path, paint, image and text call; starts as the entry for
        /// Zoom2.Empty.
        /// </summary>
        private FormObject activeState;
        public bool hasPendingChanges;
        /// <summary>
        /// Records what the current stack entry has changed since it was pushed or saved;
        /// Concatenate and IntersectClip read it to decide whether to push first.
        /// </summary>
        internal PendingFlags pendingFlags;

        internal StatefulGraphics(
            RenderContext context,
            BoundingBox bbox,
            Canvas state)
        {
            this.context = context;
            this.bbox = bbox;
            this.state = state;
            states = new FormObjectCollection(
                this);
            // Selects the empty-key entry so drawing calls have a target before any SelectState.
            activeState = states[
                Zoom2.Empty];
        }
        private bool disposed;
        private readonly List<IAnnotation> layers = new List<IAnnotation>();
        /// <summary>
        /// Starts at -1 and changes only through the Flatness setter.
        /// </summary>
        private double flatness = -1;

        /// <summary>
        /// Starts like a new form: the default graphics state, the empty-key state active, and
        /// bounds that grow with what is drawn.
        /// </summary>
        public StatefulGraphics(
            RenderContext context)
            : this(context, BoundingBox.Empty(), context.CreateDefaultGraphicsState())
        {
        }
        public RenderContext Context
        {
            get
            {
                return context;
            }
        }

        public virtual SourceResolver Resources
        {
            get
            {
                return context.Writer;
            }
        }
        public BoundingBox BBox
        {
            get
            {
                return bbox;
            }
            set
            {
                bbox = value;
            }
        }
        /// <summary>
        /// The list itself is returned, so callers add to and remove from it directly.
        /// </summary>
        public List<IAnnotation> Layers
        {
            get
            {
                return layers;
            }
        }
        public Canvas State
        {
            get
            {
                return state;
            }
            internal set
            {
                state = value;
            }
        }
        public ColorPalette Colors
        {
            get
            {
                return context.Colors;
            }
        }

        public FormObjectCollection States
        {
            get
            {
                return states;
            }
            internal set
            {
                states = value;
            }
        }

        /// <summary>
        /// The point goes through BoundsMatrix, but the weight is scaled only by Matrix as a
        /// distance. The weight acts as a radius grown around the transformed point.
        /// </summary>
        public void AddToBounds(
            Point2 point, double weight)
        {
            // BoundsMatrix is used for the position, not Matrix, so the two matrices can differ in
            // what they map.
            var transformed = state.BoundsMatrix.Transform(
                point);
            var radius = state.Matrix.TransformDistance(
                weight);
            // Passing the same point as both ends makes the segment a single point, so the box
            // grows only by the radius around it.
            bbox.ExpandAlongSegment(
                transformed, transformed, radius);
        }

        /// <summary>
        /// Same computation as the Point2 overload, with the coordinates passed separately.
        /// </summary>
        public void AddToBounds(
            double x, double y, double weight)
        {
            var point = state.BoundsMatrix.Transform(
                x, y);
            var radius = state.Matrix.TransformDistance(
                weight);
            bbox.ExpandAlongSegment(
                point, point, radius);
        }

        public double Flatness
        {
            get
            {
                return flatness;
            }
            set
            {
                flatness = value;
            }
        }

        public FormObject ActiveState
        {
            get
            {
                return activeState;
            }
            internal set
            {
                activeState = value;
            }
        }

        /// <summary>
        /// Returns the key that was active, so a caller can switch back with it. A null key throws
        /// without naming the parameter.
        /// </summary>
        public virtual Zoom2 SelectState(
            Zoom2 key)
        {
            if (ReferenceEquals(key, null))
            {
                throw new ArgumentNullException();
            }

            // The active form object's ZIndex serves as its key in the collection.
            Zoom2 previous = activeState.ZIndex;
            activeState = states[key];
            return previous;
        }

        public Zoom2 SelectState(double key)
        {
            return SelectState(
                Zoom2.Create(key));
        }

        /// <summary>
        /// With active key A, NestState(k) activates the entry for Zoom2.Create(A, k) and returns
        /// A; calling SelectState(A) then returns to the outer entry.
        /// </summary>
        public virtual Zoom2 NestState(
            Zoom2 key)
        {
            if (ReferenceEquals(key, null))
            {
                throw new ArgumentNullException();
            }

            Zoom2 previous = activeState.ZIndex;
            activeState = states[
                Zoom2.Create(previous, key)];
            return previous;
        }

        public Zoom2 NestState(
            double key)
        {
            return NestState(
                Zoom2.Create(
                    key));
        }

        /// <summary>
        /// Each path call below goes unchanged to the active form object, so changing the active
        /// key between calls sends later segments to a different form object.
        /// </summary>
        public override void CurveTo(
            double x1,
            double y1,
            double x2,
            double y2,
            double x3,
            double y3)
        {
            activeState.CurveTo(
                x1,
                y1,
                x2,
                y2,
                x3,
                y3);
        }

        public override void ArcTo(
            double x1,
            double y1,
            double x2,
            double y2,
            double rx,
            double ry,
            double angle,
            bool largeArc,
            bool sweep)
        {
            activeState.ArcTo(
                x1,
                y1,
                x2,
                y2,
                rx,
                ry,
                angle,
                largeArc,
                sweep);
        }

        public override void LineTo(
            double x,
            double y)
        {
            activeState.LineTo(
                x,
                y);
        }

        /// <summary>
        /// The point overloads call the overridable double versions, so a subclass override still
        /// receives these calls.
        /// </summary>
        public void LineTo(
            Point2 point)
        {
            LineTo(
                point.X,
                point.Y);
        }

        public override void MoveTo(
            double x,
            double y)
        {
            activeState.MoveTo(
                x,
                y);
        }

        public void MoveTo(
            Point2 point)
        {
            MoveTo(
                point.X,
                point.Y);
        }

        public void AddPath(
            PathSegment<double> path)
        {
            activeState.AddPath(path);
        }

        public override void Rect(
            double left,
            double bottom,
            double right,
            double top)
        {
            activeState.Rect(
                left, bottom, right, top);
        }

        public void Rect(
            BoundingBox rect)
        {
            Rect(
                rect.Left,
                rect.Bottom,
                rect.Right,
                rect.Top);
        }

        public override void Circle(
            double x,
            double y,
            double r)
        {
            activeState.Circle(
                x, y, r);
        }

        public void Circle(
            Point2 point, double r)
        {
            Circle(
                point.X, point.Y, r);
        }

        public override void Arc(
            double x,
            double y,
            double r,
            double startAngle,
            double endAngle,
            bool clockwise)
        {
            activeState.Arc(
                x,
                y,
                r,
                startAngle,
                endAngle,
                clockwise);
        }

        public override void Ellipse(double x, double y, double rx, double ry)
        {
            activeState.Ellipse(
                x,
                y,
                rx,
                ry);
        }

        public override void EllipticArc(
            double x,
            double y,
            double rx,
            double ry,
            double startAngle, double endAngle,
            bool clockwise)
        {
            activeState.EllipticArc(
                x,
                y,
                rx,
                ry,
                startAngle,
                endAngle,
                clockwise);
        }

        public void CurveTo(
            Point2 p1,
            Point2 p2,
            Point2 p3)
        {
            CurveTo(
                p1.X,
                p1.Y,
                p2.X,
                p2.Y,
                p3.X,
                p3.Y);
        }

        public override void QuadraticCurveTo(
            double x1,
            double y1,
            double x2,
            double y2)
        {
            activeState.QuadraticCurveTo(
                x1,
                y1,
                x2,
                y2);
        }

        public void QuadraticCurveTo(
            Point2 p1,
            Point2 p2)
        {
            QuadraticCurveTo(
                p1.X,
                p1.Y,
                p2.X,
                p2.Y);
        }

        public override void ClosePath()
        {
            activeState.ClosePath();
        }

        public override void SetEvenOddFillMode()
        {
            activeState.SetEvenOddFillMode();
        }

        /// <summary>
        /// A Canvas stroke with a width at or below 1e-6, such as 0, clears the Stroke bit of mode
        /// before the active form object paints. The check reads the Canvas state, not the active
        /// form object.
        /// </summary>
        public virtual void Paint(
            DrawingDefaults mode)
        {
            if (State.Stroke != null &&
                State.LineWidth <= 1e-6)
            {
                mode &= ~(DrawingDefaults.Stroke);
            }
            activeState.Paint(
                mode);
        }

        /// <summary>
        /// These helpers go through Paint so the zero-width stroke check applies to them too.
        /// </summary>
        public void FillPath()
        {
            Paint(
                DrawingDefaults.Fill);
        }


        public void StrokePath()
        {
            Paint(
                DrawingDefaults.Stroke);
        }

        public void FillStrokePath()
        {
            Paint(
                DrawingDefaults.FillStroke);
        }

        /// <summary>
        /// These properties read and write the active form object, whereas SetLineWidth and the
        /// other setters below change the Canvas state.
        /// </summary>
        public override double LineWidth
        {
            get
            {
                return activeState.LineWidth;
            }
            set
            {
                activeState.LineWidth = value;
            }
        }

        public override double DashOffset
        {
            get
            {
                return activeState.DashOffset;
            }
            set
            {
                activeState.DashOffset = value;
            }
        }

        public override double OffsetX
        {
            get
            {
                return activeState.OffsetX;
            }
            set
            {
                activeState.OffsetX = value;
            }
        }

        public override double OffsetY
        {
            get
            {
                return activeState.OffsetY;
            }
            set
            {
                activeState.OffsetY = value;
            }
        }

        public virtual void DrawImage(
            Image2 image,
            BoundingBox bounds)
        {
            activeState.DrawImage(
                image,
                bounds);
        }

        public virtual void LoadImage(
            System.IO.Stream stream,
            BoundingBox bounds)
        {
            activeState.LoadImage(
                stream,
                bounds);
        }

        /// <summary>
        /// Hands another form object to the active one along with the bounds to place it in.
        /// </summary>
        public virtual void ApplyState(
            FormObject state, BoundingBox bounds)
        {
            activeState.ApplyState(
                state,
                bounds);
        }

        /// <summary>
        /// Copies every form object of source into this one under keys nested in the active key.
        /// With active key A and source keys K1 and K2, they land in Create(A, K1) and Create(A,
        /// K2).
        /// </summary>
        public virtual void AppendState(StatefulGraphics source,
            BoundingBox bounds)
        {
            var previousKey = activeState.ZIndex;
            foreach (var sourceState in source.states)
            {
                SelectState(
                    Zoom2.Create(
                        previousKey,
                        sourceState.ZIndex));
                // ApplyState is called on the form object just selected, so each source entry
                // lands in its own nested entry.
                activeState.ApplyState(
                    sourceState,
                    bounds);
            }
            // Reactivates the key held on entry, even when source has no entries.
            SelectState(previousKey);
        }

        public virtual void DrawText(
            Dalronia.Text.TextLayout layout,
            AffineTransform transform,
            TextFormat format,
            DrawingDefaults mode)
        {
            activeState.DrawText(
                layout,
                transform,
                format,
                mode);
        }

        public virtual TextElement DrawText(
            Dalronia.Text.TextLayout layout,
            double x,
            double y,
            TextFormat format)
        {
            return activeState.DrawText(
                layout,
                x,
                y,
                format);
        }

        /// <summary>
        /// Color and line setters change the current Canvas, so a later pop drops the change
        /// together with that stack entry.
        /// </summary>
        public virtual void SetFillColor(
            Color2 color)
        {
            state.FillColor = color;
        }

        public virtual void SetFillColor(
            Dalronia.Drawing.Colors.Colors color)
        {
            // The named color is looked up in the context's palette.
            state.FillColor = Colors[color];
        }

        public virtual void SetStrokeColor(
            Color2 color)
        {
            state.StrokeColor = color;
        }

        public virtual void SetStrokeColor(
            Dalronia.Drawing.Colors.Colors color)
        {
            state.StrokeColor = Colors[color];
        }


        public virtual void SetLineWidth(
            double width)
        {
            state.LineWidth = width;
        }

        /// <summary>
        /// The params array is wrapped in a DashPattern and passed to the pattern overload, so
        /// overriding that overload covers both.
        /// </summary>
        public virtual void SetDashArray(
            params double[] dashes)
        {
            SetDashArray(
                new DashPattern(
                    dashes));
        }

        public virtual void SetDashArray(
            DashPattern pattern)
        {
            state.DashPattern = pattern;
        }

        public virtual void SetDashPattern(
            DashStyle style)
        {
            state.DashStyle = style;
        }

        public virtual void SetLineJoin(
            LineCap2 join)
        {
            state.LineJoin = join;
        }

        public virtual void SetMiterLimit(double limit)
        {
            state.MiterLimit = limit;
        }

        /// <summary>
        /// An identity matrix changes nothing and leaves the flags as they are.
        /// </summary>
        public virtual void Concatenate(
            AffineTransform matrix)
        {
            if (!AffineTransform.IsIdentity(matrix))
            {
                // If a path or clip is already pending on this entry, a new entry is pushed
                // holding only the Matrix flag, so the matrix change is undone by one pop without
                // touching the earlier entry.
                if ((pendingFlags &
                    (PendingFlags.Path |
                    PendingFlags.Clip)) != 0)
                {
                    PushState();
                    pendingFlags = PendingFlags.Matrix;
                }
                else
                {
                    pendingFlags |= PendingFlags.Matrix;
                }
                // Both matrices take the same product so bounds tracking follows the drawing
                // transform.
                state.Matrix = state.Matrix
                    .Multiply(matrix);
                state.BoundsMatrix = state.BoundsMatrix
                    .Multiply(matrix);
            }
        }

        /// <summary>
        /// Bit flags that combine; a value of 0 means the current entry has no pending change.
        /// </summary>
        [Flags]
        internal enum PendingFlags
        {
            None = 0,
            Path = 0x1,
            Matrix = 0x8,
            Clip = 0x10
        }

        /// <summary>
        /// Pairs a saved Canvas with the flags it had when pushed, so PopState restores both
        /// together.
        /// </summary>
        internal struct SavedState
        {
            internal Canvas State;
            internal PendingFlags Flags;

            public SavedState(Canvas State, PendingFlags Flags)
            {
                this.State = State;
                this.Flags = Flags;
            }
        }

        /// <summary>
        /// Index 0 holds the oldest saved state; the current Canvas is never on this list.
        /// </summary>
        internal List<SavedState>
            stateStack = new List<SavedState>();

        /// <summary>
        /// From a depth of 0, Save pushes, returns 0, and Restore(0) pops back to depth 0. The
        /// flags are cleared so the next matrix or clip change is added to the fresh entry instead
        /// of pushing again.
        /// </summary>
        public virtual int Save()
        {
            PushState();
            pendingFlags = PendingFlags.None;
            return stateStack.Count - 1;
        }

        /// <summary>
        /// Pops until the depth equals index; an index at or above the depth pops nothing.
        /// </summary>
        public virtual void Restore(int index)
        {
            while (stateStack.Count > index)
            {
                PopState();
            }
        }

        /// <summary>
        /// The pending clip is replaced by an empty geometry before the intersection, so a second
        /// call finds nothing to apply.
        /// </summary>
        public virtual void IntersectClip()
        {
            if (!activeState.PendingClip.IsEmpty)
            {
                PathGeometry<double> clip = activeState.PendingClip;
                activeState.PendingClip = new PathGeometry<double>();
                IntersectClip(clip);
            }
        }

        /// <summary>
        /// A null path throws, and an empty path returns without changing the flags or the clip.
        /// </summary>
        public virtual void IntersectClip(
            PathGeometry<double> clipPath)
        {
            if (ReferenceEquals(clipPath, null))
            {
                throw new ArgumentNullException("clipPath");
            }
            if (!clipPath.IsEmpty)
            {
                // Same push rule as Concatenate: a pending path or clip moves this clip onto a new
                // entry whose only flag is Clip.
                if ((pendingFlags &
                    (PendingFlags.Path |
                    PendingFlags.Clip)) != 0)
                {
                    PushState();
                    pendingFlags = PendingFlags.Clip;
                }
                else
                {
                    pendingFlags |= PendingFlags.Clip;
                }
                // Both clips are narrowed through ref, so later bounds calculations respect the
                // same clip as drawing.
                GeometryFactory.Intersect(ref state.Clip, clipPath);
                GeometryFactory.Intersect(ref state.BoundsClip, clipPath);
            }
        }

        /// <summary>
        /// At depth 2, a non-null expression pushes to depth 3 and returns 2. A null one returns 2
        /// without pushing. Either way RestoreTo with the result pops exactly what was begun.
        /// </summary>
        public virtual int BeginOptionalContent(
            OptionalContentExpression expression)
        {
            if (expression != null)
            {
                PushState();
                pendingFlags = PendingFlags.None;
                // The new expression is ANDed with the existing visibility, so nested groups
                // combine instead of replacing each other.
                state.Visibility = context.OC.And(new OptionalContentExpression[] { state.Visibility, expression });
                state.BoundsVisibility = context.OC.And(new OptionalContentExpression[] { state.BoundsVisibility, expression });
                return stateStack.Count - 1;
            }
            return stateStack.Count;
        }

        public virtual void RestoreTo(int index)
        {
            while (stateStack.Count > index)
            {
                PopState();
            }
        }

        /// <summary>
        /// GetStateAt with this value returns the current Canvas rather than a saved one.
        /// </summary>
        public int StackDepth
        {
            get
            {
                return stateStack.Count;
            }
        }

        /// <summary>
        /// The original object is stored on the stack and work continues on the clone, so later
        /// changes never reach the saved entry.
        /// </summary>
        private void PushState()
        {
            var copy = state.Clone();
            stateStack.Add(new SavedState(
                state,
                pendingFlags));
            state = copy;
        }

        /// <summary>
        /// Valid indexes run from 0 to StackDepth. A negative index reaches the list indexer, which
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        internal Canvas GetStateAt(
            int index)
        {
            if (index < stateStack.Count)
            {
                return stateStack[index].State;
            }
            else if (index == stateStack.Count)
            {
                return state;
            }
            throw new ArgumentOutOfRangeException(
                "index");
        }

        public void PopState()
        {
            // The fill and stroke of the Canvas being discarded are released before the saved one
            // replaces it.
            EqualityHelper.Release<FillStyle>(
                state.Fill);
            EqualityHelper.Release<StrokeStyle>(
                state.Stroke);
            // On an empty stack the index is -1 and the list indexer throws
            // ArgumentOutOfRangeException.
            var saved = stateStack[
                stateStack.Count - 1];
            stateStack.RemoveAt(
                stateStack.Count - 1);
            state = saved.State;
            pendingFlags = saved.Flags;
            // Every form object is told to pop as well, whatever its key.
            foreach (var layerState in states)
            {
                layerState.PopState();
            }
        }

        public void Dispose()
        {
            if (!disposed)
            {
                // The flag is set first, so a second Dispose call does nothing.
                disposed = true;
                while (stateStack.Count > 0)
                {
                    PopState();
                }

                foreach (var layerState in states)
                {
                    // Each form object's content is disposed, then its Content and Parent links
                    // are cleared.
                    layerState.Content.Dispose();
                    layerState.Content = null;
                    layerState.Parent = null;
                }
            }
        }
    }
}
