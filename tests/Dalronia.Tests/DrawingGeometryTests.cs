/*
 * Tests geometry helpers with coordinates worked out by hand. These cover affine transforms, path
 * replay into a sink, per-coordinate length resolution and goto pair equality. Recorder logs every
 * sink call and still calls the base sink, so the sink's own state, such as LastX and LastY after
 * ClosePath, can be checked. BoxResolver supplies a 200 by 100 pt box for percentages and 12 pt
 * for relative units, so each GetX, GetY, GetWidth and GetHeight result can be checked exactly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Dalronia.Drawing;
using Dalronia.Drawing.Graphics;
using Dalronia.Drawing.Jumps;
using Dalronia.Imaging.Metafiles;
using Dalronia.Xml.Attributes;
using Xunit;

namespace Dalronia.Tests
{
    public class DrawingGeometryTests
    {
        private static void AssertPoint(Point2 point, double x, double y)
        {
            Assert.Equal(x, point.X, 9);
            Assert.Equal(y, point.Y, 9);
        }

        [Fact]
        public void TransformsComposeInvertAndMapBoxes()
        {
            AffineTransform scale = new AffineTransform(2, 0, 0, 3, 0, 0);
            AffineTransform move = new AffineTransform(1, 0, 0, 1, 10, 20);
            // a.Multiply(b) applies b first.
            AssertPoint(move.Multiply(scale).Transform(1, 1), 12, 23);
            AssertPoint(scale.Multiply(move).Transform(1, 1), 22, 63);

            AffineTransform turn = new AffineTransform(0, 1, -1, 0, 5, 7);
            // x' = 0*3 - 1*4 + 5 = 1 and y' = 1*3 + 0*4 + 7 = 10.
            AssertPoint(turn.Transform(3, 4), 1, 10);
            AssertPoint(turn.Invert().Transform(1, 10), 3, 4);
            // The rotation and its inverse cancel, leaving the scale: (3,4) becomes (6,12).
            AssertPoint(scale.Multiply(turn).Multiply(turn.Invert()).Transform(3, 4), 6, 12);

            AffineTransform map = AffineTransform.CreateMapping(new BoundingBox(0, 0, 1, 1), new BoundingBox(10, 20, 110, 70));
            AssertPoint(map.Transform(1, 1), 110, 70);
            // The unit box maps onto 100 by 50 starting at (10,20), so (0.5, 0.5) goes to 10+50
            // and 20+25.
            AssertPoint(map.Transform(0.5, 0.5), 60, 45);

            // The explicit conversion to a GDI+ Matrix must map points the same way. The matrix is
            // disposed after use.
            using (System.Drawing.Drawing2D.Matrix matrix = (System.Drawing.Drawing2D.Matrix)turn)
            {
                PointF[] points = { new PointF(3, 4) };
                matrix.TransformPoints(points);
                Assert.Equal(new PointF(1, 10), points[0]);
            }
        }

        private class Recorder : GlyphPathSink
        {
            public readonly StringBuilder Text = new StringBuilder();

            public override void MoveTo(double x, double y) { Text.Append("M " + x + " " + y + " "); base.MoveTo(x, y); }
            public override void LineTo(double x, double y) { Text.Append("L " + x + " " + y + " "); base.LineTo(x, y); }
            public override void CurveTo(double x1, double y1, double x2, double y2, double x3, double y3)
            {
                Text.Append("C " + x1 + " " + y1 + " " + x2 + " " + y2 + " " + x3 + " " + y3 + " ");
                base.CurveTo(x1, y1, x2, y2, x3, y3);
            }
            /// <summary>
            /// The base call runs first, so LastX and LastY show where closing leaves the pen: the
            /// subpath start (1,2).
            /// </summary>
            public override void ClosePath() { base.ClosePath(); Text.Append("Z at " + LastX + " " + LastY); }
        }

        [Fact]
        public void PathReplaysItsSegments()
        {
            PathGeometry<double> path = new PathGeometry<double>();
            path.MoveTo(1, 2);
            path.LineTo(3, 4);
            path.CurveTo(5, 6, 7, 8, 9, 10);
            path.ClosePath();
            Recorder sink = new Recorder();
            foreach (PathSegment<double> segment in path.Segments)
                segment.Replay(sink);
            Assert.Equal("M 1 2 L 3 4 C 5 6 7 8 9 10 Z at 1 2", sink.Text.ToString());
        }

        /// <summary>
        /// Percentages of x and width resolve against a 200 pt wide box, of y and height against
        /// its 100 pt height; one relative unit is 12 pt.
        /// </summary>
        private class BoxResolver : LengthResolver
        {
            private readonly BoundingBox box = new BoundingBox(50, 50, 250, 150);

            public BoxResolver()
            {
                // Percent gets a fixed factor of 0.01, which GetCustomLength uses (0.5 for 50%).
                overrideFactors = new Dictionary<LengthUnit, double> { { LengthUnit.Percent, 0.01 } };
            }

            protected override double GetPercentOf(Coordinate coordinate)
            {
                if (coordinate == Coordinate.X || coordinate == Coordinate.Width)
                    return box.Width;
                if (coordinate == Coordinate.Y || coordinate == Coordinate.Height)
                    return box.Height;
                return base.GetPercentOf(coordinate);
            }

            protected override double GetReferenceLength()
            {
                return 12;
            }
        }

        [Fact]
        public void LengthResolverResolvesPerCoordinate()
        {
            BoxResolver resolver = new BoxResolver();
            // 10 mm = 10 / 25.4 * 72 = 28.3465 pt.
            Assert.Equal(28.3465, resolver.GetX(new LengthValue(10, LengthUnit.Millimeter)), 4);
            Assert.Equal(144, resolver.GetY(new LengthValue(2, LengthUnit.Inch)));
            Assert.Equal(74.43, resolver.GetWidth(new LengthValue(100, LengthUnit.None)), 6);
            // 50% of the 200 pt width is 100, and 50% of the 100 pt height is 50. Two relative
            // units are 2 * 12 = 24.
            Assert.Equal(100, resolver.GetX(new LengthValue(50, LengthUnit.Percent)));
            Assert.Equal(50, resolver.GetY(new LengthValue(50, LengthUnit.Percent)));
            Assert.Equal(25, resolver.GetHeight(new LengthValue(25, LengthUnit.Percent)));
            Assert.Equal(24, resolver.GetWidth(new LengthValue(2, LengthUnit.Relative)));
            Assert.Equal(0.5, resolver.GetCustomLength(new LengthValue(50, LengthUnit.Percent)));
            Assert.Equal(72, resolver.ResolveFactor(LengthUnit.Inch, LengthUnit.Point, null));

            // Results are clamped to 1e8; a length with no factor is rejected, except as a radius.
            Assert.Equal(1e8, resolver.GetX(new LengthValue(1e9, LengthUnit.Point)));
            Assert.Equal(-1e8, resolver.GetY(new LengthValue(-1e9, LengthUnit.Point)));
            Assert.True(double.IsNaN(resolver.GetRadius(new LengthValue(50, LengthUnit.Percent))));
            // Ratio has no factor, so it throws. Point may not be given a factor, but once Ratio
            // is given 3, the value 2 resolves to 6.
            Assert.Throws<ArgumentException>(() => resolver.GetX(new LengthValue(2, LengthUnit.Ratio)));
            Assert.Throws<ArgumentException>(() => resolver.AddUnitFactor(LengthUnit.Point, 2));
            resolver.AddUnitFactor(LengthUnit.Ratio, 3);
            Assert.Equal(6, resolver.GetX(new LengthValue(2, LengthUnit.Ratio)));
        }

        /// <summary>
        /// An empty label type, so tests can create distinct label instances.
        /// </summary>
        private class Label : JumpLabel
        {
        }

        [Fact]
        public void GotoPairsCompareBySourceAndLabel()
        {
            Label label = new Label();
            FormattedResult source = new FormattedResult(null);
            // Pairs are equal when both the label and the source match, including null for either.
            // Equal pairs share a hash code, so a HashSet keeps only one.
            GotoPair pair = new GotoPair(label, source);
            Assert.True(pair.Equals((object)new GotoPair(label, source)));
            Assert.Equal(pair.GetHashCode(), new GotoPair(label, source).GetHashCode());
            Assert.False(pair.Equals(new GotoPair(new Label(), source)));
            Assert.False(pair.Equals(new GotoPair(label, new FormattedResult(null))));
            Assert.False(pair.Equals((object)label));
            Assert.True(new GotoPair(label, null).Equals(new GotoPair(label, null)));
            Assert.Single(new HashSet<GotoPair> { new GotoPair(null, source), new GotoPair(null, source) });
            // ToString is "goto:" followed by the label's own text.
            Assert.Equal("goto:" + label, pair.ToString());
        }
    }
}
