using Dalronia.Drawing.n0156;

namespace Dalronia.Drawing.PixelConversion
{
    internal class GrayscaleConverter : PixelConverterBase
    {
        private GrayscaleConverter() : base(PixelFormats.n0158)
        {
        }
        /// <summary>
        /// Gray level is a weighted sum, 30% red, 59% green and 11% blue, with integer division
        /// truncating. For example, pure red 255 gives 30*255/100 = 76.
        /// </summary>
        public override void Convert(PixelData[] source, int sourceIndex, PixelFormat2 sourceFormat, PixelData[] target, int targetIndex, PixelFormat2 targetFormat, int count)
        {
            var dstOffset = targetFormat.n0181();
            // When both formats share the same n0181 value, no rescaling is needed. Otherwise each
            // channel is scaled into the target range.
            bool sameRange = dstOffset == sourceFormat.n0181();

            // Every written pixel gets this target-format value in Packed, whatever the source
            // held.
            uint oldAlpha = targetFormat.n0166;
            int end = count + sourceIndex;

            if (sameRange)
            {
                for (int i = sourceIndex, j = targetIndex; i < end; ++i, ++j)
                {
                    PixelData src = source[i];
                    PixelData dst = target[j];

                    dst.Red = (30 * src.Red + 59 * src.Green + 11 * src.Blue) / 100;
                    dst.Packed = oldAlpha;
                }
            }
            else
            {
                // When all three source channel values are equal, the rescale can be folded into
                // one multiply and one divide per pixel.
                if (sourceFormat.n0167 == sourceFormat.n0168 && sourceFormat.n0168 == sourceFormat.n0169)
                {
                    // The 100 from the weights is folded into the divisor, so rounding happens
                    // only once.
                    var f100 = sourceFormat.n0167 * 100;
                    for (int i = sourceIndex, j = targetIndex; i < end; ++i, ++j)
                    {
                        PixelData src = source[i];
                        PixelData dst = target[j];

                        dst.Red = (30 * src.Red + 59 * src.Green + 11 * src.Blue) * dstOffset / f100;
                        dst.Packed = oldAlpha;
                    }
                }
                else
                {
                    for (int i = sourceIndex, j = targetIndex; i < end; ++i, ++j)
                    {
                        PixelData src = source[i];
                        PixelData dst = target[j];

                        // Channel values differ here, so each channel is rescaled on its own
                        // before weighting. Each step truncates.
                        dst.Red = (30 * (src.Red * dstOffset / sourceFormat.n0167) + 59 * (src.Green * dstOffset / sourceFormat.n0168) + 11 * (src.Blue * dstOffset / sourceFormat.n0169)) / 100;
                        dst.Packed = oldAlpha;
                    }
                }
            }
        }

        /// <summary>
        /// Spreads one gray level into red, green and blue, scaled into the target channel ranges.
        /// </summary>
        public override void ConvertBack(PixelData[] gray, int grayIndex, PixelFormat2 grayFormat, PixelData[] target, int targetIndex, PixelFormat2 targetFormat, int count)
        {
            var dstOffset = grayFormat.n0181();
            bool sameRange = dstOffset == targetFormat.n0181();
            int end = count + targetIndex;

            if (sameRange)
            {
                for (int i = targetIndex, j = grayIndex; j < end; ++i, ++j)
                {
                    PixelData dst = target[i];
                    dst.Red = dst.Green = dst.Blue = gray[j].Red;
                }
            }
            else
            {
                if (targetFormat.n0167 == targetFormat.n0168 && targetFormat.n0168 == targetFormat.n0169)
                {
                    var maxValue = targetFormat.n0167;
                    for (int i = targetIndex, j = grayIndex; j < end; ++i, ++j)
                    {
                        PixelData dst = target[i];
                        dst.Red = dst.Green = dst.Blue = (gray[j].Red * maxValue / dstOffset);
                    }
                }
                else
                {
                    for (int i = targetIndex, j = grayIndex; j < end; ++i, ++j)
                    {
                        PixelData dst = target[i];
                        dst.Red = gray[j].Red * targetFormat.n0167 / dstOffset;
                        dst.Green = gray[j].Red * targetFormat.n0168 / dstOffset;
                        dst.Blue = gray[j].Red * targetFormat.n0169 / dstOffset;
                    }
                }
            }
        }

        /// <summary>
        /// Channels are copied one by one and rescaled only when the n0181 values differ.
        /// </summary>
        public override void CopyPixels(PixelData[] source, int sourceIndex, PixelFormat2 sourceFormat, PixelData[] target, int targetIndex, PixelFormat2 targetFormat, int count)
        {
            int end = count + sourceIndex;
            uint newAlpha = targetFormat.n0166;

            if (sourceFormat.n0181() == targetFormat.n0181())
            {
                for (int si = sourceIndex, di = targetIndex; di < end; ++si, ++di)
                {
                    PixelData s = source[si];
                    PixelData d = target[di];
                    d.Packed = newAlpha;
                    d.Red = s.Red;
                    d.Green = s.Green;
                    d.Blue = s.Blue;
                }
            }
            else
            {
                for (int si = sourceIndex, di = targetIndex; di < end; ++si, ++di)
                {
                    PixelData s = source[si];
                    PixelData d = target[di];
                    d.Packed = newAlpha;
                    // Scaling multiplies before dividing, so small ranges keep precision. For
                    // example, 128 from a range of 255 into a range of 31 gives 128*31/255 = 15.
                    d.Red = s.Red * targetFormat.n0167 / sourceFormat.n0167;
                    d.Green = s.Green * targetFormat.n0168 / sourceFormat.n0168;
                    d.Blue = s.Blue * targetFormat.n0169 / sourceFormat.n0169;
                }
            }
        }

        /// <summary>
        /// Unlike CopyPixels, this leaves Packed in the target untouched.
        /// </summary>
        public override void FromArgb(PixelData[] source, int sourceIndex, PixelFormat2 sourceFormat, PixelData[] target, int targetIndex, PixelFormat2 targetFormat, int count)
        {
            int end = count + targetIndex;

            if (targetFormat.n0181() == sourceFormat.n0181())
            {
                for (int si = sourceIndex, di = targetIndex; si < end; ++si, ++di)
                {
                    PixelData s = source[si];
                    PixelData d = target[di];
                    d.Red = s.Red;
                    d.Green = s.Green;
                    d.Blue = s.Blue;
                }
            }
            else
            {
                for (int si = sourceIndex, di = targetIndex; si < end; ++si, ++di)
                {
                    PixelData s = source[si];
                    PixelData d = target[di];
                    d.Red = s.Red * targetFormat.n0167 / sourceFormat.n0167;
                    d.Green = s.Green * targetFormat.n0168 / sourceFormat.n0168;
                    d.Blue = s.Blue * targetFormat.n0169 / sourceFormat.n0169;
                }
            }
        }


        internal static readonly GrayscaleConverter Instance = new GrayscaleConverter();
    }
}
