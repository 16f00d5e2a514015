/*
 * Keeps a client copy of the world map as a grid of 16×16-tile sectors that are created on demand,
 * filled from bit-packed server updates, and released when no longer referenced. RegionMap.Init
 * sizes the grid from the static map; AddSector and RemoveSector reference-count sectors and queue
 * subscribe or unsubscribe entries that Tick sends as one batch. Update splits a byte buffer into
 * records, optionally LZ4-compressed, that ParseSectorData routes to the right sector. Each
 * RegionMapSector holds per-tile parallel arrays, decodes full or delta blocks into them, and
 * keeps the map's id-to-position dictionary in step for bases, NPC camps, forts and outposts.
 * Updates for sectors that were never added are dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Magma.Math.Base;
using LZ4n;

namespace Frontend.Data
{
    /// <summary>
    /// One 16×16 sector stored as parallel 256-entry arrays indexed by y * 16 + x in sector-local
    /// coordinates; the arrays stay null until the first decode, which is what IsReady reports.
    /// </summary>
    public class RegionMapSector
    {
        /// <summary>
        /// Types are read as 4-bit fields, so the stream can name up to 16 of them.
        /// </summary>
        public enum ElementType : byte
        {
            None,
            Base,
            NPCCamp,
            Fort,
            POI,
            Outpost,
            SuperWeapon,
            Ruin,
            Blocker,
            Placeholder
        }

        /// <summary>
        /// Chosen by the low 4 bits of a ruin tile's state.
        /// </summary>
        public enum ERuinType
        {
            None,
            RuinPlayerBase,
            RuinFort,
            RuinOutpost,
            RuinGrindCamp,
            RuinProgressCamp,
            RuinSpeedupCamp,
            RuinItemCamp,
            RuinBossCamp
        }

        /// <summary>
        /// Per-tile extra payload for types whose record carries more than the common fields;
        /// instances live in m_ExtendedData.
        /// </summary>
        public class ExtendedData
        {
        }

        public class SuperWeaponData : ExtendedData
        {
            public long SpawnStep;
            public short PositionImpactX;
            public short PositionImpactY;
        }

        public class OwnerData : ExtendedData
        {
            public bool Alliance;
            public long ID;
        }

        public class BaseData : OwnerData
        {
        }

        /// <summary>
        /// Parallel per-tile arrays. m_SecondId holds different things per type: a step for flagged
        /// bases, and an extra id for forts, POIs, superweapons, blockers and ruin forts.
        /// </summary>
        private ElementType[] m_Types;
        private long[] m_Ids;
        private string[] m_Names;
        private ushort[] m_States;
        private long[] m_SecondId;
        /// <summary>
        /// Server step at which a tile's type last changed, taken from
        /// DataManager.GetCurrentServerStep.
        /// </summary>
        private long[] m_UpdateStep;
        private ExtendedData[] m_ExtendedData;

        /// <summary>
        /// Reference count of AddSector callers; it starts at 1 because AddSector creates the
        /// sector for its first caller.
        /// </summary>
        private int m_Counter = 1;
        /// <summary>
        /// Rises after each decoded full or delta block, so a holder of an earlier value can tell
        /// the contents changed.
        /// </summary>
        private int m_Version;

        public int Counter { get { return m_Counter; } set { m_Counter = value; } }
        public bool IsReady { get { return m_Types != null; } }

        public int Version { get { return m_Version; } }

        public RegionMapSector()
        {
        }

        /// <summary>
        /// Called when the sector is released, to drop the ids this sector put in the map's
        /// dictionary. Tile i maps to packed position x &lt;&lt; 16 | y; e.g. offset (32,16) with i
        /// = 35 gives x 35, y 18, position 0x00230012.
        /// </summary>
        public void RemoveIds(RegionMap map, int offsetX, int offsetY)
        {
            if (m_Types == null)
            {
                return;
            }

            for (int i = 0; i < m_Types.Length; ++i)
            {
                uint x = (uint)(offsetX + i % 16);
                uint y = (uint)(offsetY + i / 16);
                uint pos = (x << 16) | y;

                switch (m_Types[i])
                {
                    case ElementType.Base:
                    case ElementType.NPCCamp:
                    case ElementType.Fort:
                    case ElementType.Outpost:
                        map.RemovePositionId(m_Ids[i], pos);
                        break;
                }
            }
        }

        /// <summary>
        /// x and y are sector-local, 0..15. Before any decode every output is empty and changeStep
        /// is -1.
        /// </summary>
        public ElementType GetElement(int x, int y, out long id, out string name, out uint state, out long secondId, out long changeStep)
        {
            if( m_Types == null )
            {
                id = 0;
                name = null;
                state = 0;
                secondId = 0;
                changeStep = -1;
                return ElementType.None;
            }

            int index = y * 16 + x;
            id = m_Ids[index];
            name = m_Names[index];
            state = m_States[index];
            secondId = m_SecondId[index];
            changeStep = m_UpdateStep[index];
            return m_Types[index];
        }

        public ExtendedData GetExtendedData(int x, int y)
        {
            int index = y * 16 + x;
            return m_ExtendedData[index];
        }


        /// <summary>
        /// Full block: one presence bit per tile in index order; a 0 bit clears the tile, a 1 bit
        /// is followed by that tile's typed record.
        /// </summary>
        internal void DecodeFullBlock(RegionMap map, int offsetX, int offsetY, BitReader reader)
        {
            EnsureBuffers();

            for (int i = 0; i < m_Types.Length; ++i)
            {
                if (!reader.ReadBit())
                {
                    ClearTile(map, offsetX, offsetY, i);
                    continue;
                }

                ReadData(map, offsetX, offsetY, reader, i);
            }

            ++m_Version;
        }


        /// <summary>
        /// Delta block: a run of 2-bit commands ended by 0; 1 resets and 2 writes the tile named by
        /// an 8-bit index, which covers exactly the 256 tiles. Tiles not named keep their values.
        /// </summary>
        public void DecodeDeltaBlock(RegionMap map, int offsetX, int offsetY, BitReader reader)
        {
            EnsureBuffers();

            int index;
            while (true)
            {
                int command = reader.ReadLSB(2);
                switch (command)
                {
                    //End Of Block
                    case 0:
                        ++m_Version;
                        return;

                    //Reset
                    case 1:
                        index = reader.ReadLSB(8);
                        ClearTile(map, offsetX, offsetY, index);
                        // Unlike the full-block path, a reset here also clears the extended data.
                        m_ExtendedData[index] = null;
                        break;

                    //Write
                    case 2:
                        index = reader.ReadLSB(8);
                        ReadData(map, offsetX, offsetY, reader, index);
                        break;
                }
            }
        }

        /// <summary>
        /// Empties a tile, as a full block's clear bit or a delta block's reset does: an object
        /// the position map holds is removed from it.
        /// </summary>
        private void ClearTile(RegionMap map, int offsetX, int offsetY, int i)
        {
            // The change step is stamped and the id unregistered only when an occupied tile is
            // emptied; clearing an already empty tile just zeroes its fields.
            if (m_Types[i] != ElementType.None)
            {
                switch (m_Types[i])
                {
                    case ElementType.Base:
                    case ElementType.NPCCamp:
                    case ElementType.Fort:
                    case ElementType.Outpost:
                        uint x = (uint)(offsetX + i % 16);
                        uint y = (uint)(offsetY + i / 16);
                        uint pos = (x << 16) | y;
                        map.RemovePositionId(m_Ids[i], pos);
                        break;
                }

                m_UpdateStep[i] = DataManager.GetCurrentServerStep();
                m_Types[i] = ElementType.None;
            }

            m_Ids[i] = 0;
            m_Names[i] = null;
            m_States[i] = 0;
            m_SecondId[i] = 0;
        }

        /// <summary>
        /// Allocates all arrays together on the first decode; from then on IsReady is true even if
        /// every tile is empty.
        /// </summary>
        private void EnsureBuffers()
        {
            if (m_Types == null)
            {
                m_Types = new ElementType[16 * 16];
                m_Ids = new long[16 * 16];
                m_Names = new string[16 * 16];
                m_States = new ushort[16 * 16];
                m_SecondId = new long[16 * 16];
                m_ExtendedData = new ExtendedData[16 * 16];
                m_UpdateStep = new long[16 * 16];
            }
        }

        /// <summary>
        /// Variable-length id: 16 bits, then, while a continuation bit is 1, another 8 bits above
        /// the previous ones. Example: 0x1234, bit 1, 0x05, bit 0 gives 0x051234.
        /// </summary>
        private long ReadId(BitReader reader)
        {
            long id = reader.ReadLSB(16);
            int shift = 16;
            while (reader.ReadBit())
            {
                id = id | ((long)(reader.ReadLSB(8)) << shift);
                shift += 8;
            }
            return id;
        }

        /// <summary>
        /// Same scheme as ReadId with 4-bit extensions: 0xABCD, bit 1, 0x3, bit 0 gives 0x3ABCD.
        /// </summary>
        private long ReadStep(BitReader reader)
        {
            long step = reader.ReadLSB(16);
            int shift = 16;
            while (reader.ReadBit())
            {
                step = step | ((long)(reader.ReadLSB(4)) << shift);
                shift += 4;
            }
            return step;
        }

        /// <summary>
        /// A 6-bit byte length, so at most 63 bytes; Align moves the reader to a byte boundary
        /// before the raw UTF-8 bytes are taken straight from the underlying stream.
        /// </summary>
        private string ReadName(BitReader reader)
        {
            int stringSize = reader.ReadLSB(6);
            reader.Align();
            byte[] bytes = new byte[stringSize];
            reader.BaseStream.Read(bytes, 0, stringSize);
            return Encoding.UTF8.GetString(bytes, 0, stringSize);
        }

        /// <summary>
        /// Reads one tile record: a 4-bit type, then the fields that type carries in the order the
        /// stream writes them, so changing one case shifts everything read after it. The old type
        /// and id are kept to update the position dictionary at the end.
        /// </summary>
        private void ReadData(RegionMap map, int offsetX, int offsetY, BitReader reader, int index)
        {
            ElementType oldType = m_Types[index];
            long oldId = m_Ids[index];

            ElementType type = (ElementType)reader.ReadLSB(4);
            // The change step moves only when the type differs; new data for the same type keeps
            // the old step.
            if (m_Types[index] != type)
            {
                m_UpdateStep[index] = DataManager.GetCurrentServerStep();
                m_Types[index] = type;
            }

            switch (m_Types[index])
            {
                case ElementType.Base:
                    {
                        m_Ids[index] = ReadId(reader);
                        m_States[index] = (ushort)reader.ReadLSB(16);
                        // When bit 0x800 of the state is set, a step value follows and is kept in
                        // m_SecondId; otherwise that slot is zeroed.
                        if ((m_States[index] & 0x800) != 0)
                        {
                            m_SecondId[index] = ReadStep(reader);
                        }
                        else
                        {
                            m_SecondId[index] = 0;
                        }

                        BaseData bd = new BaseData();
                        bd.Alliance = reader.ReadBit();
                        bd.ID = ReadId(reader);
                        m_ExtendedData[index] = bd;
                        m_Names[index] = ReadName(reader);
                    }
                    break;
                case ElementType.NPCCamp:
                    {
                        m_Ids[index] = ReadId(reader);
                        m_States[index] = (ushort)reader.ReadLSB(12);
                        m_Names[index] = null;
                        m_SecondId[index] = 0;
                        m_ExtendedData[index] = null;
                    }
                    break;
                case ElementType.Fort:
                    {
                        m_SecondId[index] = ReadId(reader);
                        m_Ids[index] = ReadId(reader);
                        m_States[index] = (ushort)reader.ReadLSB(13);
                        m_Names[index] = null;
                        m_ExtendedData[index] = null;
                    }
                    break;
                case ElementType.Outpost:
                    {
                        m_Ids[index] = ReadId(reader);
                        m_States[index] = (ushort)reader.ReadLSB(13);
                        m_Names[index] = null;
                        m_SecondId[index] = 0;
                        m_ExtendedData[index] = null;
                    }
                    break;
                case ElementType.POI:
                    {
                        // A POI's id is a fixed 13-bit field, not the variable-length form.
                        m_Ids[index] = reader.ReadLSB(13);
                        m_SecondId[index] = ReadId(reader);
                        m_States[index] = (ushort)reader.ReadLSB(8);
                        m_Names[index] = null;
                        m_ExtendedData[index] = null;
                    }
                    break;
                case ElementType.SuperWeapon:
                    {
                        m_States[index] = (ushort)reader.ReadLSB(2);
                        m_SecondId[index] = ReadId(reader);

                        SuperWeaponData sd = new SuperWeaponData();
                        sd.SpawnStep = ReadStep(reader);
                        // Impact X is 12 bits and Y 11 bits wide, read unsigned.
                        sd.PositionImpactX = (short)reader.ReadLSB(12);
                        sd.PositionImpactY = (short)reader.ReadLSB(11);
                        m_ExtendedData[index] = sd;

                        m_Ids[index] = ReadId(reader);
                        m_Names[index] = null;
                    }
                    break;
                case ElementType.Ruin:
                    {
                        m_States[index] = (ushort)reader.ReadLSB(11);

                        // The low 4 bits of the 11-bit state pick the ruin kind: state 0x012 gives
                        // 2, RuinFort, which reads an owner and a second id but no name; 1,
                        // RuinPlayerBase, reads an owner and a name; other kinds read only the id.
                        ERuinType actualType = (ERuinType)(m_States[index] & 0xF);

                        bool needsOwner = false;
                        bool needsSecondId = false;
                        bool needsName = false;

                        switch (actualType)
                        {
                            case ERuinType.RuinPlayerBase:
                                needsOwner = true;
                                needsName = true;
                                break;

                            case ERuinType.RuinFort:
                                needsOwner = true;
                                needsSecondId = true;
                                break;
                        }

                        // Fields follow in the order owner, second id, id, name; parts a kind does
                        // not need take no bits.
                        if(needsOwner)
                        {
                            OwnerData owner = new OwnerData();
                            owner.Alliance = reader.ReadBit();
                            owner.ID = ReadId(reader);
                            m_ExtendedData[index] = owner;
                        }
                        else
                        {
                            m_ExtendedData[index] = null;
                        }

                        if (needsSecondId)
                        {
                            m_SecondId[index] = ReadId(reader);
                        }
                        else
                        {
                            m_SecondId[index] = 0;
                        }

                        m_Ids[index] = ReadId(reader);

                        if (needsName)
                        {
                            m_Names[index] = ReadName(reader);
                        }
                        else
                        {
                            m_Names[index] = null;
                        }
                    }
                    break;
                case ElementType.Blocker:
                    {
                        m_SecondId[index] = ReadId(reader);
                    }
                    break;
            }

            // The position dictionary is touched only when the tile's type or id changed: the old
            // id is removed for the four mapped types, and the new id is added if the new type is
            // one of them.
            if (oldType != m_Types[index] || oldId != m_Ids[index])
            {
                uint x = (uint)(offsetX + index % 16);
                uint y = (uint)(offsetY + index / 16);
                uint pos = (x << 16) | y;

                switch (oldType)
                {
                    case ElementType.Base:
                    case ElementType.NPCCamp:
                    case ElementType.Fort:
                    case ElementType.Outpost:
                        map.RemovePositionId(oldId, pos);
                        break;
                }

                switch (m_Types[index])
                {
                    case ElementType.Base:
                    case ElementType.NPCCamp:
                    case ElementType.Fort:
                    case ElementType.Outpost:
                        {
                            map.AddIdPosition(m_Ids[index], pos);
                        }
                        break;
                }
            }
        }
    }


    public class RegionMap
    {
        /// <summary>
        /// Object id to packed tile position (x &lt;&lt; 16 | y), filled only for bases, NPC camps,
        /// forts and outposts of loaded sectors.
        /// </summary>
        private Dictionary<long, uint> m_IdToPosition = new Dictionary<long, uint>();
        /// <summary>
        /// Pending subscription changes sent by Tick as (y &lt;&lt; 16) | x, with 0x80000000 set
        /// for an add and clear for a remove; adding sector (3,5) gives 0x80050003.
        /// </summary>
        private List<uint> m_ChangeCache = new List<uint>();

        /// <summary>
        /// Null until Init and again after Reset; AddSector, RemoveSector and ParseSectorData do
        /// nothing while it is null.
        /// </summary>
        private RegionMapSector[,] m_Sectors;

        private int m_Width;
        private int m_Height;

        public void Init()
        {
            if (m_Sectors == null)
            {
                m_Width = DataManager.StaticWorldMap.Width;
                m_Height = DataManager.StaticWorldMap.Height;
                // Rounds up so a partial sector covers the map edge: a width of 1000 tiles gives
                // 63 sectors.
                int sectorsWidth = (int)Math.Ceiling(m_Width / 16f);
                int sectorsHeight = (int)Math.Ceiling(m_Height / 16f);

                m_Sectors = new RegionMapSector[sectorsWidth, sectorsHeight];
            }
        }

        public void Tick()
        {
            if (m_ChangeCache.Count > 0)
            {
                // The list is copied and cleared before the asynchronous call, so changes queued
                // meanwhile go out in the next Tick's batch.
                uint[] sectors = m_ChangeCache.ToArray();
                m_ChangeCache.Clear();

                DataManager.GameStateChannel.BeginBatchRegionMapTracker(sectors, (state) =>
                {
                    DataManager.GameStateChannel.EndBatchRegionMapTracker(state);
                }, null);
            }
        }


        public void Reset()
        {
            m_Sectors = null;
            m_ChangeCache.Clear();
        }

        /// <summary>
        /// Takes sector coordinates, not tiles; out of range gives null, as does a sector not
        /// currently added.
        /// </summary>
        public RegionMapSector GetSector(int x, int y)
        {
            if(x < 0 || x >= m_Sectors.GetLength(0) || y < 0 || y >= m_Sectors.GetLength(1))
            {
                return null;
            }

            return m_Sectors[x, y];
        }

        /// <summary>
        /// uint.MaxValue means the id is on no loaded tile.
        /// </summary>
        public uint GetPositionForId(long id)
        {
            uint position;
            if (m_IdToPosition.TryGetValue(id, out position))
            {
                return position;
            }
            return uint.MaxValue;
        }

        //Format:
        //	uint16    Size			(compression flag + 15 bit size)
        //  If Compression is on:
        //	    uint16    Uncompressed size
        //	sector data
        public void Update(byte[] data)
        {
            // Records are read until the buffer is used up; a truncated header or body ends
            // parsing silently and drops the rest.
            int offset = 0;
            while (offset < data.Length)
            {
                if (data.Length - offset < 2)
                {
                    return;
                }
                // Size is big-endian: bytes 0x80, 0x1A give 0x801A, where the top bit marks
                // compression and the low 15 bits a payload of 26 bytes.
                int size = data[offset + 1] | data[offset + 0] << 8;
                offset += 2;
                if ((size & 0x8000) != 0)
                {
                    //Compressed sector
                    size = size & 0x7FFF;
                    if (data.Length - offset < 2)
                    {
                        return;
                    }
                    int uncompressedSize = data[offset + 1] | data[offset + 0] << 8;
                    offset += 2;

                    if (size > data.Length - offset)
                    {
                        return;
                    }

                    // The compressed payload is inflated to the stated uncompressed size and
                    // parsed as one sector record; the offset then advances by the compressed
                    // size.
                    byte[] uncompressedData = LZ4Codec.Decode32(data, offset, size, uncompressedSize);
                    ParseSectorData(uncompressedData, 0, uncompressedData.Length);
                    offset += size;
                }
                else
                {
                    //Normal sector
                    if (size > data.Length - offset)
                    {
                        return;
                    }
                    ParseSectorData(data, offset, size);
                    offset += size;
                }
            }
        }

        /// <summary>
        /// Record layout: 8-bit sector x, 8-bit sector y, one bit for full (1) or delta (0), then
        /// the block; the sector's tile offset is its index times 16.
        /// </summary>
        private void ParseSectorData(byte[] data, int offset, int size)
        {
            bool fullUpdate = false;
            int sectorX = -1;
            int sectorY = -1;
            using (MemoryStream ms = new MemoryStream(data, offset, size))
            {
                BitReader reader = new BitReader(ms);
                sectorX = reader.ReadLSB(8);
                sectorY = reader.ReadLSB(8);

                if (m_Sectors == null || sectorX < 0 || sectorX >= m_Sectors.GetLength(0) || sectorY < 0 || sectorY >= m_Sectors.GetLength(1))
                {
                    return;
                }

                // Data for a sector that was released or never added is discarded; it must be
                // requested through AddSector first.
                if(m_Sectors[sectorX, sectorY] == null)
                {
                    //Not fit for update
                    return;
                }

                fullUpdate = reader.ReadBit();
                if (fullUpdate)
                {
                    m_Sectors[sectorX, sectorY].DecodeFullBlock(this, sectorX * 16, sectorY * 16, reader);
                }
                else
                {
                    m_Sectors[sectorX, sectorY].DecodeDeltaBlock(this, sectorX * 16, sectorY * 16, reader);
                }
            }
        }

        /// <summary>
        /// A first add creates the sector and queues a subscribe entry; the sector counts as not
        /// ready until a block for it is decoded.
        /// </summary>
        public void AddSector(int x, int y)
        {
            if(m_Sectors == null)
            {
                return;
            }

            if (x < 0 || x >= m_Sectors.GetLength(0) || y < 0 || y >= m_Sectors.GetLength(1))
            {
                return;
            }

            if (m_Sectors[x, y] == null)
            {
                m_Sectors[x, y] = new RegionMapSector();
                m_ChangeCache.Add((uint)(0x80000000 | (y << 16) | x));
            }
            else
            {
                m_Sectors[x, y].Counter++;
                // Re-queues the subscribe entry only when the increment brings the count to
                // exactly 1.
                if (m_Sectors[x, y].Counter == 1)
                {
                    m_ChangeCache.Add((uint)(0x80000000 | (y << 16) | x));
                }
            }
        }

        public void RemoveSector(int x, int y)
        {
            if (m_Sectors == null)
            {
                return;
            }

            if (x < 0 || x >= m_Sectors.GetLength(0) || y < 0 || y >= m_Sectors.GetLength(1))
            {
                return;
            }

            if (m_Sectors[x, y] == null)
            {
                return;
            }

            // When the last reference goes, an unsubscribe entry without the top bit is queued,
            // the sector's ids leave the position dictionary and the sector is discarded, so a
            // later AddSector starts from empty.
            m_Sectors[x, y].Counter--;
            if (m_Sectors[x, y].Counter == 0)
            {
                m_ChangeCache.Add((uint)((y << 16) | x));
                m_Sectors[x, y].RemoveIds(this, x * 16, y * 16);
                m_Sectors[x, y] = null; //no one cares, free memory
            }
        }

        /// <summary>
        /// Takes tile coordinates. Tiles off the map count as ready, a sector not yet added counts
        /// as not ready, and an added sector is ready once any block for it has been decoded.
        /// </summary>
        public bool IsReady(int x, int y)
        {
            if(x < 0 || x >= m_Width || y < 0 || y >= m_Height)
            {
                return true; //don't wait for something that doesn't exist
            }

            int sectorX = x / 16;
            int sectorY = y / 16;

            if(m_Sectors[sectorX, sectorY] == null)
            { //nobody requested it yet
                return false;
            }

            return m_Sectors[sectorX, sectorY].IsReady;
        }

        internal void AddIdPosition(long id, uint position)
        {
            m_IdToPosition[id] = position;
        }

        /// <summary>
        /// Removes only if the id still points at this position, so clearing an old tile does not
        /// erase the entry of an id already recorded at a newer tile.
        /// </summary>
        internal void RemovePositionId(long id, uint position)
        {
            uint p;
            if (m_IdToPosition.TryGetValue(id, out p) && p == position)
            {
                m_IdToPosition.Remove(id);
            }
        }

        /// <summary>
        /// No static state: nothing to clear on a version change.
        /// </summary>
        internal static void VersionChangeReset()
        {
        }
    }
}
