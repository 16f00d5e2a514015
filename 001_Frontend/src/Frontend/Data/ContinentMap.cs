/*
 * Decodes continent map updates into a grid of sectors. Update splits a byte buffer into
 * length-prefixed records, LZ4-decoding those flagged as compressed, and ParseSectorData reads
 * each record's sector coordinates and a full/delta bit before handing a bit reader to that
 * sector. Each sector keeps 256 slots of type, id and second id plus a version bumped per decoded
 * block. Init must run before Update, and Tick sends queued uint entries to the server in one
 * batch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LZ4n;
using Magma.Math.Base;

namespace Frontend.Data
{
    /// <summary>
    /// Holds 256 element slots in parallel arrays indexed by slot, and a version number that goes
    /// up after each full or delta block.
    /// </summary>
    public class ContinentMapSector
    {
        public enum ElementType : byte
        {
            None = 0,
            POI = 1
        }

        private ElementType[] m_Types;
        private long[] m_Ids;
        private long[] m_SecondId;
        private int m_Version;

        /// <summary>
        /// Reads one presence bit per slot in slot order; an absent slot becomes None with both ids
        /// zeroed, a present slot has its type and payload read.
        /// </summary>
        internal void DecodeFullBlock(BitReader reader)
        {
            EnsureBuffers();

            for (int index = 0; index < m_Types.Length; ++index)
            {
                bool exists = reader.ReadBit();
                if (exists == false)
                {
                    if (m_Types[index] != ElementType.None)
                    {
                        m_Types[index] = ElementType.None;
                    }
                    m_Ids[index] = 0;
                    m_SecondId[index] = 0;
                }
                else
                {
                    ReadData(reader, index);
                }
            }

            ++m_Version;
        }

        /// <summary>
        /// Reads 2-bit commands until a 0, which bumps the version and returns; command 1 clears
        /// the slot at a 12-bit index, command 2 reads new data into it, and an index of 256 or
        /// more throws; a value of 3 matches no case and the loop reads the next command.
        /// </summary>
        public void DecodeDeltaBlock(BitReader reader)
        {
            EnsureBuffers();

            while (true)
            {
                int command = reader.ReadLSB(2);
                switch (command)
                {
                    case 0:
                    {
                        ++m_Version;
                        return;
                    }

                    case 1:
                    {
                        int index = reader.ReadLSB(12);
                        if (index < 0 || index >= m_Types.Length)
                            throw new InvalidDataException("Element index out of range.");
                        if (m_Types[index] != ElementType.None)
                        {
                            m_Types[index] = ElementType.None;
                        }
                        m_Ids[index] = 0;
                        m_SecondId[index] = 0;
                        break;
                    }

                    case 2:
                    {
                        int index = reader.ReadLSB(12);
                        if (index < 0 || index >= m_Types.Length)
                            throw new InvalidDataException("Element index out of range.");
                        ReadData(reader, index);
                        break;
                    }
                }
            }
        }

        private void EnsureBuffers()
        {
            if (m_Types == null)
            {
                m_Types = new ElementType[256];
                m_Ids = new long[256];
                m_SecondId = new long[256];
            }
        }

        /// <summary>
        /// Variable-length id: 16 bits, then, while a continuation bit is set, 8 more bits placed
        /// above the previous ones; reads returning 0x1234, a set bit, 0x05 and a clear bit give
        /// 0x051234.
        /// </summary>
        private long ReadId(BitReader reader)
        {
            long id = reader.ReadLSB(16);
            int shift = 16;

            while (reader.ReadBit())
            {
                id |= (long) reader.ReadLSB(8) << shift;
                shift += 8;
            }

            return id;
        }

        private void ReadData(BitReader reader, int index)
        {
            // The 4-bit type is stored as read; only POI has a payload, so other types leave the
            // slot's ids unchanged.
            var type = (ElementType) (byte) reader.ReadLSB(4);
            if (m_Types[index] != type)
            {
                m_Types[index] = type;
            }
            switch (m_Types[index])
            {
                case ElementType.POI:
                {
                    m_Ids[index] = reader.ReadLSB(13);
                    m_SecondId[index] = ReadId(reader);
                    break;
                }
            }
        }
    }

    public class ContinentMap
    {
        /// <summary>
        /// Tick copies these into one batch request and empties the list.
        /// </summary>
        private System.Collections.Generic.List<uint> m_ChangeCache = new System.Collections.Generic.List<uint>();

        private ContinentMapSector[,] m_Sectors;
        private int m_Width;
        private int m_Height;

        /// <summary>
        /// Builds the grid once with one sector per 64 cells, rounded up: a width of 130 gives 3
        /// columns; entries start null and later calls do nothing until Reset.
        /// </summary>
        public void Init()
        {
            if (m_Sectors == null)
            {
                m_Width = DataManager.StaticWorldMap.Width;
                m_Height = DataManager.StaticWorldMap.Height;

                var horSectorCount = (int) (Math.Ceiling(m_Width/64f));
                var verSectorCount = (int) (Math.Ceiling(m_Height/64f));

                m_Sectors = new ContinentMapSector[horSectorCount,verSectorCount];
            }
        }

        public void Tick()
        {
            if (m_ChangeCache.Count > 0)
            {
                // Copied and cleared before the asynchronous call, so entries added afterwards go
                // into the next batch.
                var updates = m_ChangeCache.ToArray();
                m_ChangeCache.Clear();

                DataManager.GameStateChannel.BeginBatchContinentMapTracker(updates, (ar) =>
                {
                    DataManager.GameStateChannel.EndBatchContinentMapTracker(ar);
                }, null);    
            }
        }
        
        /// <summary>
        /// Dropping the grid lets the next Init size it from the current static world map.
        /// </summary>
        public void Reset()
        {
            m_Sectors = null;
            m_ChangeCache.Clear();
        }

        /// <summary>
        /// Each record starts with a 2-byte big-endian header whose top bit marks compression and
        /// whose low 15 bits give the payload size, so 0x80 0x10 means a compressed 16-byte
        /// payload; compressed records carry a second big-endian 16-bit value passed to
        /// LZ4Codec.Decode32.
        /// </summary>
        public void Update(byte[] data)
        {
            int offset = 0;

            while (offset < data.Length)
            {
                if (data.Length - offset < 2)
                    throw new InvalidDataException("Truncated sector header.");

                int size = (data[offset + 1] | (data[offset] << 8));
                offset += 2;

                bool compressed = (size & 0x8000) != 0;
                if (compressed)
                {
                    size &= ~0x8000;

                    if (data.Length - offset < 2)
                        throw new InvalidDataException("Truncated sector header.");

                    int lastOffset = (data[offset + 1] | (data[offset] << 8));
                    offset += 2;

                    // A truncated buffer throws here rather than being decoded.
                    if (size > data.Length - offset)
                        throw new InvalidDataException("Sector data exceeds buffer.");

                    byte[] compressedData = LZ4Codec.Decode32(data, offset, size, lastOffset);
                    ParseSectorData(compressedData, 0, compressedData.Length);
                }
                else
                {
                    if (size > data.Length - offset)
                        throw new InvalidDataException("Sector data exceeds buffer.");

                    ParseSectorData(data, offset, size);
                }
                // Advances past the payload as stored, compressed or not.
                offset += size;
            }
        }

        /// <summary>
        /// Reads 8-bit sector x and y, then the full/delta bit; needs Init since m_Sectors is read
        /// directly, and a record for a sector outside the grid or still null is dropped unread.
        /// </summary>
        private void ParseSectorData(byte[] data, int offset, int size)
        {
            bool full = false;
            int sectorIndexX = -1;
            int sectorIndexY = -1;

            var memoryStream = new MemoryStream(data, offset, size);
            var reader = new BitReader(memoryStream);

            sectorIndexX = reader.ReadLSB(8);
            sectorIndexY = reader.ReadLSB(8);

            if (sectorIndexX < 0 || sectorIndexX >= m_Sectors.GetLength(0) ||
                sectorIndexY < 0 || sectorIndexY >= m_Sectors.GetLength(1))
            {
                return;
            }

            if (m_Sectors[sectorIndexX, sectorIndexY] == null)
            {
                return;
            }

            full = reader.ReadBit();

            if (full)
            {
                m_Sectors[sectorIndexX, sectorIndexY].DecodeFullBlock(reader);
            }
            else
            {
                m_Sectors[sectorIndexX, sectorIndexY].DecodeDeltaBlock(reader);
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
