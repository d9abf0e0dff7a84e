/*
 * Abstract color space base that passes its range values unchanged to ColorSpace.
 */
namespace Dalronia.Drawing.Colors {
    internal abstract class ComponentColor : ColorSpace {
        public ComponentColor(params double[] ranges) : base(ranges) {
        }
    }
}
