using System.Collections.Generic;
using System.Numerics;

namespace Dalronia.Drawing.Graphics
{
    /// <summary>
    /// A path built call by call; each call is kept as a segment in call order.
    /// </summary>
    internal partial class PathGeometry<T> : PathBase<T> where T : INumberBase<T>
    {
        private readonly List<PathSegment<T>> segments = new List<PathSegment<T>>();

        public override IEnumerable<PathSegment<T>> Segments
        {
            get { return segments; }
        }

        /// <summary>
        /// What the path shows, for readers of the output (a PDF writes it as a comment).
        /// </summary>
        public string Description { get; set; }

        public void MoveTo(T x, T y)
        {
            segments.Add(new PathSegment<T>(PathSegment<T>.Operation.MoveTo, x, y));
        }

        public void LineTo(T x, T y)
        {
            segments.Add(new PathSegment<T>(PathSegment<T>.Operation.LineTo, x, y));
        }

        public void CurveTo(T x1, T y1, T x2, T y2, T x3, T y3)
        {
            segments.Add(new PathSegment<T>(PathSegment<T>.Operation.CurveTo, x1, y1, x2, y2, x3, y3));
        }

        public void ClosePath()
        {
            segments.Add(new PathSegment<T>(PathSegment<T>.Operation.ClosePath));
        }

        public void SetEvenOddFillMode()
        {
            segments.Add(new PathSegment<T>(PathSegment<T>.Operation.EvenOdd));
        }

        public bool IsEmpty
        {
            get { return segments.Count == 0; }
        }
    }
}
