using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Dalronia.Configuration;

namespace Dalronia.PDF
{
	/// <summary>
	/// The PDF serializer. Objects are numbered by key (any object: a COS object, a string such
	/// as "/Info", a signer's own object) in the order the keys are first met; text goes to
	/// Buffer and on to the PDFBufferedStream, and the file ends with a classic cross-reference
	/// table and the trailer.
	/// </summary>
	internal partial class PdfObjectWriter
	{
		internal class XrefEntry
		{
			internal readonly object Key;
			internal readonly int Number;
			// -1 until the object is written.
			internal long Offset = -1;

			internal XrefEntry(object key, int number)
			{
				this.Key = key;
				this.Number = number;
			}

			/// <summary>
			/// Raised by WriteCrossReference for an entry still unwritten, so that its handler
			/// writes the object; a handler finds the entry written when another ran first.
			/// </summary>
			internal event Action<PdfObjectWriter, XrefEntry> Writing;

			internal void RaiseWriting(PdfObjectWriter writer)
			{
				if (this.Writing != null)
					this.Writing(writer, this);
			}
		}

		/// <summary>
		/// Writes entries into the innermost open dictionary. Keys and names are given as
		/// written, with their slash: AddName("/Type", "/Page").
		/// </summary>
		internal class DictionaryWriter
		{
			private readonly PdfObjectWriter writer;

			internal DictionaryWriter(PdfObjectWriter writer)
			{
				this.writer = writer;
			}

			public void AddName(string key, string name)
			{
				this.writer.Write(key);
				this.writer.Write(name);
			}

			public void AddNumber(string key, double value)
			{
				this.writer.Write(key);
				this.writer.Write(FormatNumber(value));
			}

			public void AddNumbers(string key, double[] values)
			{
				this.writer.Write(key);
				this.writer.BeginArray();
				foreach (double value in values)
					this.writer.Write(FormatNumber(value));
				this.writer.Array.Close();
			}

			public void AddString(string key, string value)
			{
				this.writer.Write(key);
				this.writer.WriteString(value);
			}

			public void AddDate(string key, DateTime date)
			{
				this.AddString(key, FormatDate(date));
			}

			public void AddReference(string key, object target)
			{
				this.writer.Write(key);
				this.writer.WriteReference(target);
			}

			public void AddBoolean(string key, bool value)
			{
				this.writer.Write(key);
				this.writer.Write(value ? "true" : "false");
			}

			/// <summary>
			/// A hex string, encrypted like every string of the object unless encrypt is false.
			/// </summary>
			public void AddHexString(string key, byte[] value, bool encrypt)
			{
				this.writer.Write(key);
				this.writer.WriteHexString(value, encrypt);
			}

			public void AddRectangle(string key, BoundingBox box)
			{
				this.AddNumbers(key, new double[] { box.Left, box.Bottom, box.Right, box.Top });
			}

			public void BeginArray(string key)
			{
				this.writer.Write(key);
				this.writer.BeginArray();
			}

			public void BeginDictionary(string key)
			{
				this.writer.Write(key);
				this.writer.BeginDictionary();
			}

			public void Close()
			{
				this.writer.CloseContainer(false);
			}
		}

		internal class ArrayWriter
		{
			private readonly PdfObjectWriter writer;

			internal ArrayWriter(PdfObjectWriter writer)
			{
				this.writer = writer;
			}

			public void AddReference(object target)
			{
				this.writer.WriteReference(target);
			}

			public void AddString(string value)
			{
				this.writer.WriteString(value);
			}

			public void AddName(string name)
			{
				this.writer.Write(name);
			}

			public void AddNumber(double value)
			{
				this.writer.Write(FormatNumber(value));
			}

			/// <summary>
			/// The numbers as items of this array, without brackets of their own.
			/// </summary>
			public void AddNumbers(double[] values)
			{
				foreach (double value in values)
					this.AddNumber(value);
			}

			public void AddHexString(byte[] value)
			{
				this.writer.WriteHexString(value, true);
			}

			public void BeginArray()
			{
				this.writer.BeginArray();
			}

