using System;
using System.IO;

namespace Magma.Math.Base
{
	/// <summary>
	/// Reads a bit-packed stream LSB first: bits are taken from each byte starting at bit 0, and
	/// the first bit read becomes bit 0 of the value. Bytes are fetched from the stream only when
	/// needed, so after Align the stream stands at the next unread byte.
	/// </summary>
	public class BitReader
	{
		private Stream m_Stream;
		private int m_CurrentByte;
		private int m_BitsLeft;

		public BitReader(Stream stream)
		{
			m_Stream = stream;
		}

		/// <summary>
		/// The stream read from; after Align it can be read byte-wise directly
		/// </summary>
		public Stream BaseStream
		{
			get { return m_Stream; }
		}

		public bool ReadBit()
		{
			if (m_BitsLeft == 0)
			{
				m_CurrentByte = m_Stream.ReadByte();
				if (m_CurrentByte < 0)
				{
					throw new EndOfStreamException();
				}
				m_BitsLeft = 8;
			}
			bool bit = (m_CurrentByte & 1) != 0;
			m_CurrentByte >>= 1;
			--m_BitsLeft;
			return bit;
		}

		/// <summary>
		/// Reads bitCount (0..32) bits; the first one read is the least significant
		/// </summary>
		public int ReadLSB(int bitCount)
		{
			int value = 0;
			for (int i = 0; i < bitCount; ++i)
			{
				if (ReadBit())
				{
					value |= 1 << i;
				}
			}
			return value;
		}

		/// <summary>
		/// Skips the unread bits of the current byte
		/// </summary>
		public void Align()
		{
			m_BitsLeft = 0;
		}
	}
}
