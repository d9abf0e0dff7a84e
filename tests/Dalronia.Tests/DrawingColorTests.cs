/*
 * Tests colour spaces, the sRGB transform and gradient brushes. Each space's ToStandard must
 * produce an sRGB Color2 that keeps the alpha, which AssertRgb checks to three places.
 * FromStandard is checked by hand-worked values and by round trips. KindSpace returns colours
 * unchanged but reports any chosen kind, so ToSrgbTransform can be tested on kinds it converts
 * itself. The gradient tests follow stops through the constructors, ToStandard and NormalizeStops.
 */
using System;
using System.Collections.Generic;
using Dalronia.Drawing;
using Dalronia.Drawing.Colors;
using Xunit;

namespace Dalronia.Tests
{
    public class DrawingColorTests
    {
        /// <summary>
        /// The colour must be in the shared sRGB instance, with exactly this alpha and components
        /// within 0.001.
        /// </summary>
        private static void AssertRgb(Color2 color, double alpha, params double[] rgb)
        {
            Assert.Same(sRGB.Instance, color.ColorSpace);
            Assert.Equal(alpha, color.Alpha);
            for (int i = 0; i < 3; i++)
                Assert.Equal(rgb[i], color.Components[i], 3);
        }

        [Fact]
        public void EachSpaceConvertsToSrgbKeepingAlpha()
        {
            AssertRgb(DeviceGray.Instance.ToStandard(new Color2(0.5, DeviceGray.Instance, new[] { 0.4 })), 0.5, 0.4, 0.4, 0.4);
            AssertRgb(DeviceRGB.Instance.ToStandard(new Color2(0.25, DeviceRGB.Instance, new[] { 0.1, 0.2, 0.3 })), 0.25, 0.1, 0.2, 0.3);
            Color2 cmyk = new Color2(0.75, DeviceCMYK.Instance, new[] { 0.2, 0.7, 0, 0.5 });
            // CMYK (0.2, 0.7, 0, 0.5) gives red 1-0.2-0.5 = 0.3, green 1-0.7-0.5 clipped to 0, and
            // blue 1-0-0.5 = 0.5.
            AssertRgb(DeviceCMYK.Instance.ToStandard(cmyk), 0.75, 0.3, 0, 0.5);
            // Lab with the given white point, a zero black point, and a and b limited to
            // -128..127. The values that follow give pure red.
            Lab lab = new Lab(new[] { 0.9505, 1, 1.089 }, new double[3], new double[] { -128, 127, -128, 127 });
            AssertRgb(lab.ToStandard(new Color2(0.2, lab, new[] { 53.2408, 80.0925, 67.2032 })), 0.2, 1, 0, 0);
            // The constructor without alpha yields alpha 1. L 100 with a and b at 0 is white.
            AssertRgb(lab.ToStandard(new Color2(lab, new double[] { 100, 0, 0 })), 1, 1, 1, 1);

            // Back from sRGB: gray by the 30/59/11 weights, CMYK with the most black, Lab the inverse.
            Color2 orange = new Color2(0.5, sRGB.Instance, new[] { 1, 0.5, 0 });
            // 0.3*1 + 0.59*0.5 + 0.11*0 = 0.595.
            Assert.Equal(0.595, DeviceGray.Instance.FromStandard(orange).Components[0], 6);
            // Black is 1 minus the largest channel, here 0. Cyan, magenta and yellow are then 0,
            // 0.5 and 1.
            Assert.Equal(new[] { 0, 0.5, 1, 0 }, DeviceCMYK.Instance.FromStandard(orange).Components);
            AssertRgb(lab.ToStandard(lab.FromStandard(orange)), 0.5, 1, 0.5, 0);
        }

        /// <summary>
        /// Reports the chosen kind and passes colours through unchanged, so the transform picks its
        /// conversion by Type alone.
        /// </summary>
        private class KindSpace : ColorSpace
        {
            private readonly ColorSpaceKind kind;
            public KindSpace(ColorSpaceKind kind) { this.kind = kind; }
            public override ColorSpaceKind Type { get { return kind; } }
            public override int ComponentCount { get { return 0; } }
            public override bool IsValid { get { return true; } }
            public override Color2 ToStandard(Color2 color) { return color; }
            public override Color2 FromStandard(Color2 color) { return color; }
            public override bool Equals(ColorSpace other) { return ReferenceEquals(this, other); }
            public override int GetHashCode() { return 0; }
        }

        [Fact]
        public void SrgbTransformKeepsAlphaForGrayAndCmyk()
        {
            ToSrgbTransform transform = new ToSrgbTransform();
            // Gray 0.4 * 255 = 102, and alpha 0.5 * 255 = 127.5 truncates to 127.
            Assert.Equal(System.Drawing.Color.FromArgb(127, 102, 102, 102),
                transform.ToColor(new Color2(0.5, new KindSpace(ColorSpaceKind.CalGray), new[] { 0.4 })));
            // A four-component Separation2 colour is converted as CMYK: 76, 0 and 127, with alpha
            // 0.25 * 255 = 63.75 giving 63.
            Assert.Equal(System.Drawing.Color.FromArgb(63, 76, 0, 127),
                transform.ToColor(new Color2(0.25, new KindSpace(ColorSpaceKind.Separation2), new[] { 0.2, 0.7, 0, 0.5 })));
            // sRGB passes through; channels truncate, so 0.999 gives 254.
            Assert.Equal(System.Drawing.Color.FromArgb(255, 254, 0, 255),
                transform.ToColor(new Color2(sRGB.Instance, new[] { 0.999, 0, 1 })));
        }