			public void BeginDictionary()
			{
				this.writer.BeginDictionary();
			}

			public void Close()
			{
				this.writer.CloseContainer(true);
			}
		}

		private readonly PDFBufferedStream stream;
		private readonly Dictionary<object, XrefEntry> entries = new Dictionary<object, XrefEntry>();
		// The key that encrypts the strings and streams of the object being written; null
		// outside objects, without encryption and in the encryption dictionary itself.
		private EncryptionDictionary encryption;
		private int objectNumber;
		private bool encrypting;
		// Where the data of the open stream starts in Buffer, and whether it skips the filters.
		private int dataStart;
		private bool rawData;
		// true for an open array, false for an open dictionary.
		private readonly Stack<bool> containers = new Stack<bool>();
		private readonly DictionaryWriter dictionary;
		private readonly ArrayWriter array;
		private Action<PdfObjectWriter> trailer;

		/// <summary>
		/// Text not yet passed to the stream; every char stands for one byte (Latin-1).
		/// </summary>
		internal readonly StringBuilder Buffer = new StringBuilder();

		/// <summary>
		/// The numbered objects in number order (object n at index n - 1).
		/// </summary>
		internal readonly List<XrefEntry> Objects = new List<XrefEntry>();

		/// <summary>
		/// The filters the next stream's data goes through; WriteFilters names them in the
		/// stream's dictionary and the data, once written, empties the list.
		/// </summary>
		internal readonly IList<StreamFilter> Filters = new List<StreamFilter>();

		internal readonly PdfOutputSettings settings;

		/// <summary>
		/// The key of the ICC-based sRGB colour space that sRGB colours and transparency groups
		/// refer to.
		/// </summary>
		internal readonly Drawing.Colors.ColorSpace sRGB = Drawing.Colors.sRGB.Instance;

		internal PdfObjectWriter(PDFBufferedStream stream)
		{
			this.stream = stream;
			this.dictionary = new DictionaryWriter(this);
			this.array = new ArrayWriter(this);
		}

		internal DictionaryWriter Dictionary
		{
			get { return this.dictionary; }
		}

		/// <summary>
		/// The array writer, or null when the innermost open container is not an array.
		/// </summary>
		internal ArrayWriter Array
		{
			get { return this.containers.Count > 0 && this.containers.Peek() ? this.array : null; }
		}

		/// <summary>
		/// The byte offset in the output at which the next text lands.
		/// </summary>
		internal long Position
		{
			get { return this.stream.Position + this.Buffer.Length; }
		}

