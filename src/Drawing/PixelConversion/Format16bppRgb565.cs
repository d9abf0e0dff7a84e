/*
 * Reads and writes 16-bit 5-6-5 pixels packed two to a 32-bit word. The bit offset selects the
 * word and whether the pixel sits in its low or high half, and each call advances the offset by
 * 16. One shared object is exposed through Instance, and the private constructor allows no others.
 */
using Dalronia.Drawing.Imaging;

namespace Dalronia.Drawing.PixelConversion
{
	/// <summary>
	/// Pixel format with 16 bits per pixel: 5 bits red, 6 bits green and 5 bits blue.
	/// </summary>
	internal class Format16bppRgb565 : PixelFormat2
	{
		public const uint SixBitMask = 63u;
		public const uint GreenMask = 2016u;
		public const uint RedMask = 63488u;
		/// <summary>
		/// These are the green and red fields shifted up by 16 bits, for a pixel stored in the high
		/// half of a word.
		/// </summary>
		public const uint WrappedGreenMask = 132120576u;
		public const uint WrappedRedMask = 4160749568u;

		private Format16bppRgb565()
		{
			maxRed = maxBlue = 31u;
			pixelMask = SixBitMask;
			bitsPerPixel = 16;
			Converter = GrayscaleConverter.Instance;
		}

		public override void ReadPixel(uint[] data, ref int bitOffset, PixelData pixel)
		{
			uint word = data[bitOffset >> 5];

			// Example: bitOffset 48 selects word 48 >> 5 = 1, and 48 % 32 = 16, so the high-half
			// masks and shifts are used.
			if (bitOffset % 32 == 0)
			{
				pixel.Blue = word & 31u;
				pixel.Green = (word & GreenMask) >> 5;
				pixel.Red = (word & RedMask) >> 11;
			}
			else
			{
				pixel.Blue = (word & WrappedBlueMask) >> 16;
				pixel.Green = (word & WrappedGreenMask) >> 21;
				pixel.Red = (word & WrappedRedMask) >> 27;
			}

			bitOffset += bitsPerPixel;
		}

		public override void WritePixel(uint[] data, ref int bitOffset, PixelData pixel)
		{
			// Example: red 31, green 63 and blue 31 pack to 65535, a full 16-bit value.
			uint value = pixel.Red << 11 | pixel.Green << 5 | pixel.Blue;
			int index = bitOffset >> 5;

			if (bitOffset % 32 != 0)
			{
				data[index] = data[index] & LowWordMask | value << 16;
			}
			else
			{
				data[index] = data[index] & HighWordMask | value;
			}

			bitOffset += bitsPerPixel;
		}

		public override uint GetPixelMask()
		{
			return pixelMask;
		}

		internal static readonly Format16bppRgb565 Instance = new Format16bppRgb565();
	}
}
