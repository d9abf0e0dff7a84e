/*
 * Reads PDF tokens and objects straight from a byte array, starting at Position and leaving
 * Position just past whatever was read. ReadObject looks at the first byte to pick names, literal
 * strings, arrays, dictionaries or hex strings, and reads anything else as a keyword that must be
 * true, false, null, a number or a reference. ReadIndirect adds the "n g obj" header and stream
 * data on top of ReadObject. Callers often save Position, read ahead and restore it to look at a
 * token without consuming it. References and dictionaries keep the CosDocument so they can be
 * resolved later.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Dalronia.PDF.Cos
{
	/// <summary>
	/// Reads COS objects from PDF bytes at a position the caller sets and the reader moves on.
	/// </summary>
	internal class CosParser
	{
		private readonly byte[] data;
		private readonly CosDocument document;
		internal int Position;

		internal CosParser(byte[] data, CosDocument document, int position)
		{
			this.data = data;
			this.document = document;
			this.Position = position;
		}

		/// <summary>
		/// These are the six PDF white-space bytes: NUL, tab, line feed, form feed, carriage return
		/// and space.
		/// </summary>
		private static bool IsSpace(byte b)
		{
			return b == 0 || b == 9 || b == 10 || b == 12 || b == 13 || b == 32;
		}

		/// <summary>
		/// A delimiter ends a keyword or name without being consumed, so in "/A/B" the first name
		/// stops at the second slash.
		/// </summary>
		private static bool IsDelimiter(byte b)
		{
			return b == '(' || b == ')' || b == '<' || b == '>' || b == '[' || b == ']' || b == '{' || b == '}' || b == '/' || b == '%';
		}

		/// <summary>
		/// Skips white space and comments.
		/// </summary>
		internal void SkipSpaces()
		{
			while (this.Position < this.data.Length)
			{
				byte b = this.data[this.Position];
				if (b == '%')
				{
					// This skips to the end of the comment line; the CR or LF itself is then
					// skipped as white space on the next pass.
					while (this.Position < this.data.Length && this.data[this.Position] != 10 && this.data[this.Position] != 13)
						this.Position++;
				}
				else if (IsSpace(b))
					this.Position++;
				else
					break;
			}
		}

		/// <summary>
		/// Reads a run of regular characters (a number or keyword); empty before a delimiter.
		/// </summary>
		internal string ReadKeyword()
		{
			this.SkipSpaces();
			int start = this.Position;
			// If a delimiter or the end of data comes first, the loop never runs and the result is
			// the empty string, with Position left on that byte.
			while (this.Position < this.data.Length && !IsSpace(this.data[this.Position]) && !IsDelimiter(this.data[this.Position]))
				this.Position++;
			return Encoding.Latin1.GetString(this.data, start, this.Position - start);
		}

		internal int ReadInteger()
		{
			string word = this.ReadKeyword();
			int value;
			// Only a sign is allowed, so "1.0" or an empty word throws. The message reports the
			// position after the word.
			if (!int.TryParse(word, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
				throw new InvalidDataException("Integer expected in PDF data at " + this.Position + ": '" + word + "'");
			return value;
		}

		internal PDFObject ReadObject()
		{
			this.SkipSpaces();
			if (this.Position >= this.data.Length)
				throw new InvalidDataException("Unexpected end of PDF data");
			switch (this.data[this.Position])
			{
				case (byte)'/':
					this.Position++;
					return new PDFName(this.ReadName());
				case (byte)'(':
					return this.ReadLiteral();
				case (byte)'[':
					this.Position++;
					PDFArray array = new PDFArray();
					while (true)
					{
						this.SkipSpaces();
						// If the data ends before ']', the next ReadObject call throws the
						// end-of-data error.
						if (this.Position < this.data.Length && this.data[this.Position] == ']')
						{
							this.Position++;
							return array;
						}
						array.Add(this.ReadObject());
					}
				case (byte)'<':
					// "<<" opens a dictionary; a single '<' opens a hex string.
					if (this.Position + 1 < this.data.Length && this.data[this.Position + 1] == '<')
						return this.ReadDictionary();
					return this.ReadHex();
			}
			// The start is kept so an error can point at the token's first byte rather than its
			// end.
			int start = this.Position;
			string word = this.ReadKeyword();
			if (word == "true")
				return PDFBoolean.True;
			if (word == "false")
				return PDFBoolean.False;
			if (word == "null")
				return PDFNull.Instance;
			double value;
			if (!double.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				throw new InvalidDataException("Unexpected token in PDF data at " + start + ": '" + word + "'");
			// "n g R" is a reference; anything else after an integer leaves the number alone.
			if (word.IndexOf('.') < 0 && value >= 0)
			{
				// This is a lookahead. In "[1 2 3]", reading 1 also reads "2" and "3"; since "3"
				// is not "R", Position goes back and 1 stays a number. In "5 0 R" the result is a
				// reference to object 5, and the generation is dropped.
				int next = this.Position;
				string generation = this.ReadKeyword();
				int dummy;
				// NumberStyles.None rejects a sign or a decimal point, so "5 -1 R" is not taken as
				// a reference.
				if (generation.Length > 0 && int.TryParse(generation, NumberStyles.None, CultureInfo.InvariantCulture, out dummy) && this.ReadKeyword() == "R")
					return new PDFReference(this.document, (int)value);
				this.Position = next;
			}
			return new PDFNumber(value);
		}

		private PDFDict ReadDictionary()
		{
			this.Position += 2;
			PDFDict dict = new PDFDict(this.document);
			while (true)
			{
				this.SkipSpaces();
				if (this.Position + 1 < this.data.Length && this.data[this.Position] == '>' && this.data[this.Position + 1] == '>')
				{
					this.Position += 2;
					return dict;
				}
				// Dictionary keys must be names; anything else, such as a number, throws.
				PDFName key = this.ReadObject() as PDFName;
				if (key == null)
					throw new InvalidDataException("Name expected as dictionary key at " + this.Position);
				PDFObject value = this.ReadObject();
				// A null value is the same as no entry.
				if (!(value is PDFNull))
					dict[key.Value] = value;
			}
		}

		private string ReadName()
		{
			StringBuilder name = new StringBuilder();
			while (this.Position < this.data.Length && !IsSpace(this.data[this.Position]) && !IsDelimiter(this.data[this.Position]))
			{
				byte b = this.data[this.Position++];
				if (b == '#' && this.Position + 1 < this.data.Length)
				{
					// A '#' followed by two hex digits gives one byte, so "#41" reads as 'A'.
					// Every other byte becomes one char of the same value.
					name.Append((char)Convert.ToByte(Encoding.Latin1.GetString(this.data, this.Position, 2), 16));
					this.Position += 2;
				}
				else
					name.Append((char)b);
			}
			return name.ToString();
		}

		private PDFString ReadLiteral()
		{
			this.Position++;
			MemoryStream text = new MemoryStream();
			// The depth counts unescaped parentheses, so "(a(b)c)" reads as a(b)c; only the ')'
			// that brings the depth to zero ends the string.
			int depth = 1;
			while (this.Position < this.data.Length)
			{
				byte b = this.data[this.Position++];
				if (b == '(')
					depth++;
				else if (b == ')' && --depth == 0)
					break;
				else if (b == 13)
				{
					// An end of line in a string reads as one line feed.
					if (this.Position < this.data.Length && this.data[this.Position] == 10)
						this.Position++;
					b = 10;
				}
				else if (b == '\\' && this.Position < this.data.Length)
				{
					// Escapes that are not named below, such as \(, \) or \\, fall through to the
					// default case and keep the escaped byte itself.
					b = this.data[this.Position++];
					switch (b)
					{
						case (byte)'n': b = 10; break;
						case (byte)'r': b = 13; break;
						case (byte)'t': b = 9; break;
						case (byte)'b': b = 8; break;
						case (byte)'f': b = 12; break;
						case 13:
						case 10:
							// A backslash before an end of line joins the lines.
							if (b == 13 && this.Position < this.data.Length && this.data[this.Position] == 10)
								this.Position++;
							// The continue skips the write, so the backslash and the line end add
							// nothing to the string.
							continue;
						default:
							if (b >= '0' && b <= '7')
							{
								// Up to three octal digits are read, so "\101" gives 65.
								int code = b - '0';
								for (int i = 0; i < 2 && this.Position < this.data.Length && this.data[this.Position] >= '0' && this.data[this.Position] <= '7'; i++)
									code = code * 8 + this.data[this.Position++] - '0';
								b = (byte)code;
							}
							break;
					}
				}
				text.WriteByte(b);
			}
			return new PDFString(text.ToArray());
		}

		private PDFString ReadHex()
		{
			this.Position++;
			MemoryStream text = new MemoryStream();
			int high = -1;
			while (this.Position < this.data.Length && this.data[this.Position] != '>')
			{
				// Bytes that are not hex digits, such as white space, are skipped.
				int digit = HexValue(this.data[this.Position++]);
				if (digit < 0)
					continue;
				if (high < 0)
					high = digit;
				else
				{
					text.WriteByte((byte)(high * 16 + digit));
					high = -1;
				}
			}
			this.Position++;
			// An odd last digit stands for its high half.
			if (high >= 0)
				text.WriteByte((byte)(high * 16));
			// For example, "<ABC>" gives the bytes 0xAB and 0xC0.
			return new PDFString(text.ToArray());
		}

		private static int HexValue(byte b)
		{
			if (b >= '0' && b <= '9')
				return b - '0';
			if (b >= 'a' && b <= 'f')
				return b - 'a' + 10;
			if (b >= 'A' && b <= 'F')
				return b - 'A' + 10;
			return -1;
		}

		/// <summary>
		/// Reads "n g obj" and the object after it; a dictionary followed by "stream" becomes a
		/// PDFStream with its data, whose length comes from /Length (direct or indirect) or, when
		/// that is not a number, from the next "endstream".
		/// </summary>
		internal PDFObject ReadIndirect()
		{
			// The object and generation numbers are read and dropped; the caller already chose the
			// object by its offset.
			this.ReadInteger();
			this.ReadInteger();
			if (this.ReadKeyword() != "obj")
				throw new InvalidDataException("Indirect object expected in PDF data at " + this.Position);
			PDFObject value = this.ReadObject();
			PDFDict dict = value as PDFDict;
			if (dict == null)
				return value;
			int next = this.Position;
			if (this.ReadKeyword() != "stream")
			{
				this.Position = next;
				return value;
			}
			// The line end after "stream" is CRLF or LF. Skipping it makes the data start at its
			// first real byte.
			if (this.Position < this.data.Length && this.data[this.Position] == 13)
				this.Position++;
			if (this.Position < this.data.Length && this.data[this.Position] == 10)
				this.Position++;
			PDFNumber length = dict.Get("Length") as PDFNumber;
			int count;
			if (length != null)
				count = (int)length.Value;
			else
			{
				// Line-end bytes just before "endstream" are trimmed, so "abc\r\nendstream" gives
				// 3 bytes.
				int end = IndexOf(this.data, "endstream", this.Position);
				count = (end < 0 ? this.data.Length : end) - this.Position;
				while (count > 0 && (this.data[this.Position + count - 1] == 10 || this.data[this.Position + count - 1] == 13))
					count--;
			}
			byte[] bytes = new byte[count];
			System.Array.Copy(this.data, this.Position, bytes, 0, count);
			this.Position += count;
			PDFStream stream = new PDFStream(this.document, bytes);
			// Every dictionary entry is copied into the stream, so the stream answers the same
			// keys, such as Type, N and First.
			foreach (string key in dict.Keys)
				stream[key] = dict[key];
			return stream;
		}

		/// <summary>
		/// The position of the first occurrence of the ASCII text at or after start, or -1.
		/// </summary>
		internal static int IndexOf(byte[] data, string text, int start)
		{
			// Stopping at data.Length minus the text's length keeps Matches inside the array.
			// Callers of Matches must make sure the same bound holds.
			for (int i = start; i <= data.Length - text.Length; i++)
			{
				if (Matches(data, text, i))
					return i;
			}
			return -1;
		}

		internal static bool Matches(byte[] data, string text, int position)
		{
			int j = 0;
			while (j < text.Length && data[position + j] == text[j])
				j++;
			return j == text.Length;
		}
	}
}
