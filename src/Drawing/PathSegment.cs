/*
 * Holds one path operation and its coordinates in a generic numeric type, and Replay hands the
 * operation to a GlyphPathSink with each coordinate turned into a double only as it is passed.
 */
using System.Numerics;

namespace Dalronia.Drawing
{
    /// <summary>
    /// One path operation with its points, which it replays onto a GlyphPathSink.
    /// </summary>
    internal class PathSegment<T> where T : INumberBase<T>
    {
        internal enum Operation
        {
            MoveTo, LineTo, CurveTo, ClosePath, EvenOdd
        }

        private readonly Operation operation;
        private readonly T[] points;

        internal PathSegment(Operation operation, params T[] points)
        {
            this.operation = operation;
            this.points = points;
        }

        public void Replay(GlyphPathSink sink)
        {
            switch (operation)
            {
                case Operation.MoveTo:
                    sink.MoveTo(this[0], this[1]);
                    break;
                case Operation.LineTo:
                    sink.LineTo(this[0], this[1]);
                    break;
                case Operation.CurveTo:
                    // Reads six values in stored order, so a curve segment must be built with six
                    // points; a shorter array throws when the missing index is read.
                    sink.CurveTo(this[0], this[1], this[2], this[3], this[4], this[5]);
                    break;
                case Operation.EvenOdd:
                    sink.SetEvenOddFillMode();
                    break;
                // ClosePath falls here, as would any value not listed above.
                default:
                    sink.ClosePath();
                    break;
            }
        }

        private double this[int index]
        {
            // CreateChecked throws when a value does not fit in a double rather than wrapping it.
            get { return double.CreateChecked(points[index]); }
        }
    }
}
