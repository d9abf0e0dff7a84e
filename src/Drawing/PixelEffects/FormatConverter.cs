/*
 * Moves pixels between two formats by routing them through the shared 32 bpp ARGB format, using
 * one or two scratch buffers from EnsureBuffers depending on which side is already ARGB. A format
 * counts as ARGB only if it is the Format32bppArgb.Instance object itself, so any other object
 * takes the general path.
 */
using Dalronia.Drawing.Imaging;
using Dalronia.Drawing.PixelConversion;

namespace Dalronia.Drawing.PixelEffects
{
	/// <summary>
	/// Converts pixels between formats, going through 32 bpp ARGB where needed.
	/// </summary>
	internal class FormatConverter : FilterBase
	{
		public FormatConverter() : base(2)
		{
		}

		public override void Apply(PixelData[] source, int sourceIndex, PixelFormat2 sourceFormat, PixelData[] target, int targetIndex, PixelFormat2 targetFormat, int count, PixelData[][] buffers)
		{
			PixelFormat2 argb = Format32bppArgb.Instance;

			if (ReferenceEquals(sourceFormat, argb))
			{
				if (ReferenceEquals(targetFormat, argb))
				{
					PixelCopier.Instance.Copy(source, sourceIndex, argb, target, targetIndex, count);
					return;
				}

				// The source is already ARGB, so one buffer holds a plain copy that the target's
				// converter then packs into the target.
				EnsureBuffers(1, count, ref buffers);
				PixelCopier.Instance.Copy(source, sourceIndex, argb, buffers[0], 0, count);
				targetFormat.Converter.FromArgb(buffers[0], 0, argb, target, targetIndex, targetFormat, count);
				return;
			}

			if (ReferenceEquals(targetFormat, argb))
			{
				EnsureBuffers(1, count, ref buffers);
				sourceFormat.Converter.CopyPixels(source, sourceIndex, sourceFormat, buffers[0], 0, argb, count);
				PixelCopier.Instance.Copy(buffers[0], 0, argb, target, targetIndex, count);
				return;
			}

			// Neither side is ARGB: the source is expanded into buffer 0, copied to buffer 1, and
			// buffer 1 is then converted into the target format.
			EnsureBuffers(2, count, ref buffers);
			sourceFormat.Converter.CopyPixels(source, sourceIndex, sourceFormat, buffers[0], 0, argb, count);
			PixelCopier.Instance.Copy(buffers[0], 0, argb, buffers[1], 0, count);
			targetFormat.Converter.FromArgb(buffers[1], 0, argb, target, targetIndex, targetFormat, count);
		}
	}
}
