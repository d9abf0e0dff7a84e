namespace Dalronia.Drawing.Imaging
{
	/// <summary>
	/// Pixel format ids.
	/// </summary>
	internal enum PixelFormats
	{
		Gray
	}
}
