using System;
using System.Security.Cryptography;
using System.Text;

namespace Dalronia.PDF
{
	/// <summary>
	/// The standard security handler, revision 3: 128-bit RC4 keys made from the passwords, the
	/// permissions and the document ID (PDF 1.7, algorithms 3.1 to 3.5). Encrypt gives the bytes
	/// of a string or stream of one object encrypted with that object's key.
	/// </summary>
	internal class EncryptionDictionary
	{
		private static readonly byte[] Padding =
		{
			0x28, 0xBF, 0x4E, 0x5E, 0x4E, 0x75, 0x8A, 0x41, 0x64, 0x00, 0x4E, 0x56, 0xFF, 0xFA, 0x01, 0x08,
			0x2E, 0x2E, 0x00, 0xB6, 0xD0, 0x68, 0x3E, 0x80, 0x2F, 0x0C, 0xA9, 0xFE, 0x64, 0x53, 0x69, 0x7A
		};

		// Bits 7, 8 and 13 to 32 must be set; bits 1 and 2 must be clear; the rest are the
		// permissions (print, modify, copy, annotate, fill in, extract, assemble, print well).
		private const uint RequiredBits = 0xFFFFF0C0;
		private const uint PermissionBits = 0x00000F3C;

		private readonly byte[] key;

		public EncryptionDictionary(string ownerPassword, string userPassword, uint permissions, byte[] documentId)
		{
			this.Flags = (permissions & PermissionBits) | RequiredBits;
			byte[] user = Pad(userPassword);
			// Algorithm 3.3: without an owner password the user password stands for it.
			byte[] hash = MD5.HashData(Pad(string.IsNullOrEmpty(ownerPassword) ? userPassword : ownerPassword));
			for (int i = 0; i < 50; i++)
				hash = MD5.HashData(hash);
			this.OwnerKey = Rc4Rounds(hash, user);

			// Algorithm 3.2.
			byte[] input = new byte[32 + 32 + 4 + documentId.Length];
			Array.Copy(user, input, 32);
			Array.Copy(this.OwnerKey, 0, input, 32, 32);
			BitConverter.TryWriteBytes(new Span<byte>(input, 64, 4), this.Flags);
			if (!BitConverter.IsLittleEndian)
				Array.Reverse(input, 64, 4);
			Array.Copy(documentId, 0, input, 68, documentId.Length);
			this.key = MD5.HashData(input);
			for (int i = 0; i < 50; i++)
				this.key = MD5.HashData(this.key);

			// Algorithm 3.5: the last 16 bytes are arbitrary; zeros here.
			byte[] check = new byte[32 + documentId.Length];
			Array.Copy(Padding, check, 32);
			Array.Copy(documentId, 0, check, 32, documentId.Length);
			this.UserKey = new byte[32];
			Array.Copy(Rc4Rounds(this.key, MD5.HashData(check)), this.UserKey, 16);
		}

		/// <summary>
		/// The /O entry.
		/// </summary>
		public byte[] OwnerKey { get; private set; }

		/// <summary>
		/// The /U entry.
		/// </summary>
		public byte[] UserKey { get; private set; }

		/// <summary>
		/// The /P entry, with the bits the handler requires.
		/// </summary>
		public uint Flags { get; private set; }

		/// <summary>
		/// The data encrypted for object number (generation 0), algorithm 3.1.
		/// </summary>
		internal byte[] Encrypt(int number, byte[] data)
		{
			byte[] input = new byte[21];
			Array.Copy(this.key, input, 16);
			input[16] = (byte)number;
			input[17] = (byte)(number >> 8);
			input[18] = (byte)(number >> 16);
			return Rc4(MD5.HashData(input), data);
		}

		private static byte[] Pad(string password)
		{
			byte[] padded = new byte[32];
			byte[] bytes = Encoding.Latin1.GetBytes(password ?? string.Empty);
			int length = Math.Min(32, bytes.Length);
			Array.Copy(bytes, padded, length);
			Array.Copy(Padding, 0, padded, length, 32 - length);
			return padded;
		}

		/// <summary>
		/// RC4 with the key, then 19 more times with the key's bytes XORed with 1 to 19.
		/// </summary>
		private static byte[] Rc4Rounds(byte[] key, byte[] data)
		{
			byte[] round = new byte[key.Length];
			for (int i = 0; i < 20; i++)
			{
				for (int j = 0; j < key.Length; j++)
					round[j] = (byte)(key[j] ^ i);
				data = Rc4(round, data);
			}
			return data;
		}

		private static byte[] Rc4(byte[] key, byte[] data)
		{
			byte[] s = new byte[256];
			for (int i = 0; i < 256; i++)
				s[i] = (byte)i;
			for (int i = 0, j = 0; i < 256; i++)
			{
				j = (j + s[i] + key[i % key.Length]) & 0xFF;
				(s[i], s[j]) = (s[j], s[i]);
			}
			byte[] result = new byte[data.Length];
			for (int n = 0, i = 0, j = 0; n < data.Length; n++)
			{
				i = (i + 1) & 0xFF;
				j = (j + s[i]) & 0xFF;
				(s[i], s[j]) = (s[j], s[i]);
				result[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 0xFF]);
			}
			return result;
		}
	}
}
