/*
 * Converts runs of pixels between a gray format and other formats. Convert folds red, green and
 * blue into one gray level in Red and writes the target alpha. ConvertBack spreads that level back
 * into all three channels, and CopyPixels and FromArgb copy channels one at a time. Each method
 * first compares the two formats' GetPixelMask values and copies values as they are when they
 * match; otherwise it rescales by the per-channel maxima, with pixelMask acting as the green
 * maximum. The constructor is private, so the shared Instance is the only object the shown code
 * creates.
 */
using Dalronia.Drawing.Imaging;

namespace Dalronia.Drawing.PixelConversion
{
    internal class GrayscaleConverter : PixelConverterBase
    {
        /// <summary>
        /// Ties the converter to PixelFormats.Gray through the base constructor.
        /// </summary>
        private GrayscaleConverter() : base(PixelFormats.Gray)
        {
        }
        /// <summary>
        /// Reads count pixels from source starting at sourceIndex and writes them to target
        /// starting at targetIndex; the two indices move forward together.
        /// </summary>
        public override void Convert(PixelData[] source, int sourceIndex, PixelFormat2 sourceFormat, PixelData[] target, int targetIndex, PixelFormat2 targetFormat, int count)
        {
            var targetRange = targetFormat.GetPixelMask();
            // When both formats share the same GetPixelMask value, no rescaling is needed. Otherwise
            // each channel is scaled into the target range.
            bool sameRange = targetRange == sourceFormat.GetPixelMask();

            // Every pixel written here gets the target format's alphaValue in Packed, whatever
            // alpha the source held.
            uint oldAlpha = targetFormat.alphaValue;
            int end = count + sourceIndex;

            if (sameRange)
            {
                for (int i = sourceIndex, j = targetIndex; i < end; ++i, ++j)
                {
                    PixelData src = source[i];
                    PixelData dst = target[j];

                    // The weights 30, 59 and 11 add up to 100, so dividing by 100 gives a
                    // truncated weighted average: Red 200, Green 100, Blue 50 gives (6000 + 5900 +
                    // 550) / 100 = 124.
                    dst.Red = (30 * src.Red + 59 * src.Green + 11 * src.Blue) / 100;
                    dst.Packed = oldAlpha;
                }
            }
            else
            {
                // When all three source channels have the same maximum, the rescale can be folded
                // into one multiply and one divide per pixel.
                if (sourceFormat.maxRed == sourceFormat.pixelMask && sourceFormat.pixelMask == sourceFormat.maxBlue)
                {
                    // Multiplying by targetRange and dividing by maxRed * 100 does the weighting
                    // and the range change in one step: with maxRed 255 and targetRange 1023, a
                    // white pixel gives 25500 * 1023 / 25500 = 1023.
                    var divisor = sourceFormat.maxRed * 100;
                    for (int i = sourceIndex, j = targetIndex; i < end; ++i, ++j)
                    {
                        PixelData src = source[i];
                        PixelData dst = target[j];

                        dst.Red = (30 * src.Red + 59 * src.Green + 11 * src.Blue) * targetRange / divisor;
                        dst.Packed = oldAlpha;
                    }
                }
                else
                {
                    for (int i = sourceIndex, j = targetIndex; i < end; ++i, ++j)
                    {
                        PixelData src = source[i];
                        PixelData dst = target[j];

                        // Channel maxima differ here, so each channel is rescaled on its own
                        // before weighting. Each step truncates.
                        dst.Red = (30 * (src.Red * targetRange / sourceFormat.maxRed) + 59 * (src.Green * targetRange / sourceFormat.pixelMask) + 11 * (src.Blue * targetRange / sourceFormat.maxBlue)) / 100;
                        dst.Packed = oldAlpha;
                    }
                }
            }
        }

        /// <summary>
        /// Reverses Convert by reading the gray level from Red and writing it into the target's
        /// red, green and blue. Target alpha is never written here. The loop ends on the gray
        /// index, grayIndex plus count.
        /// </summary>
        public override void ConvertBack(PixelData[] gray, int grayIndex, PixelFormat2 grayFormat, PixelData[] target, int targetIndex, PixelFormat2 targetFormat, int count)
        {
            var grayRange = grayFormat.GetPixelMask();
            bool sameRange = grayRange == targetFormat.GetPixelMask();
            int end = count + grayIndex;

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
                if (targetFormat.maxRed == targetFormat.pixelMask && targetFormat.pixelMask == targetFormat.maxBlue)
                {
                    var maxValue = targetFormat.maxRed;
                    for (int i = targetIndex, j = grayIndex; j < end; ++i, ++j)
                    {
                        PixelData dst = target[i];
                        // With one shared maximum, all three channels get the same value: gray
                        // 1023 with grayRange 1023 and maxValue 255 gives 255.
                        dst.Red = dst.Green = dst.Blue = (gray[j].Red * maxValue / grayRange);
                    }
                }
                else
                {
                    for (int i = targetIndex, j = grayIndex; j < end; ++i, ++j)
                    {
                        PixelData dst = target[i];
                        // Each channel is scaled to its own maximum, so one gray level can land on
                        // different red, green and blue values when the maxima differ.
                        dst.Red = gray[j].Red * targetFormat.maxRed / grayRange;
                        dst.Green = gray[j].Red * targetFormat.pixelMask / grayRange;
                        dst.Blue = gray[j].Red * targetFormat.maxBlue / grayRange;
                    }
                }
            }
        }

        /// <summary>
        /// Channels are copied one by one and rescaled only when the GetPixelMask values differ.
        /// </summary>
        public override void CopyPixels(PixelData[] source, int sourceIndex, PixelFormat2 sourceFormat, PixelData[] target, int targetIndex, PixelFormat2 targetFormat, int count)
        {
            // The loop bound is taken from the target side, targetIndex plus count.
            int end = count + targetIndex;
            uint newAlpha = targetFormat.alphaValue;

            if (sourceFormat.GetPixelMask() == targetFormat.GetPixelMask())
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
                    // Each channel is rescaled by its own pair of maxima and truncates: red 128
                    // from a maximum of 255 into a maximum of 31 gives 128 * 31 / 255 = 15.
                    d.Red = s.Red * targetFormat.maxRed / sourceFormat.maxRed;
                    d.Green = s.Green * targetFormat.pixelMask / sourceFormat.pixelMask;
                    d.Blue = s.Blue * targetFormat.maxBlue / sourceFormat.maxBlue;
                }
            }
        }

        /// <summary>
        /// Does the same channel copy and rescale as CopyPixels, but never writes alpha, so each
        /// target pixel keeps the alpha it already had.
        /// </summary>
        public override void FromArgb(PixelData[] source, int sourceIndex, PixelFormat2 sourceFormat, PixelData[] target, int targetIndex, PixelFormat2 targetFormat, int count)
        {
            int end = count + sourceIndex;

            if (targetFormat.GetPixelMask() == sourceFormat.GetPixelMask())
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
                    d.Red = s.Red * targetFormat.maxRed / sourceFormat.maxRed;
                    d.Green = s.Green * targetFormat.pixelMask / sourceFormat.pixelMask;
                    d.Blue = s.Blue * targetFormat.maxBlue / sourceFormat.maxBlue;
                }
            }
        }


        /// <summary>
        /// The class declares no instance fields of its own, so this one object can serve every
        /// call.
        /// </summary>
        internal static readonly GrayscaleConverter Instance = new GrayscaleConverter();
    }
}
