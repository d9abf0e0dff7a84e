namespace Dalronia.Drawing
{
    /// <summary>
    /// A 2-D affine matrix in PDF and GDI+ order: x' = m11*x + m21*y + dx, y' = m12*x + m22*y + dy.
    /// </summary>
    internal partial class AffineTransform
    {
        private readonly double m11, m12, m21, m22, dx, dy;

        public AffineTransform() : this(1, 0, 0, 1, 0, 0)
        {
        }

        public AffineTransform(double m11, double m12, double m21, double m22, double dx, double dy)
        {
            this.m11 = m11;
            this.m12 = m12;
            this.m21 = m21;
            this.m22 = m22;
            this.dx = dx;
            this.dy = dy;
        }

        /// <summary>
        /// Maps box from onto box to, corner for corner, e.g. (0 0 1 1) onto (10 20 110 70)
        /// scales by 100 and 50 and moves by (10, 20).
        /// </summary>
        public static AffineTransform CreateMapping(BoundingBox from, BoundingBox to)
        {
            double sx = to.Width / from.Width;
            double sy = to.Height / from.Height;
            return new AffineTransform(sx, 0, 0, sy, to.Left - from.Left * sx, to.Bottom - from.Bottom * sy);
        }

        /// <summary>
        /// The result applies other first and then this, so a.Multiply(b) maps p to a(b(p)).
        /// </summary>
        public AffineTransform Multiply(AffineTransform other)
        {
            return new AffineTransform(
                m11 * other.m11 + m21 * other.m12, m12 * other.m11 + m22 * other.m12,
                m11 * other.m21 + m21 * other.m22, m12 * other.m21 + m22 * other.m22,
                m11 * other.dx + m21 * other.dy + dx, m12 * other.dx + m22 * other.dy + dy);
        }

        /// <summary>
        /// A singular matrix gives infinite or NaN entries.
        /// </summary>
        public AffineTransform Invert()
        {
            double det = m11 * m22 - m12 * m21;
            return new AffineTransform(
                m22 / det, -m12 / det, -m21 / det, m11 / det,
                (m21 * dy - m22 * dx) / det, (m12 * dx - m11 * dy) / det);
        }

        public static readonly AffineTransform Identity = new AffineTransform();

        public double M11 { get { return m11; } }
        public double M12 { get { return m12; } }
        public double M21 { get { return m21; } }
        public double M22 { get { return m22; } }
        public double OffsetX { get { return dx; } }
        public double OffsetY { get { return dy; } }

        /// <summary>
        /// second applied first and then first: Multiply(a, b) = a.Multiply(b).
        /// </summary>
        public static AffineTransform Multiply(AffineTransform first, AffineTransform second)
        {
            return first.Multiply(second);
        }

        public static bool IsIdentity(AffineTransform t)
        {
            return t.m11 == 1 && t.m12 == 0 && t.m21 == 0 && t.m22 == 1 && t.dx == 0 && t.dy == 0;
        }

        public Point2 Transform(double x, double y)
        {
            return new Point2(m11 * x + m21 * y + dx, m12 * x + m22 * y + dy);
        }

        public void Transform(ref double x, ref double y)
        {
            double tx = m11 * x + m21 * y + dx;
            y = m12 * x + m22 * y + dy;
            x = tx;
        }

        public Point2 Transform(Point2 point)
        {
            return Transform(point.X, point.Y);
        }

        /// <summary>
        /// The four corners are mapped one by one, so a turned box stays a true quadrilateral.
        /// </summary>
        public IGeometry Transform(IGeometry area)
        {
            return new Quad(Transform(area.X0, area.Y0), Transform(area.X1, area.Y1), Transform(area.X2, area.Y2), Transform(area.X3, area.Y3));
        }

        /// <summary>
        /// A length scaled by the mean of the two axis scales (the root of the determinant), e.g. 2 for
        /// a uniform scale by 2 whatever the rotation.
        /// </summary>
        public double TransformDistance(double distance)
        {
            return distance * System.Math.Sqrt(System.Math.Abs(m11 * m22 - m12 * m21));
        }

        public static explicit operator System.Drawing.Drawing2D.Matrix(AffineTransform t)
        {
            return new System.Drawing.Drawing2D.Matrix((float)t.m11, (float)t.m12, (float)t.m21, (float)t.m22, (float)t.dx, (float)t.dy);
        }
    }
}
