using System.IO;

namespace Dalronia.Mapping
{
	/// <summary>
	/// Writes the numbers of packed glyph data: 32-bit integers low byte first, and unsigned
	/// integers in 7-bit groups, low group first, the high bit set on all but the last byte (the
	/// form BinaryReader.Read7BitEncodedInt reads).
	/// </summary>
	internal static class BinaryEncoder
	{
		public static void WriteInt32(Stream stream, int value)
		{
			for (int i = 0; i < 32; i += 8)
			{
				stream.WriteByte((byte)(value >> i));
			}
		}

		public static void WriteVarUInt(Stream stream, uint value)
		{
			for (; value >= 0x80; value >>= 7)
			{
				stream.WriteByte((byte)(value | 0x80));
			}
			stream.WriteByte((byte)value);
		}
	}
}