		/// <summary>
		/// Integers without a fraction, other numbers with up to 10 decimals: 3, -0.5.
		/// </summary>
		internal static string FormatNumber(double value)
		{
			if (value == Math.Floor(value) && Math.Abs(value) < 1e15)
				return ((long)value).ToString(CultureInfo.InvariantCulture);
			return value.ToString("0.##########", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A PDF date: D:20240131142500+01'00'.
		/// </summary>
		internal static string FormatDate(DateTime date)
		{
			string text = "D:" + date.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
			if (date.Kind == DateTimeKind.Utc)
				return text + "Z";
			TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(date);
			return text + (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString("hh") + "'" + offset.ToString("mm") + "'";
		}

		internal XrefEntry GetEntry(object key)
		{
			XrefEntry entry;
			if (!this.entries.TryGetValue(key, out entry))
			{
				entry = new XrefEntry(key, this.Objects.Count + 1);
				this.entries.Add(key, entry);
				this.Objects.Add(entry);
			}
			return entry;
		}

		/// <summary>
		/// Appends a token, with a space before it unless it follows a line end or an opening
		/// bracket.
		/// </summary>
		internal void Write(string token)
		{
			if (this.Buffer.Length > 0)
			{
				char last = this.Buffer[this.Buffer.Length - 1];
				if (last != '\n' && last != '[' && last != '<')
					this.Buffer.Append(' ');
			}
			this.Buffer.Append(token);
		}

		internal void WriteReference(object key)
		{
			this.Write(this.GetEntry(key).Number.ToString(CultureInfo.InvariantCulture) + " 0 R");
		}

		/// <summary>
		/// A literal string for ASCII text, otherwise UTF-16BE with a byte order mark in hex.
		/// </summary>
		internal void WriteString(string value)
		{
			foreach (char c in value)
			{
				if (c > '~')
				{
					byte[] bytes = new byte[2 + value.Length * 2];
					bytes[0] = 0xFE;
					bytes[1] = 0xFF;
					Encoding.BigEndianUnicode.GetBytes(value, 0, value.Length, bytes, 2);
					this.WriteHexString(bytes, true);
					return;
				}
			}
			this.WriteString(Encoding.Latin1.GetBytes(value));
		}

		/// <summary>
		/// A literal string of the bytes, with (, ) and \ escaped and CR written as \r; in hex
		/// when it has to be encrypted.
		/// </summary>
		internal void WriteString(byte[] value)
		{
			if (this.encrypting)
			{
				this.WriteHexString(value, true);
				return;
			}
			StringBuilder text = new StringBuilder("(");
			foreach (byte b in value)
			{
				if (b == '(' || b == ')' || b == '\\')
					text.Append('\\').Append((char)b);
				else if (b == 13)
					text.Append("\\r");
				else
					text.Append((char)b);
			}
			this.Write(text.Append(')').ToString());
		}

		/// <summary>
		/// A hex string; inside an encrypted object it is encrypted unless encrypt is false.
		/// </summary>
		internal void WriteHexString(byte[] value, bool encrypt)
		{
			if (encrypt && this.encrypting)
				value = this.encryption.Encrypt(this.objectNumber, value);
			this.Write("<" + Convert.ToHexString(value) + ">");
		}

		internal void WriteNumber(long value)
		{
			this.Write(value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// A date for XMP: 2024-01-31T14:25:00+01:00.
		/// </summary>
		internal static string FormatXmpDate(DateTime date)
		{
			return date.ToString("yyyy-MM-dd'T'HH:mm:ssK", CultureInfo.InvariantCulture);
		}

		internal void WriteHeader()
		{
			// The comment's bytes above 127 mark the file as binary.
			this.Buffer.Append("%PDF-1.7\n%\u00e2\u00e3\u00cf\u00d3\n");
		}

		internal void BeginObject(object key)
		{
			XrefEntry entry = this.GetEntry(key);
			entry.Offset = this.Position;
			this.Buffer.Append(entry.Number.ToString(CultureInfo.InvariantCulture)).Append(" 0 obj\n");
			this.objectNumber = entry.Number;
			this.encrypting = this.encryption != null && !ReferenceEquals(key, this.encryption);
		}

		internal void EndObject()
		{
			this.Buffer.Append("\nendobj\n");
			this.Flush();
			this.encrypting = false;
		}

		internal void BeginDictionary()
		{
			this.Write("<<");
			this.containers.Push(false);
		}

		internal void BeginArray()
		{
			this.Write("[");
			this.containers.Push(true);
		}

		private void CloseContainer(bool isArray)
		{
			if (this.containers.Count == 0 || this.containers.Pop() != isArray)
				throw new InvalidOperationException("No open " + (isArray ? "array" : "dictionary") + " to close");
			this.Write(isArray ? "]" : ">>");
		}

		/// <summary>
		/// Writes stream data after the stream's dictionary, between "stream" and "endstream".
		/// </summary>
		internal void WriteStream(byte[] data)
		{
			this.BeginStream();
			this.WriteData(this.encrypting ? this.encryption.Encrypt(this.objectNumber, data) : data);
			this.Buffer.Append('\r');
			this.EndStream();
		}

		/// <summary>
		/// Writes the data read from the stream (from its start when it can seek) through the
		/// filters unless raw, and encrypted if encrypt; returns the length written.
		/// </summary>
		internal long WriteStream(Stream data, bool raw, bool encrypt)
		{
			MemoryStream copy = new MemoryStream();
			if (data.CanSeek)
				data.Position = 0;
			data.CopyTo(copy);
			byte[] bytes = raw ? copy.ToArray() : this.ApplyFilters(copy.GetBuffer(), (int)copy.Length);
			if (encrypt && this.encrypting)
				bytes = this.encryption.Encrypt(this.objectNumber, bytes);
			this.BeginStream();
			this.WriteData(bytes);
			this.Buffer.Append('\r');
			this.EndStream();
			return bytes.Length;
		}

		/// <summary>
		/// Names the filters of the next stream in the open dictionary.
		/// </summary>
		internal void WriteFilters()
		{
			if (this.Filters.Count == 0)
				return;
			this.Dictionary.BeginArray("/Filter");
			foreach (StreamFilter filter in this.Filters)
				this.Write(filter.Name);
			this.Array.Close();
		}

		internal void BeginStream()
		{
			this.Buffer.Append("\nstream\r\n");
		}

		internal void EndStream()
		{
			this.Buffer.Append("\nendstream");
		}

		/// <summary>
		/// Starts the data of a stream: what Buffer gets until EndData is the data, which goes
		/// out through the filters (unless raw) and the encryption.
		/// </summary>
		internal void BeginData(bool raw)
		{
			this.Flush();
			this.dataStart = this.Buffer.Length;
			this.rawData = raw;
		}

		internal void EndData()
		{
			byte[] data = Encoding.Latin1.GetBytes(this.Buffer.ToString(this.dataStart, this.Buffer.Length - this.dataStart));
			this.Buffer.Length = this.dataStart;
			if (!this.rawData)
				data = this.ApplyFilters(data, data.Length);
			if (this.encrypting)
				data = this.encryption.Encrypt(this.objectNumber, data);
			this.WriteData(data);
		}

		private void WriteData(byte[] data)
		{
			this.Flush();
			this.stream.Write(data, 0, data.Length);
		}

		/// <summary>
		/// Encodes with the filters, the last named first (decoding undoes them in the order
		/// named), and empties the list.
		/// </summary>
		private byte[] ApplyFilters(byte[] data, int length)
		{
			for (int i = this.Filters.Count - 1; i >= 0; i--)
			{
				length = this.Filters[i].Encode(data, 0, length);
				data = this.Filters[i].EncodedData;
			}
			this.Filters.Clear();
			if (data.Length != length)
				System.Array.Resize(ref data, length);
			return data;
		}

		/// <summary>
		/// Keeps the delegate that fills the trailer dictionary; WriteCrossReference calls it.
		/// </summary>
		internal void WriteTrailer(Action<PdfObjectWriter> fill)
		{
			this.trailer = fill;
		}

		/// <summary>
		/// Writes the objects still unwritten (through their Writing handlers, or as COS objects),
		/// then the cross-reference table, the trailer and startxref. Objects numbered but never
		/// written are listed as free.
		/// </summary>
		internal void WriteCrossReference()
		{
			for (int i = 0; i < this.Objects.Count; i++)
			{
				XrefEntry entry = this.Objects[i];
				if (entry.Offset < 0)
					entry.RaiseWriting(this);
				// A COS object nothing else wrote (one copied from another file) goes as it stands.
				Cos.PDFObject value = entry.Key as Cos.PDFObject;
				if (entry.Offset < 0 && value != null)
				{
					this.BeginObject(value);
					value.Save(this);
					this.EndObject();
				}
			}
			long start = this.Position;
			this.Buffer.Append("xref\n0 ").Append(this.Objects.Count + 1).Append("\n0000000000 65535 f\r\n");
			foreach (XrefEntry entry in this.Objects)
			{
				if (entry.Offset < 0)
					this.Buffer.Append("0000000000 00001 f\r\n");
				else
					this.Buffer.Append(entry.Offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n\r\n");
			}
			this.Buffer.Append("trailer\n");
			this.BeginDictionary();
			if (this.trailer != null)
				this.trailer(this);
			this.Dictionary.Close();
			this.Buffer.Append("\nstartxref\n").Append(start).Append("\n%%EOF\n");
			this.Flush();
		}

		private void Flush()
		{
			byte[] bytes = Encoding.Latin1.GetBytes(this.Buffer.ToString());
			this.stream.Write(bytes, 0, bytes.Length);
			this.Buffer.Clear();
		}
	}
}
