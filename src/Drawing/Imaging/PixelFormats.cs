namespace Dalronia.Drawing.Imaging
{
	/// <summary>
	/// Pixel format ids; n0158 is the gray format.
	/// </summary>
	internal enum PixelFormats
	{
		n0158
	}
}
