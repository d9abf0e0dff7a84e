/*
 * An immutable pair of user-space coordinates with a tolerance test for the origin.
 */
namespace Dalronia
{
    using System;

    /// <summary>
    /// A point in user space.
    /// </summary>
    internal struct Point2
    {
        public static readonly Point2 Zero = new Point2(0, 0);

        private readonly double x;
        private readonly double y;

        public Point2(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public double X
        {
            get { return this.x; }
        }

        public double Y
        {
            get { return this.y; }
        }

        /// <summary>
        /// True when both coordinates lie within 1e-9 of zero, e.g. (1e-10, -5e-10) passes but (0,
        /// 2e-9) does not.
        /// </summary>
        public bool IsAlmostZero()
        {
            return Math.Abs(this.x) < 1e-9 && Math.Abs(this.y) < 1e-9;
        }
    }
}
