using Dalronia.Drawing.Imaging;

namespace Dalronia.Drawing.PixelConversion
{
	/// <summary>
	/// One pixel per 32-bit word, 8 bits each of alpha (held in Packed), red, green and blue from
	/// the top down. Filters work in this format.
	/// </summary>
	internal class Format32bppArgb : PixelFormat2
	{
		private Format32bppArgb()
		{
			maxRed = maxBlue = pixelMask = 255u;
			alphaValue = 255u;
			bitsPerPixel = 32;
		}

		public override void ReadPixel(uint[] data, ref int bitOffset, PixelData pixel)
		{
			uint word = data[bitOffset >> 5];
			pixel.Packed = word >> 24;
			pixel.Red = (word >> 16) & 255u;
			pixel.Green = (word >> 8) & 255u;
			pixel.Blue = word & 255u;
			bitOffset += bitsPerPixel;
		}

		public override void WritePixel(uint[] data, ref int bitOffset, PixelData pixel)
		{
			data[bitOffset >> 5] = pixel.Packed << 24 | pixel.Red << 16 | pixel.Green << 8 | pixel.Blue;
			bitOffset += bitsPerPixel;
		}

		public override uint GetPixelMask()
		{
			return pixelMask;
		}

		internal static readonly Format32bppArgb Instance = new Format32bppArgb();
	}
}
