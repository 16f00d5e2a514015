using GameStaticData;
using SimulationShared.Combat;

namespace SimulationShared
{
    /// <summary>
    /// Packs an upgrade type and an id into one int so the pair can be sent as a single value.
    /// </summary>
    public struct LevelUpgradeId
    {
        /// <summary>
        /// Create from type and mdb id.
        /// </summary>
        public LevelUpgradeId(EUpgradeType _eUpgradeType, int _MDBId)
        {
            m_iRawId = GetIdByMDBIdAndType(_eUpgradeType, _MDBId);
        }

        /// <summary>
        /// Create from raw id.
        /// </summary>
        public LevelUpgradeId(int _iRawId)
        {
            m_iRawId = _iRawId;
        }

        /// <summary>
        /// Get the localized upgrade name.
        /// </summary>
        public string GetDisplayName()
        {
            if (UpgradeType == EUpgradeType.UnitLevel)
            {
                // The id goes through short before the enum cast, so ids above 32767 wrap to
                // negative values.
                var unit = GameStaticData.MDMain.Instance.Units.GetByKey((GameStaticData.EUnitType)(short)MDBId);
                if(unit != null)
                {
                    return unit.Visuals.DisplayName;
                }
            }
            else if (UpgradeType == EUpgradeType.TacticalWeapon)
            {
                var tacticalWeapon = GameStaticData.MDMain.Instance.TacticalWeapons.GetByKey((GameStaticData.ETacticalWeapon)MDBId);
                if(tacticalWeapon != null)
                {
                    // This returns a loca tag while the unit branch returns a display name, so
                    // callers get different kinds of string depending on the type.
                    return tacticalWeapon.Visuals.DisplayNameLocaTag;
                }
            }
            // An unknown type or a missing entry gives an empty string, not null.
            return string.Empty;
        }

        /// <summary>
        /// Get the localized upgrade descripton.
        /// </summary>
        public string GetDescription()
        {
            if (UpgradeType == EUpgradeType.UnitLevel)
            {
                var unit = GameStaticData.MDMain.Instance.Units.GetByKey((GameStaticData.EUnitType)(short)MDBId);
                if(unit != null)
                {
                    return unit.Visuals.Description;
                }
            }
            else if (UpgradeType == EUpgradeType.TacticalWeapon)
            {
                var tacticalWeapon = GameStaticData.MDMain.Instance.TacticalWeapons.GetByKey((GameStaticData.ETacticalWeapon)MDBId);
                if(tacticalWeapon != null)
                {
                    return tacticalWeapon.Visuals.DescriptionLocaTag;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The upgrade type.
        /// </summary>
        public EUpgradeType UpgradeType { get { return (EUpgradeType) (byte) ((m_iRawId >> 16) & 0xff); } }

        /// <summary>
        /// The unit or weapon id.
        /// </summary>
        public int MDBId { get { return m_iRawId & 0xffff; } }

        /// <summary>
        /// The raw id to send over the network.
        /// </summary>
        public int RawId { get { return m_iRawId; } }

        #region Private
        // Format: [8 bits type] [16 bit id]
        private readonly int m_iRawId;

        /// <summary>
        /// Get a raw upgrade id from the type and id.
        /// </summary>
        public static int GetIdByMDBIdAndType(EUpgradeType _eUpgradeType, int _MDBId)
        {
            // The id is not masked, so it must fit in 16 bits. A larger id would spill into the
            // type byte. For example, type 1 with id 5 gives 0x10005.
            return ((byte) _eUpgradeType << 16) | _MDBId;
        }
        #endregion
    }
}
