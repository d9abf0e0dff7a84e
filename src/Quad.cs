/*
 * Holds four corners as given, with no order or convexity enforced, and derives their bounding box
 * and scaled, shifted copies.
 */
namespace Dalronia
{
    /// <summary>
    /// A quadrilateral kept as its four corners, e.g. a link area after a rotation.
    /// </summary>
    internal class Quad : IGeometry
    {
        private readonly Point2 p0, p1, p2, p3;

        public Quad(Point2 p0, Point2 p1, Point2 p2, Point2 p3)
        {
            this.p0 = p0;
            this.p1 = p1;
            this.p2 = p2;
            this.p3 = p3;
        }

        public double X0 { get { return p0.X; } }
        public double Y0 { get { return p0.Y; } }
        public double X1 { get { return p1.X; } }
        public double Y1 { get { return p1.Y; } }
        public double X2 { get { return p2.X; } }
        public double Y2 { get { return p2.Y; } }
        public double X3 { get { return p3.X; } }
        public double Y3 { get { return p3.Y; } }

        public BoundingBox BBox
        {
            get
            {
                // Starting from an empty box lets the four corners alone set the extent, whatever
                // order they come in.
                BoundingBox box = BoundingBox.Empty();
                box.IncludePoint(p0);
                box.IncludePoint(p1);
                box.IncludePoint(p2);
                box.IncludePoint(p3);
                return box;
            }
        }

        /// <summary>
        /// Scales each corner about the origin, then shifts it: (2, 3) with sx 2, sy -1, tx 10, ty
        /// 5 becomes (14, 2); returns a new Quad.
        /// </summary>
        public IGeometry Transform(double sx, double sy, double tx, double ty)
        {
            return new Quad(new Point2(p0.X * sx + tx, p0.Y * sy + ty), new Point2(p1.X * sx + tx, p1.Y * sy + ty),
                new Point2(p2.X * sx + tx, p2.Y * sy + ty), new Point2(p3.X * sx + tx, p3.Y * sy + ty));
        }
    }
}
