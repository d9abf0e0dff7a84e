using System;
using System.IO;
using System.IO.Compression;

namespace Dalronia.PDF.Cos
{
	/// <summary>
	/// A stream object: its dictionary and its data as it stands in the file (still encoded by
	/// the stream's /Filter). Data made in memory has no /Filter, and the writer compresses it.
	/// </summary>
	internal sealed class PDFStream : PDFDict
	{
		internal byte[] Data;

		internal PDFStream(CosDocument document, byte[] data) : base(document)
		{
			this.Data = data;
		}

		/// <summary>
		/// The data with its filters undone. Only FlateDecode (with PNG predictors) is known.
		/// </summary>
		internal byte[] GetDecodedData()
		{
			PDFObject filter = this.Get("Filter");
			PDFObject parameters = this.Get("DecodeParms");
			PDFArray filters = filter as PDFArray;
			int count = filters != null ? filters.Count : filter == null ? 0 : 1;
			byte[] data = this.Data;
			for (int i = 0; i < count; i++)
			{
				PDFName name = (filters != null ? filters.Get(i) : filter) as PDFName;
				PDFDict decodeParms = (parameters is PDFArray ? ((PDFArray)parameters).Get(i) : parameters) as PDFDict;
				if (name == null || (name.Value != "FlateDecode" && name.Value != "Fl"))
					throw new NotSupportedException("Stream filter is not supported: " + (name == null ? "?" : name.Value));
				data = Inflate(data, decodeParms);
			}
			return data;
		}

		internal static byte[] Deflate(byte[] data)
		{
			MemoryStream output = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(output, CompressionLevel.Optimal))
				zlib.Write(data, 0, data.Length);
			return output.ToArray();
		}

		private static byte[] Inflate(byte[] data, PDFDict parameters)
		{
			MemoryStream output = new MemoryStream();
			using (ZLibStream zlib = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress))
				zlib.CopyTo(output);
			byte[] result = output.ToArray();
			int predictor = parameters == null ? 1 : (int)parameters.GetNumber("Predictor", 1);
			if (predictor < 10)
				return result;
			// PNG predictors: every row starts with its own filter type byte.
			int colors = (int)parameters.GetNumber("Colors", 1);
			int bits = (int)parameters.GetNumber("BitsPerComponent", 8);
			int columns = (int)parameters.GetNumber("Columns", 1);
			int bpp = Math.Max(1, colors * bits / 8);
			int rowLength = (columns * colors * bits + 7) / 8;
			int rows = result.Length / (rowLength + 1);
			byte[] decoded = new byte[rows * rowLength];
			for (int r = 0; r < rows; r++)
			{
				int type = result[r * (rowLength + 1)];
				int source = r * (rowLength + 1) + 1;
				int row = r * rowLength;
				for (int i = 0; i < rowLength; i++)
				{
					int left = i >= bpp ? decoded[row + i - bpp] : 0;
					int up = r > 0 ? decoded[row + i - rowLength] : 0;
					int upLeft = r > 0 && i >= bpp ? decoded[row + i - rowLength - bpp] : 0;
					int value = result[source + i];
					switch (type)
					{
						case 1: value += left; break;
						case 2: value += up; break;
						case 3: value += (left + up) / 2; break;
						case 4: value += Paeth(left, up, upLeft); break;
					}
					decoded[row + i] = (byte)value;
				}
			}
			return decoded;
		}

		private static int Paeth(int a, int b, int c)
		{
			int p = a + b - c;
			int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
			return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
		}

		/// <summary>
		/// Writes the dictionary with a direct /Length, then the data. Data without a /Filter is
		/// compressed with Flate on the way.
		/// </summary>
		internal override void Save(PdfObjectWriter writer)
		{
			byte[] data = this.Data;
			bool compress = this["Filter"] == null && this["DecodeParms"] == null && data.Length > 0;
			if (compress)
				data = Deflate(data);
			writer.BeginDictionary();
			this.SaveEntries(writer, "Length");
			if (compress)
				writer.Dictionary.AddName("/Filter", "/FlateDecode");
			writer.Dictionary.AddNumber("/Length", data.Length);
			writer.Dictionary.Close();
			writer.WriteStream(data);
		}
	}
}
