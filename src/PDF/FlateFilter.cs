using System.IO;
using System.IO.Compression;

namespace Dalronia.PDF
{
	/// <summary>
	/// The /FlateDecode filter. Each Encode call gives a whole zlib stream of its input, so the
	/// one shared instance serves every stream and Flush has nothing left to write.
	/// </summary>
	internal class FlateFilter : StreamFilter
	{
		public static readonly FlateFilter Instance = new FlateFilter();

		private FlateFilter() : base(null)
		{
		}

		internal override string Name
		{
			get { return "/FlateDecode"; }
		}

		public override int Encode(byte[] data, int offset, int length)
		{
			MemoryStream output = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(output, CompressionLevel.Optimal))
				zlib.Write(data, offset, length);
			this.encodedData = output.ToArray();
			return this.encodedData.Length;
		}

		public override void Flush()
		{
		}
	}
}
