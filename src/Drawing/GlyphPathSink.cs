namespace Dalronia.Drawing
{
    using System;

    /// <summary>
    /// Receives path operations. The base only tracks the current point (LastX, LastY) and the
    /// start of the open figure (StartX, StartY), so overriders call it to keep them.
    /// </summary>
    internal abstract class GlyphPathSink
    {
        protected double StartX, StartY, LastX, LastY;

        public virtual void MoveTo(double x, double y)
        {
            StartX = LastX = x;
            StartY = LastY = y;
        }

        public virtual void LineTo(double x, double y)
        {
            LastX = x;
            LastY = y;
        }

        public virtual void CurveTo(double x1, double y1, double x2, double y2, double x3, double y3)
        {
            LastX = x3;
            LastY = y3;
        }

        /// <summary>
        /// Closing a figure brings the current point back to its start.
        /// </summary>
        public virtual void ClosePath()
        {
            LastX = StartX;
            LastY = StartY;
        }

        /// <summary>
        /// Marks the path to be filled with the even-odd rule instead of nonzero.
        /// </summary>
        public virtual void SetEvenOddFillMode()
        {
        }

        /// <summary>
        /// The control point is raised to cubic form: each cubic control lies 2/3 of the way from an
        /// end point to the quadratic one.
        /// </summary>
        public virtual void QuadraticCurveTo(double x1, double y1, double x2, double y2)
        {
            CurveTo(LastX + 2.0 / 3.0 * (x1 - LastX), LastY + 2.0 / 3.0 * (y1 - LastY),
                x2 + 2.0 / 3.0 * (x1 - x2), y2 + 2.0 / 3.0 * (y1 - y2), x2, y2);
        }

        /// <summary>
        /// A closed figure running counter-clockwise from the first corner.
        /// </summary>
        public virtual void Rect(double left, double bottom, double right, double top)
        {
            MoveTo(left, bottom);
            LineTo(right, bottom);
            LineTo(right, top);
            LineTo(left, top);
            ClosePath();
        }

        public virtual void Circle(double x, double y, double r)
        {
            Ellipse(x, y, r, r);
        }

        public virtual void Ellipse(double x, double y, double rx, double ry)
        {
            MoveTo(x + rx, y);
            EllipticArc(x, y, rx, ry, 0, 2 * Math.PI, false);
            ClosePath();
        }

        public virtual void Arc(double x, double y, double r, double startAngle, double endAngle, bool clockwise)
        {
            EllipticArc(x, y, r, r, startAngle, endAngle, clockwise);
        }

        /// <summary>
        /// Angles are in radians from the x axis. The arc joins the current point with a line to its
        /// start and is drawn as cubic pieces of at most a quarter turn each.
        /// </summary>
        public virtual void EllipticArc(double x, double y, double rx, double ry, double startAngle, double endAngle, bool clockwise)
        {
            double sweep = endAngle - startAngle;
            if (clockwise && sweep > 0)
                sweep -= 2 * Math.PI;
            else if (!clockwise && sweep < 0)
                sweep += 2 * Math.PI;
            double sx = x + rx * Math.Cos(startAngle), sy = y + ry * Math.Sin(startAngle);
            if (sx != LastX || sy != LastY)
                LineTo(sx, sy);
            int count = Math.Max(1, (int)Math.Ceiling(Math.Abs(sweep) / (Math.PI / 2) - 1e-9));
            double step = sweep / count;
            double k = 4.0 / 3.0 * Math.Tan(step / 4);
            for (int i = 0; i < count; i++)
            {
                double a = startAngle + i * step, b = a + step;
                CurveTo(x + rx * (Math.Cos(a) - k * Math.Sin(a)), y + ry * (Math.Sin(a) + k * Math.Cos(a)),
                    x + rx * (Math.Cos(b) + k * Math.Sin(b)), y + ry * (Math.Sin(b) - k * Math.Cos(b)),
                    x + rx * Math.Cos(b), y + ry * Math.Sin(b));
            }
        }

        /// <summary>
        /// An SVG-style arc from (x1, y1) to (x2, y2) on an ellipse with radii rx, ry turned by angle
        /// degrees. Radii too small to reach are scaled up, as SVG requires.
        /// </summary>
        public virtual void ArcTo(double x1, double y1, double x2, double y2, double rx, double ry, double angle, bool largeArc, bool sweep)
        {
            rx = Math.Abs(rx);
            ry = Math.Abs(ry);
            if (rx == 0 || ry == 0 || (x1 == x2 && y1 == y2))
            {
                LineTo(x2, y2);
                return;
            }
            double phi = angle * Math.PI / 180, cos = Math.Cos(phi), sin = Math.Sin(phi);
            double dx = (x1 - x2) / 2, dy = (y1 - y2) / 2;
            double px = cos * dx + sin * dy, py = -sin * dx + cos * dy;
            double scale = px * px / (rx * rx) + py * py / (ry * ry);
            if (scale > 1)
            {
                rx *= Math.Sqrt(scale);
                ry *= Math.Sqrt(scale);
            }
            double numerator = rx * rx * ry * ry - rx * rx * py * py - ry * ry * px * px;
            double root = Math.Sqrt(Math.Max(0, numerator / (rx * rx * py * py + ry * ry * px * px)));
            if (largeArc == sweep)
                root = -root;
            double cx = root * rx * py / ry, cy = -root * ry * px / rx;
            double start = Math.Atan2((py - cy) / ry, (px - cx) / rx);
            double end = Math.Atan2((-py - cy) / ry, (-px - cx) / rx);
            // The arc is built around the origin in the ellipse's own axes, then turned and moved.
            var arc = new ArcSink(this, cos, sin, cos * cx - sin * cy + (x1 + x2) / 2, sin * cx + cos * cy + (y1 + y2) / 2);
            arc.EllipticArc(0, 0, rx, ry, start, end, !sweep);
        }

        private sealed class ArcSink : GlyphPathSink
        {
            private readonly GlyphPathSink target;
            private readonly double cos, sin, tx, ty;

            public ArcSink(GlyphPathSink target, double cos, double sin, double tx, double ty)
            {
                this.target = target;
                this.cos = cos;
                this.sin = sin;
                this.tx = tx;
                this.ty = ty;
            }

            public override void LineTo(double x, double y)
            {
                // The arc starts at (x1, y1), which callers pass as the current point.
            }

            public override void CurveTo(double x1, double y1, double x2, double y2, double x3, double y3)
            {
                target.CurveTo(cos * x1 - sin * y1 + tx, sin * x1 + cos * y1 + ty, cos * x2 - sin * y2 + tx,
                    sin * x2 + cos * y2 + ty, cos * x3 - sin * y3 + tx, sin * x3 + cos * y3 + ty);
            }
        }

        public virtual double LineWidth { get; set; }

        public virtual double DashOffset { get; set; }

        public virtual double OffsetX { get; set; }

        public virtual double OffsetY { get; set; }
    }
}
