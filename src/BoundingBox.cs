/*
 * An axis-aligned rectangle stored as two opposite corners, which can be parsed from "x y width
 * height" text, grown point by point from an empty state, scaled and translated, and compared by
 * value. Edge properties order the corners with min/max, so a box whose corners have been swapped
 * still reports ordered edges. Through IGeometry it exposes its four corners in the order
 * left-bottom, right-bottom, right-top, left-top.
 */
using System;

namespace Dalronia {
    internal class BoundingBox : IGeometry, IExpandable {
        private double xLeftBottom;
        private double yLeftBottom;
        private double xRightTop;
        private double yRightTop;

        public BoundingBox(double xLeftBottom, double yLeftBottom, double xRightTop, double yRightTop) {
            this.xLeftBottom = xLeftBottom;
            this.yLeftBottom = yLeftBottom;
            this.xRightTop = xRightTop;
            this.yRightTop = yRightTop;
        }

        /// <summary>
        /// Reads four numbers in the order x, y, width, height and turns them into corners, so "10
        /// 20 30 40" gives (10,20) and (40,60). Success needs the final SkipSpaces call to return
        /// false, unlike the three before it. On any failure result stays null.
        /// </summary>
        public static bool TryParse(DataSpan text, out BoundingBox result) {
            result = null;

            if (text == null)
                return false;

            int i = 0;
            double xLeftBottom;
            double yLeftBottom;
            double xWidth;
            double yHeight;
            if (text.SkipSpaces(ref i) &&
                text.ReadNumber(ref i, out xLeftBottom) &&
                text.SkipSpaces(ref i) &&
                text.ReadNumber(ref i, out yLeftBottom) &&
                text.SkipSpaces(ref i) &&
                text.ReadNumber(ref i, out xWidth) &&
                text.SkipSpaces(ref i) &&
                text.ReadNumber(ref i, out yHeight) &&
                !text.SkipSpaces(ref i))
            {
                result = new BoundingBox(xLeftBottom, yLeftBottom, xLeftBottom + xWidth, yLeftBottom + yHeight);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Lower corner +infinity and upper corner -infinity, so the first IncludePoint sets all
        /// four values to that point: including (3,5) gives left-bottom (3,5) and right-top (3,5).
        /// </summary>
        public static BoundingBox Empty() {
            return new BoundingBox(double.PositiveInfinity, double.PositiveInfinity, double.NegativeInfinity, double.NegativeInfinity);
        }

        /// <summary>
        /// NaN corners stay NaN through IncludePoint, because Math.Min and Math.Max return NaN when
        /// either argument is NaN.
        /// </summary>
        public static BoundingBox Invalid() {
            return new BoundingBox(double.NaN, double.NaN, double.NaN, double.NaN);
        }

        /// <summary>
        /// True for a box from Empty() until a finite point has been included. NaN corners from
        /// Invalid() do not count as infinite.
        /// </summary>
        public static bool IsInfinite(BoundingBox bbox) {
            return double.IsPositiveInfinity(bbox.xLeftBottom) || double.IsPositiveInfinity(bbox.yLeftBottom) ||
                   double.IsNegativeInfinity(bbox.xRightTop) || double.IsNegativeInfinity(bbox.yRightTop);
        }

        public void IncludePoint(Point2 p) {
            xLeftBottom = Math.Min(p.X, xLeftBottom);
            yLeftBottom = Math.Min(p.Y, yLeftBottom);

            xRightTop = Math.Max(p.X, xRightTop);
            yRightTop = Math.Max(p.Y, yRightTop);
        }

        /// <summary>
        /// Min/max rather than the raw field, because Transform with a negative scale puts the
        /// stored "left-bottom" corner on the right or top.
        /// </summary>
        public double Left {
            get { return Math.Min(xLeftBottom, xRightTop); }
        }

        public double Right {
            get { return Math.Max(xLeftBottom, xRightTop); }
        }

        public double Bottom {
            get { return Math.Min(yLeftBottom, yRightTop); }
        }

        public double Top {
            get { return Math.Max(yLeftBottom, yRightTop); }
        }

        public double Width {
            get { return Math.Abs(xLeftBottom - xRightTop); }
        }

        public double Height {
            get { return Math.Abs(yLeftBottom - yRightTop); }
        }

        #region Matrix transfomations

        double IGeometry.X0 {
            get { return xLeftBottom; }
        }

        double IGeometry.Y0 {
            get { return yLeftBottom; }
        }

        double IGeometry.X1 {
            get { return xRightTop; }
        }

        double IGeometry.Y1 {
            get { return yLeftBottom; }
        }

        double IGeometry.X2 {
            get { return xRightTop; }
        }

        double IGeometry.Y2 {
            get { return yRightTop; }
        }

        double IGeometry.X3 {
            get { return xLeftBottom; }
        }

        double IGeometry.Y3 {
            get { return yRightTop; }
        }

        BoundingBox IGeometry.BBox {
            get { return this; }
        }

        IGeometry IGeometry.Transform(double sx, double sy, double tx, double ty) {
            return Transform(sx, sy, tx, ty);
        }

        /// <summary>
        /// The identity case returns this same instance, so IncludePoint on the result also changes
        /// the original box. Otherwise each corner is mapped as x*sx+tx, y*sy+ty; with sx=-1 the x
        /// values swap sides, which the edge properties absorb.
        /// </summary>
        public BoundingBox Transform(double sx, double sy, double tx, double ty) {
            if (sx == 1 && sy == 1 && tx == 0 && ty == 0)
                return this;
            return new BoundingBox(
                xLeftBottom * sx + tx, yLeftBottom * sy + ty,
                xRightTop * sx + tx, yRightTop * sy + ty);
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Exact comparison of the stored corners. double.Equals treats NaN as equal to NaN, so two
        /// Invalid() boxes are equal. Boxes covering the same area with swapped corners are not
        /// equal.
        /// </summary>
        public bool Equals(BoundingBox other) {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(other, this))
                return true;

            return
                (xLeftBottom.Equals(other.xLeftBottom)) &&
                (yLeftBottom.Equals(other.yLeftBottom)) &&
                (xRightTop.Equals(other.xRightTop)) &&
                (yRightTop.Equals(other.yRightTop));
        }

        public override bool Equals(object obj) {
            return Equals(obj as BoundingBox);
        }

        public override int GetHashCode() {
            return xLeftBottom.GetHashCode() ^ yLeftBottom.GetHashCode() ^ xRightTop.GetHashCode() ^ yRightTop.GetHashCode();
        }

        /// <summary>
        /// Writes the values in the same order that TryParse reads them: left, bottom, width,
        /// height.
        /// </summary>
        public override string ToString() {
            return Formatter.Format("{0} {1} {2} {3}", Left, Bottom, Width, Height);
        }

        #endregion

        /// <summary>
        /// Grows the box to cover a stroke of thickness weight along the segment, without extending
        /// past either end.
        /// </summary>
        public void ExpandAlongSegment(Point2 from, Point2 to, double weight) {
            // A zero-length segment has no direction, so a square of side weight centred on from
            // is included instead.
            if (new Point2(to.X - from.X, to.Y - from.Y).IsAlmostZero()) {
                IncludePoint(new Point2(from.X + weight / 2, from.Y + weight / 2));
                IncludePoint(new Point2(from.X - weight / 2, from.Y - weight / 2));
                return;
            }

            double radius = Math.Sqrt((to.Y - from.Y) * (to.Y - from.Y) + (to.X - from.X) * (to.X - from.X));
            double sin = (to.Y - from.Y) / radius;
            double cos = (to.X - from.X) / radius;
            // (sin, -cos) is the unit normal of the segment. For (0,0)→(10,0) with weight 2, sin=0
            // and cos=1, giving (0,-1), (0,1), (10,-1) and (10,1).
            IncludePoint(new Point2(from.X + weight / 2 * sin, from.Y - weight / 2 * cos));
            IncludePoint(new Point2(from.X - weight / 2 * sin, from.Y + weight / 2 * cos));
            IncludePoint(new Point2(to.X + weight / 2 * sin, to.Y - weight / 2 * cos));
            IncludePoint(new Point2(to.X - weight / 2 * sin, to.Y + weight / 2 * cos));
        }
    }
}
