/*
 * Keeps a running checksum as two sums packed into one uint: the low 16 bits add up the bytes and
 * the high 16 bits add up those running totals, both modulo 65521. Reset starts them at 1 and 0,
 * and each Update call folds in more bytes in order.
 */
namespace Dalronia.Checksum
{
    using System;

    internal sealed class Adler32 : IChecksum
	{
		private static readonly uint Base = 65521;

		private uint checksum;

		public long Value
		{
			get { return checksum; }
		}

		public Adler32()
		{
			Reset();
		}

		public void Reset()
		{
			checksum = 1;
		}

		public void Update(int value)
		{
			uint s1 = checksum & 0xffff;
			uint s2 = checksum >> 16;

			// Only the low byte of value counts; from reset, 97 gives s1 98, s2 98 and a checksum
			// of 6422626.
			s1 = (s1 + (uint)(value & 0xff)) % Base;
			s2 = (s1 + s2) % Base;

			checksum = ((s2 << 16) + s1);
		}

		public void Update(byte[] buffer)
		{
			Update(buffer, 0, buffer.Length);
		}

		public void Update(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buf");
			}
			if (offset < 0 || count < 0 || offset + count > buffer.Length)
			{
				throw new ArgumentOutOfRangeException();
			}

			uint s1 = checksum & 0xffff;
			uint s2 = checksum >> 16;

			// The sums are reduced once per block of at most 3800 bytes instead of after every
			// byte.
			while (count > 0)
			{
				int n = 3800;
				if (n > count)
				{
					n = count;
				}
				count -= n;
				while (--n >= 0)
				{
					s1 = s1 + (uint)(buffer[offset++] & 0xff);
					s2 = s2 + s1;
				}

				s1 %= Base;
				s2 %= Base;
			}

			checksum  = ((s2 << 16) | s1 );
		}
	}
}
