using System;
using System.Text;

namespace SyraLin.Math.Base
{
	/// <summary>
	/// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320, as zlib) of a string's UTF-8 bytes.
	/// The ids of resources, shader parameters and game-state properties are made this way,
	/// e.g. FromString("Id") is 0x2ABD43F2.
	/// </summary>
	public static class Crc32
	{
		private static uint[] s_Table = CreateTable();

		private static uint[] CreateTable()
		{
			uint[] table = new uint[256];
			for (uint i = 0; i < 256; ++i)
			{
				uint crc = i;
				for (int bit = 0; bit < 8; ++bit)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
				table[i] = crc;
			}
			return table;
		}

		public static uint FromString(string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			uint crc = 0xFFFFFFFFu;
			for (int i = 0; i < bytes.Length; ++i)
			{
				crc = s_Table[(crc ^ bytes[i]) & 0xFF] ^ (crc >> 8);
			}
			return ~crc;
		}

		#region Static State Reset
		/// <summary>
		/// Version change: puts the lookup table back to its initial value
		/// </summary>
		internal static void VersionChangeReset()
		{
			s_Table = CreateTable();
		}

		/// <summary>
		/// Version change: sets up the lookup table as the static initialiser does
		/// </summary>
		internal static void VersionChangeRestart()
		{
			s_Table = CreateTable();
		}

		internal static void VersionChangeInit()
		{
			s_Table = CreateTable();
		}
		#endregion
	}
}
