using System;

namespace Dalronia.Drawing.Colors
{
    /// <summary>
    /// Stands for a gradient this library cannot reproduce: it is never valid, converts to no
    /// standard colour, and all such placeholders are alike.
    /// </summary>
    internal partial class UnsupportedGradient
    {
        public override ColorSpaceKind Type
        {
            get { return ColorSpaceKind.Gradient; }
        }

        public override int ComponentCount
        {
            get { return 0; }
        }

        public override bool IsValid
        {
            get { return false; }
        }

        public override Color2 ToStandard(Color2 color)
        {
            throw new NotSupportedException();
        }

        public override Color2 FromStandard(Color2 color)
        {
            throw new NotSupportedException();
        }

        public override bool Equals(ColorSpace other)
        {
            return other is UnsupportedGradient;
        }

        public override int GetHashCode()
        {
            return (int)Type;
        }
    }
}
