/*
 * Converts one calibrated grey component to and from sRGB by treating the component, after the
 * gamma, as linear luminance. ToStandard puts that luminance on the sRGB curve in all three
 * channels, and FromStandard takes the luminance of the linear sRGB colour and undoes the gamma.
 * The white and black points enter only equality and hashing, and the white point also enters
 * validity.
 */
using System;

namespace Dalronia.Drawing.Colors {
    /// <summary>
    /// A calibrated grey, one component from 0 to 1 raised to the gamma for its luminance. The
    /// white point maps to sRGB white.
    /// </summary>
    internal class CalGray : ComponentColor {
        private readonly double[] whitePoint;
        private readonly double[] blackPoint;
        private readonly double gamma;

        public CalGray(double[] whitePoint, double[] blackPoint, double gamma)
            : base(0, 1) {
            this.whitePoint = whitePoint;
            this.blackPoint = blackPoint;
            this.gamma = gamma;
        }

        public override ColorSpaceKind Type {
            get { return ColorSpaceKind.CalGray; }
        }

        public override int ComponentCount {
            get { return 1; }
        }

        public override bool IsValid {
            get { return gamma > 0 && whitePoint != null && whitePoint.Length == 3; }
        }

        public override Color2 ToStandard(Color2 color) {
            // The component is clipped to 0..1 before the power; for example, 0.5 with gamma 2.2
            // gives a luminance of about 0.218, which Encode turns into about 0.50.
            double v = Lab.Encode(Math.Pow(Math.Min(Math.Max(color.Components[0], 0), 1), gamma));
            return new Color2(color.Alpha, sRGB.Instance, new double[] { v, v, v });
        }

        public override Color2 FromStandard(Color2 color) {
            double[] c = color.Components;
            // The weights are the Y row of the standard linear-sRGB-to-XYZ matrix, and the result
            // is not clipped before the root.
            double y = 0.2126729 * Lab.Decode(c[0]) + 0.7151522 * Lab.Decode(c[1]) + 0.0721750 * Lab.Decode(c[2]);
            return new Color2(color.Alpha, this, new double[] { Math.Pow(y, 1 / gamma) });
        }

        public override bool Equals(ColorSpace other) {
            CalGray gray = other as CalGray;
            return gray != null && gray.gamma == gamma && EqualityHelper.Equals(gray.whitePoint, whitePoint) && EqualityHelper.Equals(gray.blackPoint, blackPoint);
        }

        public override int GetHashCode() {
            return EqualityHelper.GetHashCode(whitePoint) ^ EqualityHelper.GetHashCode(blackPoint) ^ gamma.GetHashCode();
        }
    }
}
