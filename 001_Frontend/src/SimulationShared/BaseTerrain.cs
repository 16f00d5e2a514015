/*
 * Reads a base layout from a byte array: the second-to-last byte holds the width in its low 7 bits
 * and a no-swap flag in its top bit, and the last byte holds the height. Each cell byte before
 * them packs a terrain type in its low nibble and a zone in its high nibble, row by row from the
 * top left. GetTerrainType and GetTerrainZone test a coordinate against the same three rectangles
 * sized from MDMain.Instance.Base, and read a cell only inside the first.
 */
using SyraLin.Math;

namespace SimulationShared
{
    public class BaseTerrain
    {
        public enum ETerrainType : byte
        {
            Flat,
            ResourceProgress,
            OffenseArea,
            Outside
        }

        private byte[] m_TerrainData; // [size x, size y] byte - right, bottom, begins top left
        private int m_iWidth;
        private int m_iHeight;
        private bool m_bSupportNoSwap;

        public BaseTerrain(byte[] _rawData)
        {
            m_TerrainData = _rawData;
            // Example: trailer bytes 0x8A, 0x0C give width 10, IsSupportNoSwap true and height 12,
            // so width is at most 127 and height at most 255.
            m_iWidth = m_TerrainData[m_TerrainData.Length - 2] & 127;
            m_iHeight = m_TerrainData[m_TerrainData.Length - 1];
            m_bSupportNoSwap = (m_TerrainData[m_TerrainData.Length - 2] & 128) > 0;
        }

        public ETerrainType GetTerrainType(IntVector2 _coord)
        {
            return GetTerrainType(_coord.X, _coord.Y);
        }

        public ETerrainType GetTerrainType(int _iX, int _iY)
        {
            GameStaticData.MDBase mdB = GameStaticData.MDMain.Instance.Base;
            if (_iX >= 0 && _iY >= 0)
            {
                // Rows run past the height by PreBaseSizeY plus ReserveSizeY, so the array must
                // hold width times that many cells ahead of the two size bytes.
                if (_iX < m_iWidth && _iY < (m_iHeight + mdB.PreBaseSizeY + mdB.ReserveSizeY))
                {
                    // With width 10, cell (3, 2) is byte 23, and a value of 0x21 there gives type
                    // 1, ResourceProgress.
                    return (ETerrainType)(byte)(m_TerrainData[_iY * m_iWidth + _iX] & 15);
                }
                else if (_iX < (m_iWidth + mdB.BaseSizeOffenseX) && _iY < m_iHeight)
                {
                    return ETerrainType.OffenseArea;
                }
                else if (_iX < (m_iWidth + mdB.BaseSizeDefenseX) && _iY < (m_iHeight + mdB.BaseSizeDefenseY))
                {
                    return ETerrainType.OffenseArea;
                }
            }
            return ETerrainType.Outside;
        }

        public int GetTerrainZone(IntVector2 _coord)
        {
            GameStaticData.MDBase mdB = GameStaticData.MDMain.Instance.Base;
            if (_coord.X >= 0 && _coord.Y >= 0)
            {
                if (_coord.X < m_iWidth && _coord.Y < (m_iHeight + mdB.PreBaseSizeY + mdB.ReserveSizeY))
                {
                    return (m_TerrainData[_coord.Y * m_iWidth + _coord.X] >> 4) & 15;
                }
                else if (_coord.X < (m_iWidth + mdB.BaseSizeOffenseX) && _coord.Y < m_iHeight)
                {
                    return 0;
                }
                else if (_coord.X < (m_iWidth + mdB.BaseSizeDefenseX) && _coord.Y < (m_iHeight + mdB.BaseSizeDefenseY))
                {
                    return 0;
                }
            }
            // -1 pairs with Outside in GetTerrainType, while 0 above marks the extra areas that
            // have no stored zone.
            return -1;
        }

        public int Width {get {return m_iWidth;}}
        public int Height {get {return m_iHeight;}}
        public bool IsSupportNoSwap {get {return m_bSupportNoSwap;}}
    }
}
