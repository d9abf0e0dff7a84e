/*
 * Describes a three-component Lab color space from a white point, a black point and an a/b range,
 * comparing and hashing by those arrays.
 */
using System;

namespace Dalronia.Drawing.Colors {
    internal partial class Lab : ComponentColor {
        private readonly double[] whitePoint;
        private readonly double[] blackPoint;
        private readonly double[] range;

        public Lab(double[] whitePoint, double[] blackPoint, double[] range)
            : base(0, 100, -100, 100, -100, 100) {
            // Arrays are kept by reference, so later changes by the caller alter equality and
            // hash.
            this.whitePoint = whitePoint;
            this.blackPoint = blackPoint;
            this.range = range;
        }

        public override ColorSpaceKind Type {
            get { return ColorSpaceKind.Lab; }
        }
        public override int ComponentCount {
            get { return 3; }
        }
        /// <summary>
        /// Valid when the range holds a min, max pair for a and for b, each min not above its max.
        /// </summary>
        public override bool IsValid {
            // For example {-128, 127, -128, 127} is valid, while {10, 5, 0, 1} fails because 10
            // exceeds 5.
            get { return range != null && range.Length == 4 && range[0] <= range[1] && range[2] <= range[3]; }
        }
        public override bool Equals(ColorSpace other) {
            Lab otherLab = other as Lab;
            if (ReferenceEquals(otherLab, null)) {
                return false;
            }
            if (ReferenceEquals(otherLab, this)) {
                return true;
            }
            // Reached only for a distinct Lab instance, since null or any other type returns false
            // above.
            return EqualityHelper.Equals(range, otherLab.range)
                && EqualityHelper.Equals(whitePoint, otherLab.whitePoint)
                && EqualityHelper.Equals(blackPoint, otherLab.blackPoint);
        }
        public override int GetHashCode() {
            // Hashes the same three arrays that Equals compares.
            return EqualityHelper.GetHashCode(whitePoint) ^ EqualityHelper.GetHashCode(blackPoint) ^ EqualityHelper.GetHashCode(range);
        }

        public double[] WhitePoint {
            get { return whitePoint; }
        }
        public double[] BlackPoint {
            get { return blackPoint; }
        }
        public double[] Range {
            get { return range; }
        }
    }
}
