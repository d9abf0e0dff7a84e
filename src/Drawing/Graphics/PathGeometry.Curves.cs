/*
 * Adds arcs, ellipses, circles and quadratic curves to the path through a GlyphPathSink, whose
 * base methods break each shape into moves, lines and cubic curves. One Builder is kept per path.
 * Before each call, Sync feeds it the segments added since its previous use, with recording off,
 * so its current point matches the path's end even after direct MoveTo or LineTo calls. The
 * segments the sink then emits are recorded through the path's own methods, converted to T.
 */
using System.Numerics;

namespace Dalronia.Drawing.Graphics
{
    internal partial class PathGeometry<T>
    {
        private Builder builder;

        /// <summary>
        /// A sink that adds what it is given to the path; it replays the segments added since
        /// its last use first, so it knows the current point.
        /// </summary>
        private sealed class Builder : GlyphPathSink
        {
            private readonly PathGeometry<T> path;
            /// <summary>
            /// Count of segments already fed to the builder; segments are only appended, so Sync
            /// replays just the tail past this index.
            /// </summary>
            private int replayed;
            /// <summary>
            /// While true, the overrides only move the tracked point, because recording a replayed
            /// segment would append it a second time.
            /// </summary>
            private bool replaying;

            public Builder(PathGeometry<T> path)
            {
                this.path = path;
            }

            public Builder Sync()
            {
                replaying = true;
                for (; replayed < path.segments.Count; replayed++)
                    path.segments[replayed].Replay(this);
                replaying = false;
                return this;
            }

            private static T N(double value)
            {
                // Converts with overflow checking, so a coordinate that T cannot hold throws
                // instead of wrapping.
                return T.CreateChecked(value);
            }

            public override void MoveTo(double x, double y)
            {
                if (!replaying)
                    path.MoveTo(N(x), N(y));
                // The base call runs for recorded and replayed segments alike, keeping LastX,
                // LastY, StartX and StartY in step with the path.
                base.MoveTo(x, y);
            }

            public override void LineTo(double x, double y)
            {
                if (!replaying)
                    path.LineTo(N(x), N(y));
                base.LineTo(x, y);
            }

            public override void CurveTo(double x1, double y1, double x2, double y2, double x3, double y3)
            {
                if (!replaying)
                    path.CurveTo(N(x1), N(y1), N(x2), N(y2), N(x3), N(y3));
                base.CurveTo(x1, y1, x2, y2, x3, y3);
            }

            public override void ClosePath()
            {
                if (!replaying)
                    path.ClosePath();
                base.ClosePath();
            }
        }

        private GlyphPathSink Sink()
        {
            if (builder == null)
                builder = new Builder(this);
            // Syncing before every use is needed because MoveTo, LineTo, CurveTo and ClosePath on
            // the path bypass the builder.
            return builder.Sync();
        }

        public void ArcTo(double x1, double y1, double x2, double y2, double rx, double ry, double angle, bool largeArc, bool sweep)
        {
            // The arc's start line is dropped by the inner arc sink, so x1, y1 should equal the
            // path's current point.
            Sink().ArcTo(x1, y1, x2, y2, rx, ry, angle, largeArc, sweep);
        }

        public void EllipticArc(double x, double y, double rx, double ry, double startAngle, double endAngle, bool clockwise)
        {
            Sink().EllipticArc(x, y, rx, ry, startAngle, endAngle, clockwise);
        }

        public void Ellipse(double x, double y, double rx, double ry)
        {
            Sink().Ellipse(x, y, rx, ry);
        }

        public void Circle(double x, double y, double r)
        {
            Sink().Circle(x, y, r);
        }

        public void QuadraticCurveTo(double x1, double y1, double x2, double y2)
        {
            Sink().QuadraticCurveTo(x1, y1, x2, y2);
        }
    }
}
