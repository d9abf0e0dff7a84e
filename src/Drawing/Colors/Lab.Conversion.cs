/*
 * Converts L*a*b* to sRGB through the CIE inverse function to XYZ against a D65 white, then the
 * standard XYZ-to-linear-sRGB matrix and the sRGB curve; FromStandard reverses each step. Encode
 * and Decode are the sRGB curve, which CalGray and CalRGB also call.
 */
using System;

namespace Dalronia.Drawing.Colors {
    /// <summary>
    /// CIE L*a*b* to and from sRGB. Lab's own white maps to sRGB white (D65), and a and b are
    /// clipped to the range first when it is valid.
    /// </summary>
    internal partial class Lab {
        private const double WhiteX = 0.95047, WhiteZ = 1.08883;

        public override Color2 ToStandard(Color2 color) {
            double[] c = color.Components;
            double a = c[1], b = c[2];
            if (IsValid) {
                // range holds the minimum and maximum of a, then the minimum and maximum of b.
                a = Math.Min(Math.Max(a, range[0]), range[1]);
                b = Math.Min(Math.Max(b, range[2]), range[3]);
            }
            // L = 100 with a = b = 0 gives fy = 1 and XYZ equal to the white, so sRGB white. L = 0
            // gives fy = 4/29, where FromF is 0, so black.
            double fy = (c[0] + 16) / 116;
            double x = WhiteX * FromF(fy + a / 500), y = FromF(fy), z = WhiteZ * FromF(fy - b / 200);
            return new Color2(color.Alpha, sRGB.Instance, new double[] {
                Encode(3.2404542 * x - 1.5371385 * y - 0.4985314 * z),
                Encode(-0.9692660 * x + 1.8760108 * y + 0.0415560 * z),
                Encode(0.0556434 * x - 0.2040259 * y + 1.0572252 * z) });
        }

        public override Color2 FromStandard(Color2 color) {
            double[] c = color.Components;
            double r = Decode(c[0]), g = Decode(c[1]), b = Decode(c[2]);
            double fx = ToF((0.4124564 * r + 0.3575761 * g + 0.1804375 * b) / WhiteX);
            double fy = ToF(0.2126729 * r + 0.7151522 * g + 0.0721750 * b);
            double fz = ToF((0.0193339 * r + 0.1191920 * g + 0.9503041 * b) / WhiteZ);
            return new Color2(color.Alpha, this, new double[] { 116 * fy - 16, 500 * (fx - fy), 200 * (fy - fz) });
        }

        private static double FromF(double t) {
            // Below 6/29 the cube is replaced by the CIE linear segment, which meets the cube at
            // that point.
            return t > 6.0 / 29 ? t * t * t : 3 * (6.0 / 29) * (6.0 / 29) * (t - 4.0 / 29);
        }

        private static double ToF(double t) {
            // 216/24389 is (6/29) cubed, the same break point seen on the XYZ side.
            return t > 216.0 / 24389 ? Math.Cbrt(t) : t / (3 * (6.0 / 29) * (6.0 / 29)) + 4.0 / 29;
        }

        /// <summary>
        /// Linear light to the sRGB curve, clipped to 0..1.
        /// </summary>
        internal static double Encode(double v) {
            v = Math.Min(Math.Max(v, 0), 1);
            return v <= 0.0031308 ? 12.92 * v : 1.055 * Math.Pow(v, 1 / 2.4) - 0.055;
        }

        internal static double Decode(double v) {
            // Unlike Encode, this does not clip its input.
            return v <= 0.04045 ? v / 12.92 : Math.Pow((v + 0.055) / 1.055, 2.4);
        }
    }
}
