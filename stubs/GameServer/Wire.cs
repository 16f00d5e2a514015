// Stand-in for the game's servers: the byte encodings they share with the client (EdgeClient
// arguments and results, game-state shadow records with CRC-32 tags).
using System;
using System.IO;
using System.Text;

namespace GameServer
{
	/// <summary>Writer for replies, events and shadow records (little-endian, as the client reads).</summary>
	public class W : BinaryWriter
	{
		public W() : base(new MemoryStream(), Encoding.UTF8) { }

		public byte[] ToArray()
		{
			Flush();
			return ((MemoryStream)BaseStream).ToArray();
		}

		/// <summary>Shadow tag: standard zlib CRC-32 of the property name.</summary>
		public void T(string name)
		{
			Write(Crc(name));
		}

		public void End()
		{
			Write(0u);
		}

		// Shadow fields: tag then value; a string has a presence byte and a 7-bit length prefix.
		public void F(string name, long v) { T(name); Write(v); }
		public void F(string name, int v) { T(name); Write(v); }
		public void F(string name, short v) { T(name); Write(v); }
		public void F(string name, byte v) { T(name); Write(v); }
		public void F(string name, bool v) { T(name); Write(v); }
		public void F(string name, float v) { T(name); Write(v); }
		public void F(string name, double v) { T(name); Write(v); }
		public void F(string name, uint v) { T(name); Write(v); }
		public void F(string name, DateTime v) { T(name); Write(v.ToBinary()); }
		public void F(string name, string v)
		{
			T(name);
			Write((byte)(v == null ? 0 : 1));
			if (v != null)
				Write(v);
		}

		/// <summary>EdgeClient string: 0xFE null, len(1) below 254, else 0xFF len(u16) [len(i32)], UTF-8.</summary>
		public void Str(string v)
		{
			if (v == null)
			{
				Write((byte)0xFE);
				return;
			}
			byte[] b = Encoding.UTF8.GetBytes(v);
			if (b.Length >= 65535)
			{
				Write((byte)0xFF);
				Write((ushort)65535);
				Write(b.Length);
			}
			else if (b.Length >= 254)
			{
				Write((byte)0xFF);
				Write((ushort)b.Length);
			}
			else
				Write((byte)b.Length);
			Write(b);
		}

		/// <summary>EdgeClient DateTime: ticks then kind.</summary>
		public void Date(DateTime v)
		{
			Write(v.Ticks);
			Write((byte)v.Kind);
		}

		/// <summary>Result/event array head: presence 1, 4 unread bytes, element count.</summary>
		public void ArrayHead(int count)
		{
			Write((byte)1);
			Write(0);
			Write(count);
		}

		/// <summary>Result/event byte[]: presence, 4 unread bytes, length, data (null: presence 0).</summary>
		public void Bytes(byte[] v)
		{
			if (v == null)
			{
				Write((byte)0);
				return;
			}
			ArrayHead(v.Length);
			Write(v);
		}

		static readonly uint[] s_Table = MakeTable();

		static uint[] MakeTable()
		{
			var table = new uint[256];
			for (uint i = 0; i < 256; i++)
			{
				uint c = i;
				for (int k = 0; k < 8; k++)
					c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
				table[i] = c;
			}
			return table;
		}

		public static uint Crc(string name)
		{
			uint c = 0xFFFFFFFF;
			foreach (byte b in Encoding.UTF8.GetBytes(name))
				c = s_Table[(c ^ b) & 0xFF] ^ (c >> 8);
			return c ^ 0xFFFFFFFF;
		}
	}

	/// <summary>Reader for EdgeClient request arguments.</summary>
	public class R
	{
		readonly byte[] m_Data;
		int m_Offset;

		public R(byte[] data, int offset)
		{
			m_Data = data;
			m_Offset = offset;
		}

		public bool More { get { return m_Offset < m_Data.Length; } }
		public byte Byte() { return m_Data[m_Offset++]; }
		public bool Bool() { return Byte() != 0; }
		public short Short() { m_Offset += 2; return BitConverter.ToInt16(m_Data, m_Offset - 2); }
		public int Int() { m_Offset += 4; return BitConverter.ToInt32(m_Data, m_Offset - 4); }
		public uint UInt() { m_Offset += 4; return BitConverter.ToUInt32(m_Data, m_Offset - 4); }
		public long Long() { m_Offset += 8; return BitConverter.ToInt64(m_Data, m_Offset - 8); }

		public string Str()
		{
			int length = Byte();
			if (length == 0xFE)
				return null;
			if (length == 0xFF)
			{
				length = BitConverter.ToUInt16(m_Data, m_Offset);
				m_Offset += 2;
				if (length == 0xFFFF)
					length = Int();
			}
			m_Offset += length;
			return Encoding.UTF8.GetString(m_Data, m_Offset - length, length);
		}

		public byte[] Bytes()
		{
			int length = Int();
			if (length < 0)
				return null;
			byte[] v = new byte[length];
			Array.Copy(m_Data, m_Offset, v, 0, length);
			m_Offset += length;
			return v;
		}

		public long[] Longs()
		{
			int count = Int();
			long[] v = new long[Math.Max(count, 0)];
			for (int i = 0; i < v.Length; i++)
				v[i] = Long();
			return v;
		}
	}
}
