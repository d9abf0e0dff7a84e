/*
 * Tests pixel conversion between a 16-bit 5-6-5 format and 32-bit ARGB: grayscale conversion both
 * ways, packing 5-6-5 pixels into 32-bit words, and format conversion with percent offset and
 * scale filters. Each conversion call takes the source array, start index and format, then the
 * destination array, start index and format, then a pixel count. The tests therefore also check
 * start offsets on both sides.
 */
using System;
using Dalronia.Drawing.Imaging;
using Dalronia.Drawing.PixelConversion;
using Dalronia.Drawing.PixelEffects;
using Xunit;

namespace Dalronia.Tests
{
    public class DrawingPixelTests
    {
        private static PixelData Px(uint red, uint green, uint blue)
        {
            return new PixelData { Red = red, Green = green, Blue = blue };
        }

        /// <summary>
        /// Fills every slot with its own PixelData, so each destination entry is a distinct object.
        /// </summary>
        private static PixelData[] Row(int length)
        {
            PixelData[] row = new PixelData[length];
            for (int i = 0; i < length; i++)
                row[i] = new PixelData();
            return row;
        }

        private static void AssertPx(PixelData pixel, uint red, uint green, uint blue)
        {
            Assert.Equal(new[] { red, green, blue }, new[] { pixel.Red, pixel.Green, pixel.Blue });
        }

        [Fact]
        public void GrayscaleConvertsARowForwardAndBack()
        {
            PixelFormat2 rgb565 = Format16bppRgb565.Instance, argb = Format32bppArgb.Instance;
            PixelData[] source = { new PixelData(), Px(31, 63, 31), Px(31, 0, 0) };
            PixelData[] gray = Row(4);
            // Reads two pixels from source[1], skipping the black pixel at index 0, and writes
            // them to gray[2] and gray[3].
            GrayscaleConverter.Instance.Convert(source, 1, rgb565, gray, 2, argb, 2);
            // Full 5-6-5 white gives 255, while pure red gives 76, a little under a third of full
            // scale.
            Assert.Equal(new uint[] { 255, 76 }, new[] { gray[2].Red, gray[3].Red });
            Assert.Equal(255u, gray[3].Packed);

            // Gray back into 5-6-5 ranges, starting at a different index on each side.
            PixelData[] back = Row(2);
            GrayscaleConverter.Instance.ConvertBack(gray, 2, argb, back, 0, rgb565, 2);
            AssertPx(back[0], 31, 63, 31);
            // The gray 76 comes back as 76 × 31 / 255 ≈ 9.2 and 76 × 63 / 255 ≈ 18.8, which the
            // expected 9 and 18 show truncated.
            AssertPx(back[1], 9, 18, 9);
        }

        [Fact]
        public void Rgb565PacksTwoPixelsPerWord()
        {
            PixelFormat2 format = Format16bppRgb565.Instance;
            uint[] data = new uint[1];
            int bit = 0;
            format.WritePixel(data, ref bit, Px(31, 32, 1));
            format.WritePixel(data, ref bit, Px(5, 63, 17));
            Assert.Equal(32, bit);
            // Red sits in the top five bits of each 16-bit half, green in the middle six and blue
            // in the low five; the second pixel is shifted up by 16.
            Assert.Equal((31u << 11 | 32u << 5 | 1u) | (5u << 11 | 63u << 5 | 17u) << 16, data[0]);

            PixelData low = new PixelData(), high = new PixelData();
            bit = 0;
            format.ReadPixel(data, ref bit, low);
            format.ReadPixel(data, ref bit, high);
            AssertPx(low, 31, 32, 1);
            AssertPx(high, 5, 63, 17);
        }

        [Fact]
        public void FiltersConvertFormatsThroughArgb()
        {
            PixelFormat2 rgb565 = Format16bppRgb565.Instance, argb = Format32bppArgb.Instance;
            PixelData[] source = { new PixelData(), Px(31, 63, 31), Px(31, 0, 0) };
            PixelData[] wide = Row(2);
            // Widening maps the 5-6-5 maxima 31 and 63 to 255, so 31,63,31 becomes white and
            // 31,0,0 full red.
            new FormatConverter().Apply(source, 1, rgb565, wide, 0, argb, 2, null);
            AssertPx(wide[0], 255, 255, 255);
            AssertPx(wide[1], 255, 0, 0);
            Assert.Equal(255u, wide[1].Packed);

            PixelData[] narrow = Row(3);
            new FormatConverter().Apply(wide, 0, argb, narrow, 1, rgb565, 2, null);
            AssertPx(narrow[1], 31, 63, 31);
            AssertPx(narrow[2], 31, 0, 0);

            // The offset adds 20% of 255 after 16/32/16 is widened to 131/129/131.
            PixelData[] brighter = Row(1);
            new PercentOffsetFilter(20).Apply(new[] { Px(16, 32, 16) }, 0, rgb565, brighter, 0, argb, 1, null);
            // 16 × 255 / 31 ≈ 131.6 and 32 × 255 / 63 ≈ 129.5 truncate to 131 and 129; adding 20%
            // of 255, which is 51, gives 182 and 180.
            AssertPx(brighter[0], 182, 180, 182);
            PixelData[] darker = Row(1);
            new PercentOffsetFilter(-100).Apply(new[] { Px(100, 200, 50) }, 0, argb, darker, 0, argb, 1, null);
            // Subtracting 255 would take every channel below zero; the expected black shows the
            // result held at 0 rather than wrapping the unsigned value.
            AssertPx(darker[0], 0, 0, 0);

            // The scale halves the widened values; 50% is the default.
            PixelData[] half = Row(1);
            new PercentScaleFilter().Apply(new[] { Px(16, 32, 16) }, 0, rgb565, half, 0, argb, 1, null);
            // Halving 131 and 129 with truncation gives 65 and 64.
            AssertPx(half[0], 65, 64, 65);

            // The offset filter refuses 101 and the scale filter refuses −1, while −100 above is
            // accepted.
            Assert.Throws<ArgumentException>(() => new PercentOffsetFilter(101));
            Assert.Throws<ArgumentException>(() => new PercentScaleFilter(-1));
        }
    }
}
