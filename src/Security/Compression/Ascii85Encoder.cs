using System;
using System.IO;

namespace Dalronia.Security.Compression
{
	/// <summary>
	/// Stream filter that writes data in ASCII base-85 form.
	/// </summary>
	internal class Ascii85Encoder : StreamFilter
	{
		/// <summary>
		/// Descending powers of 85 for the five output digits, and of 256 for placing four input
		/// bytes, most significant first.
		/// </summary>
		private static readonly int[] Powers85 = new int[] { 52200625, 614125, 7225, 85, 1 };
		private static readonly int[] Powers256 = new int[] { 16777216, 65536, 256, 1 };

		private byte[] buffer;
		private long tuple;
		private byte tupleLength;
		private int position;
		private byte groupSize = 4;

		public Ascii85Encoder(Stream stream) : base(stream)
		{
		}

		/// <summary>
		/// Writes the remaining bytes and the end-of-data marker.
		/// </summary>
		public override void Flush()
		{
			// A partial group of n bytes gives n + 1 digits (none when no bytes are left),
			// followed by the two-character end marker.
			int digits = tupleLength == 0 ? 0 : tupleLength + 1;
			encodedData = new byte[digits + 2];

			for (int i = 0; i < digits; i++)
			{
				byte digit = (byte)(tuple / Powers85[i]);
				tuple -= (long)digit * Powers85[i];
				encodedData[i] = (byte)(digit + 33);
			}

			encodedData[digits] = (byte)'~';
			encodedData[digits + 1] = (byte)'>';

			baseStream.Write(encodedData, 0, encodedData.Length);
			baseStream.Flush();
		}

		/// <summary>
		/// Writes the collected group of bytes as base-85 digits.
		/// </summary>
		private void EncodeTuple()
		{
			// An all-zero group is written as a single 'z' instead of five characters.
			if (tuple == 0)
			{
				buffer[position++] = (byte)'z';
				tupleLength = 0;
				return;
			}

			for (int i = 0; i < tupleLength; i++)
			{
				byte digit = (byte)(tuple / Powers85[i]);
				tuple -= (long)digit * Powers85[i];
				buffer[position++] = (byte)(digit + 33);
			}

			buffer[position++] = (byte)(tuple + 33);
			tuple = 0;
			tupleLength = 0;
		}

		public override int Encode(byte[] data, int offset, int length)
		{
			position = 0;
			// Up to five characters per four bytes, so twice the input length plus 4 always
			// suffices.
			buffer = new byte[length * 2 + 4];

			for (int i = 0; i < length; i++)
			{
				// Bytes accumulate across calls; an incomplete group stays in tuple until the next
				// call or Flush.
				tuple += (long)Powers256[tupleLength++] * data[offset + i];

				if (tupleLength == groupSize)
				{
					EncodeTuple();
				}
			}

			encodedData = new byte[length * 2 + 4];
			buffer.CopyTo(encodedData, 0);

			return position;
		}
	}
}
