/*
 * An immutable gradient end point. The two-coordinate constructors make a plain point, and the
 * three-argument constructor makes a circle for radial gradients.
 */
namespace Dalronia.Drawing.Colors
{
    internal class GradientOrigin
    {
        private readonly bool isRadial;
        private readonly double r;
        private readonly double x;
        private readonly double y;

        public GradientOrigin(double x, double y)
        {
            this.x = x;
            this.y = y;
        }

        public GradientOrigin(double x, double y, double r) 
        {
            this.x = x;
            this.y = y;
            this.r = r;
            this.isRadial = true;
        }

        public GradientOrigin(Point2 point): this(point.X, point.Y)
        {
        }

        public bool IsRadial
        {
            get { return isRadial; }
        }

        public double X
        {
            get { return x; }
        }

        public double Y
        {
            get { return y; }
        }

        /// <summary>
        /// Reading R throws FieldAccessException on a non-radial origin, so check IsRadial first. A
        /// radial origin with radius 0 is still valid.
        /// </summary>
        public double R
        {
            get 
            {
                if (!isRadial)
                    throw new System.FieldAccessException("origin isn't radial");
                
                return r; 
            }

        }
    }
}
