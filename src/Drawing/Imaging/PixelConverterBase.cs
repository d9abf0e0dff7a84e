namespace Dalronia.Drawing.Imaging
{
	/// <summary>
	/// Moves pixels between formats: to the converter's own format (Convert) and back
	/// (ConvertBack), between any two formats (CopyPixels), and out of 32 bpp ARGB (FromArgb).
	/// </summary>
	internal abstract class PixelConverterBase
	{
		protected readonly PixelFormats format;

		protected PixelConverterBase(PixelFormats format)
		{
			this.format = format;
		}

		public abstract void Convert(PixelData[] source, int sourceIndex, PixelFormat2 sourceFormat, PixelData[] target, int targetIndex, PixelFormat2 targetFormat, int count);

		public abstract void ConvertBack(PixelData[] source, int sourceIndex, PixelFormat2 sourceFormat, PixelData[] target, int targetIndex, PixelFormat2 targetFormat, int count);

		public abstract void CopyPixels(PixelData[] source, int sourceIndex, PixelFormat2 sourceFormat, PixelData[] target, int targetIndex, PixelFormat2 targetFormat, int count);

		public abstract void FromArgb(PixelData[] source, int sourceIndex, PixelFormat2 sourceFormat, PixelData[] target, int targetIndex, PixelFormat2 targetFormat, int count);
	}
}
