using System;
using Dalronia.Drawing.Imaging;

namespace Dalronia.Drawing.PixelConversion
{
	/// <summary>
	/// Per-pixel work within one format: plain copy, and the two percent operations behind
	/// PercentOffsetFilter (OffsetByPercent) and PercentScaleFilter (ScaleByPercent). Packed is copied unchanged.
	/// </summary>
	internal class PixelCopier
	{
		internal static readonly PixelCopier Instance = new PixelCopier();

		public void Copy(PixelData[] source, int sourceIndex, PixelFormat2 format, PixelData[] target, int targetIndex, int count)
		{
			for (int i = 0; i < count; i++)
			{
				PixelData s = source[sourceIndex + i];
				PixelData d = target[targetIndex + i];
				d.Packed = s.Packed;
				d.Red = s.Red;
				d.Green = s.Green;
				d.Blue = s.Blue;
				d.Alpha = s.Alpha;
			}
		}

		/// <summary>
		/// Moves each channel by percent of its maximum, clipped to 0..maximum: +20 on 255 adds 51.
		/// </summary>
		public void OffsetByPercent(PixelData[] source, int sourceIndex, PixelFormat2 format, PixelData[] target, int targetIndex, int count, int percent)
		{
			Copy(source, sourceIndex, format, target, targetIndex, count);
			for (int i = 0; i < count; i++)
			{
				PixelData d = target[targetIndex + i];
				d.Red = Offset(d.Red, format.maxRed, percent);
				d.Green = Offset(d.Green, format.pixelMask, percent);
				d.Blue = Offset(d.Blue, format.maxBlue, percent);
			}
		}

		/// <summary>
		/// Scales each channel to percent of its value, truncating: 50 turns 255 into 127.
		/// </summary>
		public void ScaleByPercent(PixelData[] source, int sourceIndex, PixelFormat2 format, PixelData[] target, int targetIndex, int count, int percent)
		{
			Copy(source, sourceIndex, format, target, targetIndex, count);
			for (int i = 0; i < count; i++)
			{
				PixelData d = target[targetIndex + i];
				d.Red = d.Red * (uint)percent / 100;
				d.Green = d.Green * (uint)percent / 100;
				d.Blue = d.Blue * (uint)percent / 100;
			}
		}

		private static uint Offset(uint value, uint max, int percent)
		{
			long result = value + (long)max * percent / 100;
			return (uint)Math.Min(Math.Max(result, 0), max);
		}
	}
}
