/*
 * Holds ownership for one 32 by 32 block of cells of an owner map, decoded from a bit stream,
 * together with a border value, a changed-from-original flag and a fog-of-war flag for each cell.
 * Each cell stores a short index into a small table of distinct owner ids, and each table entry
 * carries a reference count, so a sector with one owner needs a single entry. DecodeFullBlock
 * rebuilds the table and every cell, and DecodeDeltaBlock then applies edits to single cells. Both
 * methods, like UpdateFOW, mark the affected cells in the caller's recalcBorder grid. Cell (x, y)
 * sits at index y * 32 + x in every per-cell array.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Frontend.Data
{
    public class OwnerMapSector
    {
        /// <summary>
        /// The owning map supplies the fog-of-war switch and the per-cell fog checks. m_X and m_Y
        /// are the sector's origin in map cells and are added to local coordinates before each
        /// check.
        /// </summary>
        OwnerMap m_Map;
        int m_X, m_Y;

        int m_Counter = 1;

        // Table of different owners conained in this sector
        // The top 4 bits of the ID contain an ownertype 
        List<OwnerData> m_Owner = new List<OwnerData>();

        // 32x32 = 1024 entries into the m_Owner table
        short[] m_OwnerIndex = new short[32 * 32];

        // Border value
        byte[] m_Borders = new byte[32 * 32];

        // One bit for each map entry indicating whether it changed relative to the original map
        BitArray m_Changes = new BitArray(32 * 32);

        // One bit for each map entry indicating whether its currently under fog of war
        BitArray m_FOW = new BitArray(32 * 32);

        /// <summary>
        /// Every cell starts unowned (-1) and, when the map uses fog of war, fully fogged until a
        /// block is decoded.
        /// </summary>
        public OwnerMapSector(OwnerMap map, int x, int y)
        {
            if (map.IsFOWActive)
            {
                m_FOW.SetAll(true);
            }

            m_X = x;
            m_Y = y;
            m_Map = map;

            for (int i = 0; i < m_OwnerIndex.Length; i++)
            {
                m_OwnerIndex[i] = -1;
            }
        }

        public int Counter
        {
            get { return m_Counter; }
            set { m_Counter = value; }
        }

        /// <summary>
        /// True once the owner table has an entry; a full block always adds at least one, because
        /// its owner count is read as value + 1.
        /// </summary>
        public bool IsReady
        {
            get { return m_Owner.Count > 0; }
        }

        /// <summary>
        /// Returns -1 for a cell that no block has assigned, and otherwise the full id with its
        /// owner type in the top bits.
        /// </summary>
        internal long GetOwner(int x, int y)
        {
            int index = y * 32 + x;

            if (m_OwnerIndex[index] == -1)
            {
                return -1;
            }

            return m_Owner[m_OwnerIndex[index]].Id;
        }

        internal bool HasChanged(int x, int y)
        {
            int index = y * 32 + x;
            return m_Changes[index];
        }

        internal bool HasFOW(int x, int y)
        {
            int index = y * 32 + x;
            return m_FOW[index];
        }

        internal int GetBorder(int x, int y)
        {
            int index = y * 32 + x;
            return m_Borders[index];
        }

        internal void SetBorder(int x, int y, byte value)
        {
            int index = y * 32 + x;
            m_Borders[index] = value;
        }

        internal void UpdateFOW(BitArray recalcBorder)
        {
            int index = 0;

            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    int oi = m_OwnerIndex[index];
                    // Unowned cells are checked with id -1.
                    bool newFOW = m_Map.CheckFOW(m_X + x, m_Y + y, oi >= 0 ? m_Owner[oi].Id : -1);

                    // Only cells whose fog state flips mark their neighbourhood for border
                    // recalculation.
                    if (newFOW != m_FOW[index])
                    {
                        m_FOW[index] = newFOW;
                        MarkBorderRecalc(index, recalcBorder);
                    }

                    index++;
                }
            }
        }

        internal void DecodeFullBlock(Magma.Math.Base.BitReader reader, BitArray recalcBorder)
        {
            // A full block can change any cell, so the whole border grid is marked.
            recalcBorder.SetAll(true);

            int i;

            for (i = 0; i < m_Changes.Length; i++)
            {
                m_Changes[i] = reader.ReadBit();
            }

            // Ten bits plus one give between 1 and 1024 owners, which is enough for one owner per
            // cell.
            int ownerCount = reader.ReadLSB(10) + 1;
            m_Owner.Clear();

            for (int owner = 0; owner < ownerCount; owner++)
            {
                long id = GetOwnerId(reader);
                OwnerData elem = new OwnerData(id);
                m_Owner.Add(elem);
            }

            // With a single owner, no per-cell indices are read: all 1024 cells point at entry 0
            // and its count is set to 1024.
            if (m_Owner.Count == 1)
            {
                // Special case for the easy common case
                for (i = 0; i < m_OwnerIndex.Length; i++)
                {
                    m_OwnerIndex[i] = 0;
                }

                // OwnerData is a struct, so the list element is copied, changed and written back;
                // changing only the copy would leave the list as it was.
                OwnerData tmpData = m_Owner[0];
                tmpData.Count = (short)m_OwnerIndex.Length;
                m_Owner[0] = tmpData;
            }
            else
            {
                // Each cell's table index is read with GetBitCount(ownerCount) bits. Counts start
                // at zero from the constructor and are tallied as the cells are read.
                int bitCount = OwnerMap.GetBitCount(m_Owner.Count);

                for (int j = 0; j < m_OwnerIndex.Length; j++)
                {
                    int index = reader.ReadLSB(bitCount);
                    m_OwnerIndex[j] = (short)index;
                    OwnerData tmpData = m_Owner[index];
                    tmpData.Count = (short)(tmpData.Count + 1);
                    m_Owner[index] = tmpData;
                }
            }

            if (m_Map.IsFOWActive)
            {
                int fowIndex = 0;
                for (int y = 0; y < 32; y++)
                {
                    for (int x = 0; x < 32; x++)
                    {
                        int owner = m_OwnerIndex[fowIndex];
                        m_FOW[fowIndex++] = m_Map.CheckFOW(m_X + x, m_Y + y, owner >= 0 ? m_Owner[owner].Id : -1);
                    }
                }
            }
            else
            {
                // Without fog of war, every cell is visible.
                m_FOW.SetAll(false);
            }
        }

        internal void DecodeDeltaBlock(Magma.Math.Base.BitReader reader, BitArray recalcBorder)
        {
            // Reads 2-bit opcodes until opcode 0 ends the block; each edit names its cell by a
            // 10-bit index from 0 to 1023.
            for (; ; )
            {
                switch (reader.ReadLSB(2))
                {
                    case 0:
                        // End of block
                        return;

                    case 1:
                        // Change known index
                        {
                            int index = reader.ReadLSB(10);
                            m_Changes[index] = true;
                            // The cell's old owner loses a reference before the new owner is set,
                            // which can shrink the table.
                            RemoveFromIndex(index);
                            MarkBorderRecalc(index, recalcBorder);

                            int bitCount = OwnerMap.GetBitCount(m_Owner.Count);
                            // The new owner is an existing table entry, read with the bit width
                            // for the table's current size.
                            int newIndex = reader.ReadLSB(bitCount);
                            m_OwnerIndex[index] = (short)newIndex;
                            OwnerData tmpData = m_Owner[newIndex];
                            tmpData.Count = (short)(tmpData.Count + 1);
                            m_Owner[newIndex] = tmpData;
                            m_FOW[index] = m_Map.CheckFOW(m_X + (index & 31), m_Y + (index / 32), tmpData.Id);
                        }
                        break;

                    case 2:
                        // Change unknown index
                        {
                            int index = reader.ReadLSB(10);
                            m_Changes[index] = true;
                            RemoveFromIndex(index);
                            MarkBorderRecalc(index, recalcBorder);

                            long id = GetOwnerId(reader);

                            // An owner that is not yet in the table is appended with a count of 1
                            // for this cell.
                            int newIndex = m_Owner.Count;
                            OwnerData tmpData = new OwnerData(id);
                            tmpData.Count = 1;
                            m_Owner.Add(tmpData);
                            m_OwnerIndex[index] = (short)newIndex;
                            m_FOW[index] = m_Map.CheckFOW(m_X + (index & 31), m_Y + (index / 32), tmpData.Id);
                        }
                        break;

                    case 3:
                        // Revert change
                        {
                            int index = reader.ReadLSB(10);
                            // A revert only clears the changed flag; the cell's owner, fog and
                            // border stay as they are.
                            m_Changes[index] = false;
                        }
                        break;
                }
            }
        }

        private void MarkBorderRecalc(int index, BitArray recalcBorder)
        {
            // For indices 0 to 1023 the masks equal division by 32, so index 33 gives x = 1 and y
            // = 1.
            int x = index & 31;
            int y = (index >> 5) & 31;

            // recalcBorder is addressed with a stride of 34, so the 3 by 3 block starting at (x,
            // y) is centred on (x + 1, y + 1), which covers the cell and its eight neighbours in a
            // grid with a one-cell margin. For index 33 the marked bits are 35–37, 69–71 and
            // 103–105, and cell 1023 reaches bit 1155.
            int i = y * 34 + x;
            recalcBorder[i++] = true;
            recalcBorder[i++] = true;
            recalcBorder[i] = true;

            i += 32;
            recalcBorder[i++] = true;
            recalcBorder[i++] = true;
            recalcBorder[i] = true;

            i += 32;
            recalcBorder[i++] = true;
            recalcBorder[i++] = true;
            recalcBorder[i] = true;
        }

        /// <summary>
        /// Owner type in bits 60 and up of an owner id; the numbers are those of
        /// TerritoryCalculator.EOwnerType (4 = outside the play area for combat, 5 = the newbie
        /// area nomads). Only 0 to 3 fit the 2 wire bits; 4 and 5 come from reserved player ids.
        /// </summary>
        private enum OwnerType
        {
            None,
            Player,
            Alliance,
            NPC,
            Combat,
            NPCNomad
        }

        /// <summary>
        /// Reads a 2-bit owner type and a 16-bit id, then, while the continuation bit is 1, another
        /// 8 bits placed above those read so far; for example, continuation 1, byte 5, continuation
        /// 0 adds 5 &lt;&lt; 16.
        /// </summary>
        private static long GetOwnerId(Magma.Math.Base.BitReader reader)
        {
            int ownerType = reader.ReadLSB(2);
            long id = reader.ReadLSB(16);

            int bits = 16;

            while (reader.ReadBit())
            {
                id |= ((long)reader.ReadLSB(8)) << bits;
                bits += 8;
            }

            // Player ids 1 and 2 are turned into the Combat and NPCNomad types with id 0, while
            // Player id 0 stays as it is.
            if (ownerType == (int)OwnerType.Player)
            {
                switch (id)
                {
                    case 0: // Unknown
                        break;

                    case 1: // Combat
                        ownerType = (int)OwnerType.Combat;
                        id = 0;
                        break;

                    case 2: // NPCNomad
                        ownerType = (int)OwnerType.NPCNomad;
                        id = 0;
                        break;
                }
            }

            // Example: Alliance (2) with id 7 gives (2L << 60) | 7, and Combat (4) with id 0 gives
            // 4L << 60.
            id |= ((long)ownerType) << 60;
            return id;
        }

        /// <summary>
        /// Drops one reference from the cell's current owner and ignores a cell holding -1. The
        /// cell's own index is left for the caller to overwrite.
        /// </summary>
        private void RemoveFromIndex(int index)
        {
            if (m_OwnerIndex[index] == -1)
            {
                return;
            }

            int i = m_OwnerIndex[index];
            OwnerData tmpData = m_Owner[i];
            tmpData.Count = (short)(tmpData.Count - 1);

            if (tmpData.Count <= 0)
            {
                // An entry whose count reaches zero is removed by moving the last entry into its
                // slot and repointing cells, which keeps the indices dense: table [A, B, C] with B
                // emptied becomes [A, C], and cells that held 2 now hold 1.
                if (i < (m_Owner.Count - 1))
                {
                    int j = m_Owner.Count - 1;
                    m_Owner[i] = m_Owner[j];

                    for (int k = 0; k < m_OwnerIndex.Length; k++)
                    {
                        if (m_OwnerIndex[k] == j)
                        {
                            m_OwnerIndex[k] = (short)i;
                        }
                    }
                }

                m_Owner.RemoveAt(m_Owner.Count - 1);
            }
            else
            {
                m_Owner[i] = tmpData;
            }
        }

        /// <summary>
        /// One table entry: the full owner id and how many of the sector's cells point at it.
        /// </summary>
        struct OwnerData
        {
            public long Id;
            public short Count;

            public OwnerData(long id)
            {
                Id = id;
                Count = 0;
            }
        }
    }
}
