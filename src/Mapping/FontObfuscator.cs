using System;
using System.IO;

namespace Dalronia.Mapping
{
	/// <summary>
	/// Scrambles the header of font data with bytes taken from a GUID key.
	/// </summary>
	internal static class FontObfuscator
	{
		/// <summary>
		/// Only the first 32 bytes are altered; the rest is copied byte for byte.
		/// </summary>
		private const int HeaderLength = 32;

		/// <summary>
		/// Both tables hold 32 indexes into the 16-byte GUID, each order repeated twice to cover
		/// the header.
		/// </summary>
		private static readonly int[] StandardKeyOrder = new int[]
		{
			15, 14, 13, 12, 11, 10, 9, 8, 6, 7, 4, 5, 0, 1, 2, 3,
			15, 14, 13, 12, 11, 10, 9, 8, 6, 7, 4, 5, 0, 1, 2, 3
		};

		private static readonly int[] AlternateKeyOrder = new int[]
		{
			15, 14, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1, 0,
			15, 14, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1, 0
		};

		/// <summary>
		/// Copies the font from input to output, applying the key to the header.
		/// </summary>
		private static void Transform(Stream input, Stream output, Guid key, int[] keyOrder)
		{
			byte[] header = new byte[HeaderLength];
			byte[] keyBytes = key.ToByteArray();

			// Input shorter than the header, or a Read that returns fewer bytes at once, fails
			// before anything is written.
			if (input.Read(header, 0, HeaderLength) != HeaderLength)
			{
				throw new Exception("Incorrect Font File");
			}

			for (int i = 0; i < keyOrder.Length; i++)
			{
				// XOR with the same key and order restores the original, so each method also
				// reverses itself.
				header[i] ^= keyBytes[keyOrder[i]];
			}

			output.Write(header, 0, HeaderLength);

			byte[] chunk = new byte[2048];
			int read;

			while ((read = input.Read(chunk, 0, chunk.Length)) != 0)
			{
				output.Write(chunk, 0, read);
			}
		}

		public static void ObfuscateFont(Stream input, Stream output, Guid key)
		{
			Transform(input, output, key, StandardKeyOrder);
		}

		public static void ObfuscateFontAlternate(Stream input, Stream output, Guid key)
		{
			Transform(input, output, key, AlternateKeyOrder);
		}
	}
}
