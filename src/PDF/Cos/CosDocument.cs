using System.Collections.Generic;
using System.IO;

namespace Dalronia.PDF.Cos
{
	/// <summary>
	/// The object table of one PDF: objects are found through the cross-reference sections
	/// (classic tables and xref streams, newest first along the /Prev chain, so later updates
	/// override earlier ones) and loaded on first use, from the file or from object streams.
	/// Objects added in memory get new numbers after the largest one in use.
	/// </summary>
	internal class CosDocument
	{
		private class Entry
		{
			internal bool Compressed;
			// The object's file offset, or for a compressed object the object stream number.
			internal long Offset;
			internal PDFObject Value;
		}

		private byte[] data;
		private readonly Dictionary<int, Entry> entries = new Dictionary<int, Entry>();
		private int lastNumber;

		/// <summary>
		/// The trailer; entries of older trailers fill in keys the newer ones lack.
		/// </summary>
		internal readonly PDFDict Trailer;

		internal CosDocument()
		{
			this.Trailer = new PDFDict(this);
		}

		internal CosDocument(byte[] data)
		{
			this.data = data;
			this.Trailer = new PDFDict(this);
			int startxref = -1;
			for (int i = data.Length - 9; i >= 0 && startxref < 0; i--)
			{
				if (CosParser.Matches(data, "startxref", i))
					startxref = i + 9;
			}
			if (startxref < 0)
				throw new InvalidDataException("Not a PDF file: startxref is missing");
			long offset = new CosParser(data, this, startxref).ReadInteger();
			HashSet<long> visited = new HashSet<long>();
			while (offset >= 0 && visited.Add(offset))
			{
				PDFDict trailer = this.ReadSection((int)offset);
				foreach (string key in trailer.Keys)
				{
					if (this.Trailer[key] == null)
						this.Trailer[key] = trailer[key];
				}
				offset = (long)trailer.GetNumber("Prev", -1);
			}
			this.lastNumber = System.Math.Max(this.lastNumber, (int)this.Trailer.GetNumber("Size", 0) - 1);
		}

		/// <summary>
		/// Reads one cross-reference section at the offset and returns its trailer dictionary
		/// (for an xref stream, the stream's dictionary). Entries already known from a newer
		/// section are kept; free entries are skipped.
		/// </summary>
		private PDFDict ReadSection(int offset)
		{
			CosParser parser = new CosParser(this.data, this, offset);
			if (parser.ReadKeyword() != "xref")
			{
				parser.Position = offset;
				return this.ReadXrefStream(parser);
			}
			while (true)
			{
				int position = parser.Position;
				string word = parser.ReadKeyword();
				if (word == "trailer")
					break;
				parser.Position = position;
				int first = parser.ReadInteger();
				int count = parser.ReadInteger();
				for (int i = 0; i < count; i++)
				{
					long entryOffset = long.Parse(parser.ReadKeyword());
					parser.ReadKeyword();
					if (parser.ReadKeyword() == "n")
						this.Add(first + i, false, entryOffset);
				}
			}
			PDFDict trailer = (PDFDict)parser.ReadObject();
			// A hybrid file's /XRefStm lists the objects that the table leaves out.
			PDFNumber stream = trailer.Get("XRefStm") as PDFNumber;
			if (stream != null)
				this.ReadXrefStream(new CosParser(this.data, this, (int)stream.Value));
			return trailer;
		}

		private PDFDict ReadXrefStream(CosParser parser)
		{
			PDFStream stream = parser.ReadIndirect() as PDFStream;
			if (stream == null || stream.GetName("Type") != "XRef")
				throw new InvalidDataException("Cross-reference table not found at " + parser.Position);
			byte[] bytes = stream.GetDecodedData();
			double[] widths = ((PDFArray)stream.Get("W")).ToNumbers();
			PDFArray index = stream.Get("Index") as PDFArray;
			double[] ranges = index != null ? index.ToNumbers() : new double[] { 0, stream.GetNumber("Size", 0) };
			int position = 0;
			for (int r = 0; r + 1 < ranges.Length; r += 2)
			{
				for (int i = 0; i < (int)ranges[r + 1]; i++)
				{
					long[] fields = new long[3];
					for (int f = 0; f < 3; f++)
					{
						for (int b = 0; b < (int)widths[f]; b++)
							fields[f] = (fields[f] << 8) | bytes[position++];
					}
					// A zero-width type field means type 1.
					long type = widths[0] == 0 ? 1 : fields[0];
					if (type == 1 || type == 2)
						this.Add((int)ranges[r] + i, type == 2, fields[1]);
				}
			}
			return stream;
		}

		private void Add(int number, bool compressed, long offset)
		{
			if (this.entries.ContainsKey(number))
				return;
			this.entries.Add(number, new Entry { Compressed = compressed, Offset = offset });
			this.lastNumber = System.Math.Max(this.lastNumber, number);
		}

		/// <summary>
		/// The object with the number, loaded on first use; PDFNull when there is none.
		/// </summary>
		internal PDFObject GetObject(int number)
		{
			Entry entry;
			if (!this.entries.TryGetValue(number, out entry))
				return PDFNull.Instance;
			if (entry.Value == null)
			{
				if (entry.Compressed)
					this.LoadObjectStream((int)entry.Offset);
				else
					entry.Value = new CosParser(this.data, this, (int)entry.Offset).ReadIndirect();
				if (entry.Value == null)
					entry.Value = PDFNull.Instance;
			}
			return entry.Value;
		}

		/// <summary>
		/// Loads every object of the object stream that the table still places in it.
		/// </summary>
		private void LoadObjectStream(int streamNumber)
		{
			PDFStream stream = (PDFStream)this.GetObject(streamNumber);
			byte[] bytes = stream.GetDecodedData();
			int count = (int)stream.GetNumber("N", 0);
			int first = (int)stream.GetNumber("First", 0);
			CosParser parser = new CosParser(bytes, this, 0);
			int[] numbers = new int[count];
			int[] offsets = new int[count];
			for (int i = 0; i < count; i++)
			{
				numbers[i] = parser.ReadInteger();
				offsets[i] = parser.ReadInteger();
			}
			for (int i = 0; i < count; i++)
			{
				Entry entry;
				if (this.entries.TryGetValue(numbers[i], out entry) && entry.Compressed && entry.Offset == streamNumber && entry.Value == null)
				{
					parser.Position = first + offsets[i];
					entry.Value = parser.ReadObject();
				}
			}
		}

		/// <summary>
		/// Makes the object an indirect object of this document under a new number.
		/// </summary>
		internal PDFReference AddIndirect(PDFObject value)
		{
			this.lastNumber++;
			this.entries.Add(this.lastNumber, new Entry { Value = value });
			return new PDFReference(this, this.lastNumber);
		}

		/// <summary>
		/// Lets go of the file data; objects not loaded yet can no longer be read.
		/// </summary>
		internal void Close()
		{
			this.data = null;
		}
	}
}
