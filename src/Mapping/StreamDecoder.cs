/*
 * Undoes a running-key byte cipher and unpacks segmented input. DecodeStream skips leading
 * whitespace, reads the rest as hex text or raw bytes, and decrypts until a run of zeros. It then
 * leaves the input just past that run. DecodeString applies the same cipher to a string with
 * another starting key. ExpandStream joins segments that each carry a 6-byte header into one
 * stream, copying text segments and writing other segments as hex.
 */
namespace Dalronia.Mapping {
	using System.IO;
	using Dalronia;
	using Dalronia.IO;
	
	internal class BinaryPayload {
		
		public byte[] Data;
		
		public BinaryPayload(byte[] data) {
			this.Data = data;
		}
		
		public void Save(Stream stream) {
			stream.Write(this.Data, 0, this.Data.Length);
		}
	}
	
	internal sealed class StreamDecoder {
		
		private StreamDecoder() {
		}
		
		public static Stream DecodeStream(Stream input) {
			ushort key = 0xD971;
			ushort multiplier = 0xCE6D;
			ushort addend = 0x58BF;
			int firstByte;
			// Spaces, CR and LF are skipped; the first other byte becomes index 0 of the buffer
			// below.
			do {
				firstByte = input.ReadByte();
			}
			 while ((firstByte == 32) || ((firstByte == 13) || (firstByte == 10)));
			int i;
			long startPosition = input.Position;
			int length = ((int)(input.Length - input.Position)) + 1;
			byte[] savedbytes = new byte[length];
			savedbytes[0] = ((byte)(firstByte));
			input.Read(savedbytes, 1, (length - 1));
			// The body is read as hex text only if the first four buffered bytes are all hex
			// digits; otherwise each byte is ciphertext as it stands.
			bool hasPfbHeader = true;
			i = 0;
			for (
			; (i < 4); 
			i++) {
				if (!EqualityHelper.IsHexDigit(savedbytes[i])) {
					hasPfbHeader = false;
				}
			}
			MemoryStream ms = new MemoryStream();
			byte cipher;
			int zeroCount = 0;
			i = 0;
			for (
			; (i < length); 
			i++) {
				{
					// CR and LF before or between the two digits of a pair are skipped, and a lone
					// final digit is paired with 0.
					if (hasPfbHeader) {
						for (
						; ((i < length) && ((savedbytes[i] == 13) || (savedbytes[i] == 10))); 
						i++) {
						}
						if ((i == length)) {
							break;
						}
						byte highDigit = savedbytes[i];
						i++;
						for (
						; ((i < length) 
						     && ((savedbytes[i] == 13) 
						     || (savedbytes[i] == 10))); 
						i++) {
						}
						if ((i < length)) {
							cipher = ((byte)(EqualityHelper.HexByte(((int)(highDigit)), ((int)(savedbytes[i])))));
						}
						else {
							cipher = ((byte)(EqualityHelper.HexByte(((int)(highDigit)), 0)));
						}
						// A zero byte stands for two '0' digits, so the count rises by 2; 256 zero
						// bytes in a row reach 512.
						if ((cipher == 0)) {
							zeroCount = (zeroCount + 2);
						}
						else {
							zeroCount = 0;
						}
					}
					else {
						cipher = savedbytes[i];
						// Here the count is of '0' characters (48); CR and LF neither add to it
						// nor reset it, so zeros split across lines still end decoding.
						if ((cipher == 48)) {
							zeroCount = (zeroCount + 1);
						}
						else if (((cipher != 13) && (cipher != 10))) {
							zeroCount = 0;
						}
					}
					// Output is the ciphertext XOR the key's high byte; the key then becomes
					// (cipher + key) * multiplier + addend, cut to 16 bits, so each byte depends
					// on every byte before it.
					byte plain = ((byte)((cipher ^ (key >> 8))));
					key = ((ushort)((((cipher + key) * multiplier) + addend)));
					ms.WriteByte(plain);
					if ((zeroCount == 512)) {
						break;
					}
				}
			}
			ms.Flush();
			ms.Seek(0, SeekOrigin.Begin);
			// Index 0 holds the byte read before startPosition, so startPosition + i lands just
			// after the byte at index i.
			input.Seek((startPosition + i), SeekOrigin.Begin);
			// The first four decoded bytes are left out of the returned view.
			return StreamSlice.Create(ms, 4, ((int)((ms.Length - 4))));
		}
		
