/*
 * Maps a binary world grid into memory and answers per-cell terrain queries. Load reads a 24-byte
 * header (width, height, x and y scale, x and y offset) and keeps a pointer to the 16-bit cells
 * behind it. LoadExtended keeps a pointer to a byte grid behind its own 24 bytes, and Loaded needs
 * both pointers. Lookups clamp coordinates to the edge, then decode the cell: the low 10 bits are
 * the layer, bit 10 is water, bits 11-14 are the terrain type, and bit 15 is part of the playfield
 * test. Grid positions become degrees through the header scale and offset.
 */
using System;
using System.IO;
using SyraLin.Config;
using SyraLin.Storage;
using SimulationShared.Terrain;
using SyraLin.Math;

namespace Frontend.Data
{
	public class StaticWorldMap
	{
		int m_Width;
		int m_Height;
		float m_XOffset;
		float m_YOffset;
		/// <summary>
		/// These defaults apply only until Load reads the real scales from the header.
		/// </summary>
		float m_XScale = 60;
		float m_YScale = 60; //!< the scale equals to 60 per unit

		IMemoryBlock m_MemoryBlock;
		UnmanagedMemoryAccessor m_Accessor;
		IntPtr m_pData;

		IMemoryBlock m_ExtMemoryBlock;
		/// <summary>
		/// This grid is indexed with m_Width and m_Height from the main map, so GetExtendedData
		/// addresses the right cells only after Load has set them.
		/// </summary>
		IntPtr m_pExtData;

		public StaticWorldMap()
		{
		}

		internal void Dispose()
		{
			if (m_Accessor != null)
			{
				m_Accessor.Dispose();
				m_Accessor = null;
			}
			if (m_MemoryBlock != null)
			{
				m_MemoryBlock.Dispose();
				m_MemoryBlock = null;
			}
			m_pData = IntPtr.Zero;

			if (m_ExtMemoryBlock != null)
			{
				m_ExtMemoryBlock.Dispose();
				m_ExtMemoryBlock = null;
			}
			m_pExtData = IntPtr.Zero;

		}

		public bool Loaded
		{ 
			get
			{
				return m_pData != IntPtr.Zero && m_pExtData != IntPtr.Zero;
			}
		}


		public void Load(string path)
		{
			if (m_Accessor != null)
			{
				m_Accessor.Dispose();
				m_Accessor = null;
			}
			if (m_MemoryBlock != null)
			{
				m_MemoryBlock.Dispose();
				m_MemoryBlock = null;
			}
			m_pData = IntPtr.Zero;
			Manager.Load(path, delegate(string sourcePath, IMemoryBlock data)
					{
						m_MemoryBlock = data;
						m_Accessor = data.GetAccessor();

						m_Width = m_Accessor.ReadInt32(0);
						m_Height = m_Accessor.ReadInt32(4);
						m_XScale = m_Accessor.ReadSingle(8);
						m_YScale = m_Accessor.ReadSingle(12);
						m_XOffset = m_Accessor.ReadSingle(16);
						m_YOffset = m_Accessor.ReadSingle(20);
						// Skips the 24-byte header; the pointer stays valid only while
						// m_MemoryBlock is held.
						m_pData = data.Pointer + 24;
					}
				);          
		}

		public void LoadExtended(string path)
		{
			if (m_ExtMemoryBlock != null)
			{
				m_ExtMemoryBlock.Dispose();
				m_ExtMemoryBlock = null;
			}
			m_pExtData = IntPtr.Zero;
			Manager.Load(path, delegate(string sourcePath, IMemoryBlock data)
					{
						m_ExtMemoryBlock = data;
						m_pExtData = data.Pointer + 24;
					}
				);
		}

		public unsafe uint GetData(int x, int y)
		{
			// Clamping makes out-of-range coordinates read the nearest edge cell: with width 100,
			// x = -3 reads column 0 and x = 150 reads column 99.
			x = Math.Max(0, x);
			x = Math.Min(x, m_Width - 1);
			y = Math.Max(0, y);
			y = Math.Min(y, m_Height - 1);
			return ((UInt16*)m_pData)[y * m_Width + x];
		}

		public unsafe byte GetExtendedData(int x, int y)
		{
			x = Math.Max(0, x);
			x = Math.Min(x, m_Width - 1);
			y = Math.Max(0, y);
			y = Math.Min(y, m_Height - 1);
			return ((byte*)m_pExtData)[y * m_Width + x];
		}

		internal byte GetTerrainType(int _x, int _y)
		{
			UInt32 terrain = GetData(_x, _y);

			// Example: a cell value of 0x2800 gives (0x2800 >> 11) & 0xf = 5.
			return (byte)((terrain >> 11) & 0xf);
		}

		/// <summary>
		/// Takes the highest low-10-bit layer over the 3x3 block around the cell, where edge cells
		/// repeat through clamping, and maps it linearly: a maximum of 25 gives 25 * 10 - 200 = 50,
		/// and a maximum of 0 gives -200.
		/// </summary>
		public int GetTerrainLayer(int x, int y)
		{
			uint terrain = GetData(x, y) & 0x03ff;
			terrain = Math.Max(terrain, GetData(x - 1, y - 1) & 0x03ff);
			terrain = Math.Max(terrain, GetData(x, y - 1) & 0x03ff);
			terrain = Math.Max(terrain, GetData(x + 1, y - 1) & 0x03ff);

			terrain = Math.Max(terrain, GetData(x - 1, y) & 0x03ff);
			terrain = Math.Max(terrain, GetData(x + 1, y) & 0x03ff);

			terrain = Math.Max(terrain, GetData(x - 1, y + 1) & 0x03ff);
			terrain = Math.Max(terrain, GetData(x, y + 1) & 0x03ff);
			terrain = Math.Max(terrain, GetData(x + 1, y + 1) & 0x03ff);

			return (int)terrain * 10 - 200;
		}

		public bool IsWater(int _x, int _y)
		{
			UInt32 terrain = GetData(_x, _y);
			return (terrain & 1024) != 0;
		}

		public bool IsPlayfield(int _x, int _y)
		{
			UInt32 terrain = GetData(_x, _y);
			return (terrain & 33792) == 0; // <= this is the	10 8000 bits. 1024 + 32768 or 0x8400
		}

		public int Width
		{
			get
			{
				return m_Width;
			}
		}

		public int Height
		{
			get
			{
				return m_Height;
			}
		}

		public float GetLongitude(float x)
		{
			// With scale 60 and offset 0, x = 10800 gives 10800 / 60 - 180 = 0.
			return (x - m_XOffset) / m_XScale - 180;
		}

		public float GetLatitude(float y)
		{
			return (y - m_YOffset) / m_YScale - 90;
		}

		public float GetDistance(IntVector2 source, IntVector2 target)
		{
			return (float)RegionTerrain.GetDistance(GetLongitude(source.X), GetLatitude(source.Y), GetLongitude(target.X), GetLatitude(target.Y));
		}
	}
}
