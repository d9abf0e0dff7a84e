/*
 * Converts three calibrated components to and from sRGB through CIE XYZ. ToStandard applies the
 * gammas, then the PDF-ordered matrix, then a per-axis rescale from the space's white point to
 * D65, then the standard XYZ-to-linear-sRGB matrix and the sRGB curve. FromStandard runs the same
 * steps backwards. The black point is used only by Equals.
 */
using System;

namespace Dalronia.Drawing.Colors {
    /// <summary>
    /// A calibrated RGB: each component raised to its gamma, then the matrix (XA YA ZA XB YB ZB
    /// XC YC ZC, as in PDF) gives XYZ relative to the white point, which maps to sRGB white.
    /// </summary>
    internal class CalRGB : ComponentColor {
        /// <summary>
        /// These are the standard XYZ-to-linear-sRGB (ToLinear) and linear-sRGB-to-XYZ (FromLinear)
        /// matrices, each stored row by row.
        /// </summary>
        private static readonly double[] ToLinear = { 3.2404542, -1.5371385, -0.4985314, -0.9692660, 1.8760108, 0.0415560, 0.0556434, -0.2040259, 1.0572252 };
        private static readonly double[] FromLinear = { 0.4124564, 0.3575761, 0.1804375, 0.2126729, 0.7151522, 0.0721750, 0.0193339, 0.1191920, 0.9503041 };
        /// <summary>
        /// This is the XYZ of the D65 white with Y at 1, the white that sRGB reaches.
        /// </summary>
        private static readonly double[] D65 = { 0.95047, 1, 1.08883 };

        private readonly double[] whitePoint;
        private readonly double[] blackPoint;
        private readonly double[] gamma;
        private readonly double[] matrix;

        public CalRGB(double[] whitePoint, double[] blackPoint, double[] gamma, double[] matrix)
            : base(0, 1, 0, 1, 0, 1) {
            this.whitePoint = whitePoint;
            this.blackPoint = blackPoint;
            this.gamma = gamma;
            this.matrix = matrix;
        }

        public override ColorSpaceKind Type {
            get { return ColorSpaceKind.CalRGB; }
        }

        public override int ComponentCount {
            get { return 3; }
        }

        public override bool IsValid {
            get { return whitePoint != null && whitePoint.Length == 3 && gamma != null && gamma.Length == 3 && matrix != null && matrix.Length == 9; }
        }

        public override Color2 ToStandard(Color2 color) {
            double[] abc = new double[3], xyz = new double[3], rgb = new double[3];
            for (int i = 0; i < 3; i++)
                abc[i] = Math.Pow(Math.Min(Math.Max(color.Components[i], 0), 1), gamma[i]);
            for (int j = 0; j < 3; j++)
                xyz[j] = (matrix[j] * abc[0] + matrix[3 + j] * abc[1] + matrix[6 + j] * abc[2]) / whitePoint[j] * D65[j];
            for (int i = 0; i < 3; i++)
                rgb[i] = Lab.Encode(ToLinear[3 * i] * xyz[0] + ToLinear[3 * i + 1] * xyz[1] + ToLinear[3 * i + 2] * xyz[2]);
            return new Color2(color.Alpha, sRGB.Instance, rgb);
        }

        /// <summary>
        /// The inverse of ToStandard, by the inverse of the matrix.
        /// </summary>
        public override Color2 FromStandard(Color2 color) {
            double[] linear = new double[3], xyz = new double[3], abc = new double[3];
            for (int i = 0; i < 3; i++)
                linear[i] = Lab.Decode(color.Components[i]);
            for (int j = 0; j < 3; j++)
                xyz[j] = (FromLinear[3 * j] * linear[0] + FromLinear[3 * j + 1] * linear[1] + FromLinear[3 * j + 2] * linear[2]) / D65[j] * whitePoint[j];
            // Columns of the matrix are the XYZ of A, B and C; solve by Cramer's rule.
            double[] m = matrix;
            // A matrix with a zero determinant makes every division below infinite or NaN.
            double det = Det(m[0], m[3], m[6], m[1], m[4], m[7], m[2], m[5], m[8]);
            abc[0] = Det(xyz[0], m[3], m[6], xyz[1], m[4], m[7], xyz[2], m[5], m[8]) / det;
            abc[1] = Det(m[0], xyz[0], m[6], m[1], xyz[1], m[7], m[2], xyz[2], m[8]) / det;
            abc[2] = Det(m[0], m[3], xyz[0], m[1], m[4], xyz[1], m[2], m[5], xyz[2]) / det;
            for (int i = 0; i < 3; i++)
                abc[i] = Math.Pow(Math.Max(abc[i], 0), 1 / gamma[i]);
            return new Color2(color.Alpha, this, abc);
        }

        private static double Det(double a, double b, double c, double d, double e, double f, double g, double h, double i) {
            return a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g);
        }

        public override bool Equals(ColorSpace other) {
            CalRGB rgb = other as CalRGB;
            return rgb != null && EqualityHelper.Equals(rgb.whitePoint, whitePoint) && EqualityHelper.Equals(rgb.blackPoint, blackPoint)
                && EqualityHelper.Equals(rgb.gamma, gamma) && EqualityHelper.Equals(rgb.matrix, matrix);
        }

        public override int GetHashCode() {
            // Leaving the black point out still gives equal spaces equal hashes, since Equals
            // compares every array used here.
            return EqualityHelper.GetHashCode(whitePoint) ^ EqualityHelper.GetHashCode(gamma) ^ EqualityHelper.GetHashCode(matrix);
        }
    }
}
