namespace Dalronia.Drawing.Imaging
{
	/// <summary>
	/// Holds the channel values of a single pixel.
	/// </summary>
	internal class PixelData
	{
		/// <summary>
		/// Channels are held as separate uint values; ranges depend on the pixel format.
		/// </summary>
		public uint Packed;
		public uint Red;
		public uint Green;
		public uint Blue;
		public uint Alpha;
	}
}