        [Fact]
        public void LabChecksItsRangeAndComparesByValue()
        {
            double[] white = { 0.9505, 1, 1.089 };
            Lab lab = new Lab(white, new double[3], new double[] { -100, 100, -50, 50 });
            Assert.True(lab.IsValid);
            Assert.Equal(3, lab.ComponentCount);
            // A range is invalid when a minimum exceeds its maximum, or when it has fewer than
            // four numbers.
            Assert.False(new Lab(white, null, new double[] { 100, -100, -100, 100 }).IsValid);
            Assert.False(new Lab(white, null, new double[] { -100, 100 }).IsValid);

            // Components past the range are clipped to it before conversion.
            Assert.Equal(lab.ToStandard(new Color2(lab, new double[] { 50, 0, 50 })).Components,
                lab.ToStandard(new Color2(lab, new double[] { 50, 0, 90 })).Components);

            Lab same = new Lab(new[] { 0.9505, 1, 1.089 }, new double[3], new double[] { -100, 100, -50, 50 });
            // Equality and hash codes go by white point, black point and range. Another range
            // makes the spaces unequal.
            Assert.True(lab.Equals((object)same));
            Assert.Equal(lab.GetHashCode(), same.GetHashCode());
            Assert.False(lab.Equals(new Lab(white, new double[3], new double[] { -100, 100, -100, 100 })));
        }

        [Fact]
        public void GradientsKeepStopsAndOrigins()
        {
            Color2 red = new Color2(sRGB.Instance, new double[] { 1, 0, 0 });
            Color2 gray = new Color2(0.5, DeviceGray.Instance, new[] { 0.2 });
            GradientOrigin start = new GradientOrigin(new Point2(1, 2));
            GradientOrigin end = new GradientOrigin(3, 4, 5);
            GradientBrush brush = new GradientBrush(start, red, end, gray, default(ShadingParams.ShadingType), null);
            Assert.Same(start, brush.Start);
            Assert.Same(end, brush.End);
            // The end origin has a radius, so the brush is radial. The start, built from a point,
            // throws FieldAccessException on reading R.
            Assert.True(brush.HasRadial);
            Assert.Equal(5, end.R);
            Assert.Throws<FieldAccessException>(() => start.R);
            Assert.NotNull(brush.Transform);
            // The first stop has only an outgoing colour and the last only an incoming one.
            Assert.Null(brush.Stops[0].InColor);
            Assert.Same(red, brush.Stops[0].Out);
            Assert.Same(gray, brush.Stops[1].InColor);
            Assert.Null(brush.Stops[1].Out);
            // The end stop already sits at 1.0, so adding another stop there throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => brush.AddStop(1.0, red));

            // ToStandard keeps origins and stop offsets and converts each stop colour.
            Color2 standard = brush.ToStandard(new ShadingParams(brush, 0.8));
            GradientBrush converted = (GradientBrush)standard.ColorSpace;
            Assert.Equal(0.8, standard.Alpha);
            Assert.Same(end, converted.End);
            Assert.Equal(1.0, converted.Stops[1].Offset);
            AssertRgb(converted.Stops[1].InColor, 0.5, 0.2, 0.2, 0.2);
            Assert.True(converted.IsValid);

            // The list constructor keeps the last of equal offsets; NormalizeStops merges close
            // stops and moves the final one to 1.
            List<GradientStop> stops = new List<GradientStop> {
                new GradientStop(0.5, red, red), new GradientStop(0.2, gray, gray),
                new GradientStop(0.50005, null, gray), new GradientStop(0.2, red, null) };
            // Both stops at 0.2 collapse to the later one, (red, null), so the first stop has no
            // Out. The rest are sorted to 0.2, 0.5 and 0.50005.
            GradientBrush list = new GradientBrush(start, start, default(ShadingParams.ShadingType), stops, null);
            Assert.False(list.HasRadial);
            Assert.Equal(new[] { 0.2, 0.5, 0.50005 }, new[] { list.Stops[0].Offset, list.Stops[1].Offset, list.Stops[2].Offset });
            Assert.Null(list.Stops[0].Out);
            IList<GradientStop> normal = list.NormalizeStops();
            // 0.5 and 0.50005 merge into one stop, moved to offset 1. It takes In from the 0.5
            // stop (red) and Out from the 0.50005 stop (gray).
            Assert.Equal(2, normal.Count);
            Assert.Equal(1, normal[1].Offset);
            Assert.Same(red, normal[1].InColor);
            Assert.Same(gray, normal[1].Out);
            // A brush built with no stop list is invalid.
            Assert.False(new GradientBrush(start, end, default(ShadingParams.ShadingType), null, null).IsValid);
        }

        [Fact]
        public void UnsupportedGradientFallsBack()
        {
            UnsupportedGradient gradient = new UnsupportedGradient();
            // The fallback gradient is not additive, is invalid and converts to nothing. Any two
            // instances compare equal.
            Assert.False(gradient.IsAdditive);
            Assert.True(sRGB.Instance.IsAdditive);
            Assert.False(gradient.IsValid);
            Assert.Equal(ColorSpaceKind.Gradient, gradient.Type);
            Assert.Throws<NotSupportedException>(() => gradient.ToStandard(new Color2(gradient, null)));
            Assert.True(gradient.Equals((object)new UnsupportedGradient()));
            Assert.False(gradient.Equals((object)sRGB.Instance));
        }
    }
}