		/// <summary>
		/// A negative skip returns the text's Latin-1 bytes undecoded. Otherwise every character
		/// advances the key, but only characters from index skip onward are written, giving
		/// text.Length - skip bytes; skip must not exceed the length.
		/// </summary>
		public static byte[] DecodeString(string text, int skip) {
			if ((skip < 0)) {
				return EqualityHelper.ToLatin1Bytes(text);
			}
			ushort key = 0x10EA;
			ushort multiplier = 0xCE6D;
			ushort addend = 0x58BF;
			int length = text.Length;
			byte[] result = new byte[(length - skip)];
			for (int index = 0; (index < length); index++) {
				if ((index >= skip)) {
					result[(index - skip)] = ((byte)((text[index] ^ (key >> 8))));
				}
				key = ((ushort)((((text[index] + key) * multiplier) + addend)));
			}
			return result;
		}
		
		public static Stream ExpandStream(Stream input) {
			byte[] header = new byte[6];
			input.Read(header, 0, 6);
			// Input that does not start with bytes 128, 1 is rewound by the six bytes read and
			// returned unchanged.
			if (((header[0] != 128) || (header[1] != 1))) {
				input.Seek(-6, SeekOrigin.Current);
				return input;
			}
			MemoryStream output = new MemoryStream();
			bool hitEOF = false;
			byte[] block = new byte[2048];
			byte[] hexPage = new byte[4097];
			byte[] nibbles = new byte[2];
			int lenData;
			int count;
			int read;
			int start;
			int i;
			bool previousIgnoreCRLF = false;
			bool ignoreCRLF = false;
			for (
			; ((header[0] == 128) 
			     && ((header[1] != 3) && !hitEOF)); 
			) {
				// The length is little-endian in header bytes 2 to 5: 0x10, 0x27, 0, 0 gives
				// 10000, read in chunks of at most 2048.
				lenData = (header[5] << 24 | header[4] << 16 | header[3] << 8 | header[2]);
				ignoreCRLF = (previousIgnoreCRLF && (header[1] == 1));
				for (
				; (lenData > 0); 
				) {
					count = (lenData > 2048) ? 2048 : lenData;
					lenData -= count;
					read = input.Read(block, 0, count);
					if (read != count) {
						hitEOF = true;
					}
					start = 0;
					if (header[1] == 1) {
						// Leading CR and LF are dropped only in a type 1 segment that directly
						// follows a type 2 one, and only until a byte that is not CR or LF
						// appears, even across chunks.
						while (ignoreCRLF && start < read && (block[start] == 13 || block[start] == 10)) {
							start++;
						}
						output.Write(block, start, read - start);
						ignoreCRLF = ignoreCRLF && start == read;
					}
					else {
						// Bytes of other segment types become uppercase hex: 0xAF splits into
						// nibbles 10 and 15, written as 'A' (65) and 'F' (70).
						for (i = 0; i < read; i++) {
							nibbles[0] = (byte)(block[i] / 16);
							nibbles[1] = (byte)(block[i] % 16);
							for (byte j = 0; j < 2; j++) {
								if (nibbles[j] < 10) {
									hexPage[2 * i + j] = (byte)(nibbles[j] + 48);
								}
								else {
									hexPage[2 * i + j] = (byte)(nibbles[j] + 65 - 10);
								}
							}
						}
						// Each chunk's hex ends with a CR; 2048 bytes give 4096 digits plus the
						// CR, hence 4097 bytes in hexPage.
						hexPage[2 * read] = 13;
						output.Write(hexPage, 0, 2 * read + 1);
					}
				}
				previousIgnoreCRLF = header[1] == 2;
				// The outer loop ends at a type 3 header, a header whose first byte is not 128, or
				// a short read.
				if (!hitEOF && input.Read(header, 0, 6) != 6) {
					hitEOF = true;
				}
			}
			output.Flush();
			output.Seek(0, SeekOrigin.Begin);
			return output;
		}
	}
}
