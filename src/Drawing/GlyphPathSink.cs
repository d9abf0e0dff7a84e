namespace Dalronia.Drawing
{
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

        public virtual void QuadraticCurveTo(double x1, double y1, double x2, double y2)
        {
            LastX = x2;
            LastY = y2;
        }

        /// <summary>
        /// Closing a figure brings the current point back to its start.
        /// </summary>
        public virtual void ClosePath()
        {
            LastX = StartX;
            LastY = StartY;
        }
    }
}
