using Dalronia.Drawing.Imaging;

namespace Dalronia.Drawing.PixelEffects
{
	/// <summary>
	/// A pixel filter from one format to another; formats other than 32 bpp ARGB go through
	/// scratch buffers.
	/// </summary>
	internal abstract class FilterBase
	{
		/// <summary>
		/// How many scratch buffers the filter may need at most.
		/// </summary>
		protected readonly int bufferCount;

		protected FilterBase(int bufferCount)
		{
			this.bufferCount = bufferCount;
		}

		public abstract void Apply(PixelData[] source, int sourceIndex, PixelFormat2 sourceFormat, PixelData[] target, int targetIndex, PixelFormat2 targetFormat, int count, PixelData[][] buffers);

		/// <summary>
		/// Makes buffers hold at least n arrays of at least count pixels each, filling in what is
		/// missing or short with new pixels.
		/// </summary>
		public static void EnsureBuffers(int n, int count, ref PixelData[][] buffers)
		{
			if (buffers == null || buffers.Length < n)
				System.Array.Resize(ref buffers, n);
			for (int i = 0; i < n; i++)
			{
				if (buffers[i] != null && buffers[i].Length >= count)
					continue;
				buffers[i] = new PixelData[count];
				for (int j = 0; j < count; j++)
					buffers[i][j] = new PixelData();
			}
		}
	}
}
