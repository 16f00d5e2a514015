/*
 * Keeps a client-side map of tile owners in 32×32 sectors. Callers reference-count sectors with
 * AddSector and RemoveSector, which queue encoded track and untrack requests; Tick sends these to
 * the game-state server in one batch. Update takes length-framed, optionally LZ4-compressed
 * payloads and hands each one to a sector to decode. UpdateFOWSettings derives fog-of-war state
 * from the player's tutorial phase, and CheckFOW applies it. After a sector decodes or refreshes
 * its fog, the cells flagged in a 34×34 mask have their 8-neighbour border bits recomputed through
 * UpdateBorder.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.IO;
using Magma.Math;
using Frontend.DataExtensions;
using GameStaticData;

namespace Frontend.Data
{
	public class OwnerMap
	{
		struct FOWBubble
		{
			public int X;
			public int Y;
			/// <summary>
			/// Holds the squared radius, so CheckFOW can compare it directly against squared
			/// distances without taking a square root.
			/// </summary>
			public float Radius;
		}

		/// <summary>
		/// Indexed by level, then by sector x and y. A null slot means that sector is not tracked.
		/// </summary>
		OwnerMapSector[][,] m_Sectors;

		int m_Width;
		int m_Height;
		bool m_FOWActive = true;
		bool m_NoNewbieFOW;
		FOWBubble[] m_FOWBubbles;

		List<uint> m_ChangeCache = new List<uint>();

		public void Init()
		{
			if(m_Sectors != null)
			{
				return;
			}

			m_Width = DataManager.StaticWorldMap.Width;
			m_Height = DataManager.StaticWorldMap.Height;

			// Example: a 1000-tile-wide map gives 32 sectors at level 0, then 16, 8, 4, 2, 1 and 1
			// across the 7 levels, because each level rounds half the previous count up.
			int w = (int)Math.Ceiling(m_Width / 32f);
			int h = (int)Math.Ceiling(m_Height / 32f);
			
			int lods = 7;
			
			m_Sectors = new OwnerMapSector[lods][,];
			
			for(int s = 0; s < m_Sectors.Length; ++s)
			{
				m_Sectors[s] = new OwnerMapSector[w,h];
				
				w = w % 2 == 0 ? w / 2 : (w / 2) + 1;
				h = h % 2 == 0 ? h / 2 : (h / 2) + 1;
			}
		}

		public void Tick()
		{
			if(m_ChangeCache.Count > 0)
			{
				// The pending requests are copied and cleared before the async call, so requests
				// added later wait for the next Tick.
				uint[] arr = m_ChangeCache.ToArray();
				
				m_ChangeCache.Clear();

				GameStateServer.GameStateMaster channel = DataManager.GameStateChannel;

				channel.BeginBatchOwnerMapTracker(arr, OnBatchOwnerMapTracked, null);
			}

			UpdateFOWSettings();
		}

		static void OnBatchOwnerMapTracked(IAsyncResult state)
		{
			DataManager.GameStateChannel.EndBatchOwnerMapTracker(state);
		}

		public void UpdateFOWSettings()
		{
			GameState.IPlayerFTUE ftueData = null;

			MDFTUEPhaseData phaseData = null;

			GameState.IPlayer owner = DataManager.OwnPlayer;

			EFTUEProgress progress;

			if(owner != null)
			{
				progress = (EFTUEProgress)owner.FTUEProgress;

				// this tutorial data is meaningful for a player with ftue progress
				if(progress < EFTUEProgress.FTUEComplete)
				{
					ftueData = owner.FTUE;

					phaseData = MDMain.Instance.FTUE.Phases.GetByKey(progress);
				}
			}

			bool hasChange = false;

			// With no player, a finished tutorial or no phase data, fog is switched off and the
			// bubbles are dropped.
			if(phaseData == null || ftueData == null)
			{
				if(m_FOWActive)
				{
					m_FOWActive = false;

					m_FOWBubbles = null;

					hasChange = true;
				}
			}
			else
			{
				if(m_FOWActive != !phaseData.NoFOW)
				{
					m_FOWActive = !phaseData.NoFOW;

					hasChange = true;
				}

				if(m_NoNewbieFOW != phaseData.NoFOWinNewbieArea)
				{
					m_NoNewbieFOW = phaseData.NoFOWinNewbieArea;

					hasChange = true;
				}

				// Bubbles are used only when block coordinates exist and CurrentBubble is not -1;
				// otherwise the bubbles are dropped.
				if(ftueData.BlockCoord != null && ftueData.CurrentBubble != -1)
				{
					if(m_FOWBubbles == null || m_FOWBubbles.Length != ftueData.BlockCoord.Length)
					{
						m_FOWBubbles = new FOWBubble[ftueData.BlockCoord.Length];
					}

					MDCollection<EFOWBubble,MDFOWBubbleData> data = MDMain.Instance.FTUE.FOWBubbles;

					for(int b = 0; b < m_FOWBubbles.Length; ++b)
					{
						// Each coordinate packs x into the upper 16 bits and y into the lower 16;
						// a packed value of 0 leaves that bubble with radius 0, which CheckFOW
						// skips.
						int coord = ftueData.BlockCoord[b];

						int x = coord >> 16;

						int y = coord & 0xFFFF;

						if(m_FOWBubbles[b].X != x)
						{
							m_FOWBubbles[b].X = x;

							hasChange = true;
						}

						if(m_FOWBubbles[b].Y != y)
						{
							m_FOWBubbles[b].Y = y;
							
							hasChange = true;
						}

						float radius = 0;

						if(coord != 0)
						{
							// Bubble index b doubles as the EFOWBubble key for its radius data.
							MDFOWBubbleData d = data.GetByKey((EFOWBubble)b);

							radius = d.FOWRadius * d.FOWRadius;
						}

						if(m_FOWBubbles[b].Radius != radius)
						{
							m_FOWBubbles[b].Radius = radius;
							
							hasChange = true;
						}
					}
				}
				else
				{
					m_FOWBubbles = null;
				}
			}

			if(hasChange && m_Sectors != null)
			{
				// A change refreshes fog on every tracked level-0 sector; cells a sector flags in
				// the 34×34 mask then get their borders recomputed. The mask is cleared for each
				// sector.
				BitArray ignoreBorder = new BitArray(34 * 34);

				for(int y = 0; y < m_Sectors[0].GetLength(1); ++y)
				{	
					for(int x = 0; x < m_Sectors[0].GetLength(0); ++x)
					{
						if(m_Sectors[0][x,y] != null)
						{
							m_Sectors[0][x,y].UpdateFOW(ignoreBorder);

							// The 34×34 mask starts one tile before the sector's origin, so it
							// covers the 32×32 sector plus a one-tile ring of neighbours.
							int xo = x * 32 - 1;

							int yo = y * 32 - 1;

							for(int by = 0; by < 34; ++by)
							{
								for(int bx = 0; bx < 34; ++bx)
								{
									int index = by * 34 + bx;

									if(ignoreBorder[index])
									{
										UpdateBorder(xo + bx, yo + by, 0);
									}
								}
							}

							ignoreBorder.SetAll(false);
						}
					}
				}
			}
		}

		public void Reset()
		{
			m_Sectors = null;

			m_ChangeCache.Clear();
		}

		public void Update(byte[] data)
		{
			int offset = 0;

			while(offset < data.Length)
			{
				if(data.Length - offset < 2)
				{
					break;
				}

				// Each chunk starts with a 2-byte big-endian size. Example: bytes 0x80 0x10 give
				// 0x8010; the set top bit marks LZ4 data with a compressed size of 16, and another
				// 2-byte uncompressed size follows.
				int size = ((data[offset+1] & 0xFF) | (data[offset] << 8) & 0xFF00);

                offset += 2;

				if((size & 0x8000) != 0)
				{
					size &= 0x7FFF;

					if(data.Length - offset < 2)
					{
						break;
					}

					int sizeUncompressed = ((data[offset+1] & 0xFF) | (data[offset] << 8) & 0xFF00);

	                offset += 2;

					// A truncated chunk ends parsing, leaving the rest of the payload unread.
					if(size > data.Length - offset)
					{
						break;
					}

					byte[] buffer = LZ4n.LZ4Codec.Decode32(data, offset, size, sizeUncompressed);

					ParseSectorData(buffer, 0, buffer.Length);
				}
				else
				{
					if(size > data.Length - offset)
					{
						break;
					}

					ParseSectorData(data, offset, size);
				}

				offset += size;
			}
		}

		void ParseSectorData(byte[] data, int offset, int size)
		{
			MemoryStream stream = new MemoryStream(data, offset, size);

			Magma.Math.Base.BitReader reader = new Magma.Math.Base.BitReader(stream);

			// The header holds sector x (8 bits), sector y (8 bits) and level (3 bits). Sectors
			// outside the grid or not tracked are ignored.
			int x = reader.ReadLSB(8);

			int y = reader.ReadLSB(8);

			int level = reader.ReadLSB(3);

			if(m_Sectors == null || level < 0 || level >= m_Sectors.Length)
			{
				return;
			}

			if(x < 0 || x >= m_Sectors[level].GetLength(0) || y < 0 || y >= m_Sectors[level].GetLength(1))
			{
				return;
			}

			if(m_Sectors[level][x,y] == null)
			{
				return;
			}

			BitArray ignoreBorder = new BitArray(34 * 34);
			
			// One bit chooses between a full block and a delta against the sector's current
			// contents.
			bool isFull = reader.ReadBit();
			
			if(isFull)
			{
				m_Sectors[level][x,y].DecodeFullBlock(reader, ignoreBorder);
			}
			else
			{
				m_Sectors[level][x,y].DecodeDeltaBlock(reader, ignoreBorder);
			}

			int xo = x * 32 - 1;
			
			int yo = y * 32 - 1;
			
			for(int by = 0; by < 34; ++by)
			{
				for(int bx = 0; bx < 34; ++bx)
				{
					int index = by * 34 + bx;
					
					if(ignoreBorder[index])
					{
						UpdateBorder(xo + bx, yo + by, 0);
					}
				}
			}
		}

		public void AddSector(int x, int y, int level = 0)
		{
			if(m_Sectors == null)
			{
				return;
			}

			if(x < 0 || x >= m_Sectors[level].GetLength(0) || y < 0 || y >= m_Sectors[level].GetLength(1))
			{
				return;
			}

			if(m_Sectors[level][x,y] == null)
			{
				m_Sectors[level][x,y] = new OwnerMapSector(this, x * 32, y * 32);

				// Request code: bit 31 set means track, the level sits at bit 24 and up, y at bit
				// 12 and up, x in the low 12 bits. Example: level 0, x 3, y 5 gives 0x80005003.
				m_ChangeCache.Add((uint)(0x80000000U | ((uint)level << 24) | ((uint)y << 12) | (uint)x));
			}
			else
			{
				// An existing sector is reference-counted; a track request is queued only when the
				// counter reaches 1.
				++m_Sectors[level][x,y].Counter;

				if(m_Sectors[level][x,y].Counter == 1)
				{
					m_ChangeCache.Add((uint)(0x80000000U | ((uint)level << 24) | ((uint)y << 12) | (uint)x));
				}
			}
		}

		public void RemoveSector(int x, int y, int level = 0)
		{
			if(m_Sectors == null)
			{
				return;
			}

			if(x < 0 || x >= m_Sectors[level].GetLength(0) || y < 0 || y >= m_Sectors[level].GetLength(1))
			{
				return;
			}
			
			if(m_Sectors[level][x,y] == null)
			{
				return;
			}

			--m_Sectors[level][x,y].Counter;

			// At zero references an untrack code with bit 31 clear is queued and the sector is
			// dropped.
			if(m_Sectors[level][x,y].Counter == 0)
			{
				m_ChangeCache.Add((uint)(0x00000000U | ((uint)level << 24) | ((uint)y << 12) | (uint)x));

				m_Sectors[level][x,y] = null;
			}
		}

		public long GetOwner(int x, int y, int level = 0)
		{
			if(m_Sectors == null)
			{
				// -1 means no answer: the map is not initialised, the tile is outside the map, or
				// its sector is not tracked.
				return -1;
			}

			if(x < 0 || x >= m_Width || y < 0 || y >= m_Height)
			{
				return -1;
			}

			int px = x / 32;

			int py = y / 32;

			if(m_Sectors[level][px,py] == null)
			{
				return -1;
			}

			return m_Sectors[level][px,py].GetOwner(x % 32, y % 32);
		}

		public long GetOwnerFOW(int x, int y, int level = 0)
		{
			if(m_Sectors == null)
			{
				return -1;
			}
			
			if(x < 0 || x >= m_Width || y < 0 || y >= m_Height)
			{
				return -1;
			}
			
			int px = x / 32;
			
			int py = y / 32;

			if(m_Sectors[level][px,py] == null)
			{
				return -1;
			}
			
			if(m_Sectors[level][px,py].HasFOW(x % 32, y % 32))
			{
				// Fogged tiles report long.MinValue, so they compare unequal to every real owner.
				return long.MinValue;
			}
			
			return m_Sectors[level][px,py].GetOwner(x % 32, y % 32);
		}

		public bool HasChanged(int x, int y, int level = 0)
		{
			if(m_Sectors == null)
			{
				return false;
			}
			
			if(x < 0 || x >= m_Width || y < 0 || y >= m_Height)
			{
				return false;
			}
			
			int px = x / 32;
			
			int py = y / 32;

			if(m_Sectors[level][px,py] == null)
			{
				return false;
			}
			
			return m_Sectors[level][px,py].HasChanged(x % 32, y % 32);
		}

		public bool HasFOW(int x, int y, int level = 0)
		{
			if(m_Sectors == null)
			{
				return false;
			}
			
			if(x < 0 || x >= m_Width || y < 0 || y >= m_Height)
			{
				return false;
			}
			
			int px = x / 32;
			
			int py = y / 32;
			
			if(m_Sectors[level][px,py] == null)
			{
				return false;
			}
			
			return m_Sectors[level][px,py].HasFOW(x % 32, y % 32);
		}

		public int GetBorders(int x, int y, int level = 0)
		{
			if(m_Sectors == null)
			{
				return 0;
			}
			
			if(x < 0 || x >= m_Width || y < 0 || y >= m_Height)
			{
				return 0;
			}
			
			int px = x / 32;
			
			int py = y / 32;
			
			if(m_Sectors[level][px,py] == null)
			{
				return 0;
			}
			
			return m_Sectors[level][px,py].GetBorder(x % 32, y % 32);
		}

		/// <summary>
		/// Sets bit 1 (y+1), 2 (y-1), 4 (x-1), 8 (x+1), 16, 32, 64 and 128 (diagonals) wherever a
		/// neighbour's owner differs. Neighbours returning -1 (off-map or untracked) never set a
		/// bit, and owner 0 always gets border 0.
		/// </summary>
		void UpdateBorder(int x, int y, int level = 0)
		{
			if(x < 0 || x >= m_Width || y < 0 || y >= m_Height)
			{
				return;
			}

			int px = x / 32;

			int py = y / 32;

			if(m_Sectors[level][px,py] == null)
			{
				return;
			}

			long owner;

			if(m_Sectors[level][px,py].HasFOW(x % 32, y % 32))
			{
				owner = long.MinValue;
			}
			else
			{
				owner = m_Sectors[level][px,py].GetOwner(x % 32, y % 32);
			}

			byte border = 0;

			if(owner != 0)
			{
				long neighbouring = GetOwnerFOW(x, y+1);//top
				border |= (byte)(owner == neighbouring || neighbouring == -1 ? 0 : 1);

				neighbouring = GetOwnerFOW(x, y-1);//bottom
				border |= (byte)(owner == neighbouring || neighbouring == -1 ? 0 : 2);

				neighbouring = GetOwnerFOW(x-1, y);//left
				border |= (byte)(owner == neighbouring || neighbouring == -1 ? 0 : 4);

				neighbouring = GetOwnerFOW(x+1, y);//right
				border |= (byte)(owner == neighbouring || neighbouring == -1 ? 0 : 8);

				neighbouring = GetOwnerFOW(x-1, y+1);//left-top
				border |= (byte)(owner == neighbouring || neighbouring == -1 ? 0 : 16);

				neighbouring = GetOwnerFOW(x+1, y+1);//right-top
				border |= (byte)(owner == neighbouring || neighbouring == -1 ? 0 : 32);

				neighbouring = GetOwnerFOW(x-1, y-1);//left-bottom
				border |= (byte)(owner == neighbouring || neighbouring == -1 ? 0 : 64);

				neighbouring = GetOwnerFOW(x+1, y-1);//right-bottom
				border |= (byte)(owner == neighbouring || neighbouring == -1 ? 0 : 128);
			}

			m_Sectors[level][px,py].SetBorder(x % 32, y % 32, border);
		}

		public bool IsReady(int x, int y, int level = 0)
		{
			if(x < 0 || x >= m_Width || y < 0 || y >= m_Height)
			{
				// Tiles outside the map count as ready, so callers are not held up at map edges.
				return true;
			}
			
			int px = x / 32;
			
			int py = y / 32;
			
			if(m_Sectors[level][px,py] == null)
			{
				return false;
			}
			
			return m_Sectors[level][px,py].IsReady;
		}

		public static int GetBitCount(int value)
		{
			// Returns the bits needed to hold value distinct values, the ceiling of log2. Example:
			// 5 gives 3 and 1024 gives 10; values above 1024 throw.
			if(value <= 1)    return 0;
			if(value <= 2)    return 1;
			if(value <= 4)    return 2;
			if(value <= 8)    return 3;
			if(value <= 16)    return 4;
			if(value <= 32)    return 5;
			if(value <= 64)    return 6;
			if(value <= 128)    return 7;
			if(value <= 256)    return 8;
			if(value <= 512)    return 9;
			if(value <= 1024)    return 10;
			throw new Exception();
		}

		/// <summary>
		/// Returns true when the tile should be fogged. Fog is off entirely when fog is inactive;
		/// owners whose value shifted right by 60 equals 5 are exempt while m_NoNewbieFOW is set.
		/// </summary>
		internal bool CheckFOW(int x, int y, long owner)
		{
			if(!m_FOWActive)
			{
				return false;
			}

			if(m_NoNewbieFOW && owner >> 60 == 5)
			{
				return false;
			}

			if(m_FOWBubbles == null)
			{				
				return true;
			}

			int dx, dy, radSq;

			for(int b = 0; b < m_FOWBubbles.Length; ++b)
			{
				if(m_FOWBubbles[b].Radius > 0)
				{
					dx = Math.Abs(m_FOWBubbles[b].X - x);

					dy = Math.Abs(m_FOWBubbles[b].Y - y);

					radSq = dx * dx + dy * dy;

					// Example: a bubble at (10,10) with FOWRadius 3 stores 9; tile (12,12) has
					// squared distance 8, so it is not fogged.
					if(radSq <= m_FOWBubbles[b].Radius)
					{
						return false;
					}
				}
			}

			return true;
		}

		internal bool IsFOWActive
		{
			get { return m_FOWActive; }
		}

		public bool HasNoNewbieFOW
		{
			get { return m_NoNewbieFOW; }
		}

		/// <summary>
		/// No static state: nothing to clear on a version change.
		/// </summary>
		internal static void VersionChangeReset()
		{
		}
	}
}
