using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Dalronia.PDF
{
	/// <summary>
	/// The PDF serializer. Objects are numbered by key (any object: a COS object, a string such
	/// as "/Info", a signer's own object) in the order the keys are first met; text goes to
	/// Buffer and on to the PDFBufferedStream, and the file ends with a classic cross-reference
	/// table and the trailer.
	/// </summary>
	internal class PdfObjectWriter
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

			public void Close()
			{
				this.writer.CloseContainer(true);
			}
		}

		private readonly PDFBufferedStream stream;
		private readonly Dictionary<object, XrefEntry> entries = new Dictionary<object, XrefEntry>();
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
					StringBuilder hex = new StringBuilder("<FEFF");
					foreach (char u in value)
						hex.Append(((int)u).ToString("X4"));
					this.Write(hex.Append('>').ToString());
					return;
				}
			}
			this.WriteString(Encoding.Latin1.GetBytes(value));
		}

		/// <summary>
		/// A literal string of the bytes, with (, ) and \ escaped and CR written as \r.
		/// </summary>
		internal void WriteString(byte[] value)
		{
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
		}

		internal void EndObject()
		{
			this.Buffer.Append("\nendobj\n");
			this.Flush();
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
			this.Buffer.Append("\nstream\r\n");
			this.Flush();
			this.stream.Write(data, 0, data.Length);
			this.Buffer.Append("\r\nendstream");
		}

		/// <summary>
		/// Keeps the delegate that fills the trailer dictionary; WriteCrossReference calls it.
		/// </summary>
		internal void WriteTrailer(Action<PdfObjectWriter> fill)
		{
			this.trailer = fill;
		}

		/// <summary>
		/// Writes the cross-reference table, the trailer and startxref. Objects numbered but
		/// never written are listed as free.
		/// </summary>
		internal void WriteCrossReference()
		{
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
