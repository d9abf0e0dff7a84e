namespace Dalronia.Drawing.Imaging
{
	/// <summary>
	/// A pixel layout in 32-bit words: how many bits a pixel takes, each channel's maximum, and
	/// the converter that moves its pixels to and from other formats.
	/// </summary>
	internal abstract class PixelFormat2
	{
		/// <summary>
		/// Masks for 16-bit pixels: blue of the pixel in the upper half of a word, and each half.
		/// </summary>
		public const uint WrappedBlueMask = 0x001F0000u;
		public const uint LowWordMask = 0x0000FFFFu;
		public const uint HighWordMask = 0xFFFF0000u;

		/// <summary>
		/// Red and blue maxima; pixelMask is the widest channel's maximum, which is green's.
		/// </summary>
		internal uint maxRed;
		internal uint maxBlue;
		internal uint pixelMask;
		internal int bitsPerPixel;
		/// <summary>
		/// The value converters write into Packed (the alpha slot) of each pixel they produce.
		/// </summary>
		internal uint alphaValue;
		internal PixelConverterBase Converter;

		public abstract void ReadPixel(uint[] data, ref int bitOffset, PixelData pixel);

		public abstract void WritePixel(uint[] data, ref int bitOffset, PixelData pixel);

		public abstract uint GetPixelMask();
	}
}
