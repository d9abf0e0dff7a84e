/*
 * Applies a percent offset or a percent scale to runs of pixels through PixelCopier, which reads
 * and writes the shared 32bpp ARGB format. Each Apply checks by reference whether the source and
 * the target are that format. For each side that is not, it converts through a scratch buffer:
 * CopyPixels into ARGB before the operation and FromArgb out of ARGB after it. Each filter fixes
 * its percent in the constructor and uses it on every call.
 */
using Dalronia.Drawing.Imaging;
using Dalronia.Drawing.PixelConversion;
using System;

namespace Dalronia.Drawing.PixelEffects
{
    /// <summary>
    /// Runs OffsetByPercent with the stored percent. When neither format is the shared 32bpp ARGB instance,
    /// the pixels are routed through scratch buffers.
    /// </summary>
    internal class PercentOffsetFilter : FilterBase
    {
        /// <summary>
        /// The constructor checks that this lies from -100 to 100, with both ends allowed.
        /// </summary>
        private readonly int percent;
        /// <summary>
        /// Apply asks EnsureBuffers for at most two scratch buffers, which happens only when
        /// neither side is ARGB.
        /// </summary>
        public PercentOffsetFilter(int percent) : base(2)
        {
            if (percent < -100 || percent > 100)
            {
                throw new ArgumentException("Percent value should be from -100 to +100");
            }
            this.percent = percent;
        }
        public override void Apply(PixelData[] source, int sourceIndex, PixelFormat2 sourceFormat, PixelData[] target, int targetIndex, PixelFormat2 targetFormat, int count, PixelData[][] buffers)
        {
            // ReferenceEquals tests identity, so a format object that is equal to
            // Format32bppArgb.Instance but is a separate object still goes through conversion.
            PixelFormat2 format32bppArgb = Format32bppArgb.Instance;
            if (ReferenceEquals(sourceFormat, format32bppArgb))
            {
                if (ReferenceEquals(targetFormat, format32bppArgb))
                {
                    // Direct path, with no conversion and no scratch buffer.
                    PixelCopier.Instance.OffsetByPercent(source, sourceIndex, format32bppArgb, target, targetIndex, count, percent);
                    return;
                }
                // One scratch buffer is enough because only the target side needs a conversion
                // after OffsetByPercent.
                FilterBase.EnsureBuffers(1, count, ref buffers);
                // The buffer is written from index 0, so it needs room for count pixels whatever
                // targetIndex is.
                PixelCopier.Instance.OffsetByPercent(source, sourceIndex, format32bppArgb, buffers[0], 0, count, percent);
                targetFormat.Converter.FromArgb(buffers[0], 0, format32bppArgb, target, targetIndex, targetFormat, count);
                return;
            }
            // Here the source is not ARGB but the target is: the source is converted into the
            // buffer first, and OffsetByPercent then writes straight into target.
            if (ReferenceEquals(targetFormat, format32bppArgb))
            {
                // If EnsureBuffers assigns a new array, only this call's parameter sees it,
                // because Apply receives buffers by value.
                FilterBase.EnsureBuffers(1, count, ref buffers);
                sourceFormat.Converter.CopyPixels(source, sourceIndex, sourceFormat, buffers[0], 0, format32bppArgb, count);
                PixelCopier.Instance.OffsetByPercent(buffers[0], 0, format32bppArgb, target, targetIndex, count, percent);
                return;
            }
            // Neither side is ARGB, so there are two buffers: one for the converted input and one
            // for the OffsetByPercent output before FromArgb.
            FilterBase.EnsureBuffers(2, count, ref buffers);
            sourceFormat.Converter.CopyPixels(source, sourceIndex, sourceFormat, buffers[0], 0, format32bppArgb, count);
            PixelCopier.Instance.OffsetByPercent(buffers[0], 0, format32bppArgb, buffers[1], 0, count, percent);
            targetFormat.Converter.FromArgb(buffers[1], 0, format32bppArgb, target, targetIndex, targetFormat, count);
        }
    }

    /// <summary>
    /// Same routing as PercentOffsetFilter, but calls ScaleByPercent with a percent from 0 to 100.
    /// </summary>
    internal class PercentScaleFilter : FilterBase
    {
        /// <summary>
        /// The constructor checks that this lies from 0 to 100, with both ends allowed.
        /// </summary>
        private readonly int percent;
        public PercentScaleFilter(int percent) : base(2)
        {
            if (percent < 0 || percent > 100)
            {
                throw new ArgumentException("Percent value should be from 0 to +100");
            }
            this.percent = percent;
        }
        /// <summary>
        /// Defaults to 50, which lies inside the range the other constructor checks.
        /// </summary>
        public PercentScaleFilter() : base(2)
        {
            percent = 50;
        }
        public override void Apply(PixelData[] source, int sourceIndex, PixelFormat2 sourceFormat, PixelData[] target, int targetIndex, PixelFormat2 targetFormat, int count, PixelData[][] buffers)
        {
            PixelFormat2 format32bppArgb = Format32bppArgb.Instance;
            if (ReferenceEquals(sourceFormat, format32bppArgb))
            {
                if (ReferenceEquals(targetFormat, format32bppArgb))
                {
                    PixelCopier.Instance.ScaleByPercent(source, sourceIndex, format32bppArgb, target, targetIndex, count, percent);
                    return;
                }
                FilterBase.EnsureBuffers(1, count, ref buffers);
                PixelCopier.Instance.ScaleByPercent(source, sourceIndex, format32bppArgb, buffers[0], 0, count, percent);
                targetFormat.Converter.FromArgb(buffers[0], 0, format32bppArgb, target, targetIndex, targetFormat, count);
                return;
            }
            // The source needs converting and the target is ARGB, so one buffer holding the
            // converted input is enough.
            if (ReferenceEquals(targetFormat, format32bppArgb))
            {
                FilterBase.EnsureBuffers(1, count, ref buffers);
                sourceFormat.Converter.CopyPixels(source, sourceIndex, sourceFormat, buffers[0], 0, format32bppArgb, count);
                PixelCopier.Instance.ScaleByPercent(buffers[0], 0, format32bppArgb, target, targetIndex, count, percent);
                return;
            }
            // buffers[0] holds the converted input and buffers[1] holds the scaled result until
            // FromArgb writes it to target.
            FilterBase.EnsureBuffers(2, count, ref buffers);
            sourceFormat.Converter.CopyPixels(source, sourceIndex, sourceFormat, buffers[0], 0, format32bppArgb, count);
            PixelCopier.Instance.ScaleByPercent(buffers[0], 0, format32bppArgb, buffers[1], 0, count, percent);
            targetFormat.Converter.FromArgb(buffers[1], 0, format32bppArgb, target, targetIndex, targetFormat, count);
        }
    }
}
