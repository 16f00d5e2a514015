/*
 * Mirrors a support unit held in a shadow object, exposing MDUnitId, upgrade level, slot and last
 * merge result through ISupportUnit. Internal Set methods overwrite a field directly and return
 * true only on a real change. ISync.Sync lowers m_SyncCounter and, once it reaches zero, replaces
 * all four fields with the shadow's values. FireChange relays a change reason to OnChange
 * handlers.
 */
namespace GameState
{
    using SyraLin.Network;

    public class SupportUnit : ISupportUnitChangeable, ISupportUnit, SyraLin.Network.ISync
    {
        GameState.Shadow.SupportUnit m_ShadowObject = null;
        public GameState.Shadow.SupportUnit Shadow { get { return m_ShadowObject; } }

        public SupportUnit (GameState.Shadow.SupportUnit shadow)
        {
            m_ShadowObject = shadow;
        }

        #region ISupportUnit implementation

        int m_MDUnitId = (int)0;
        int ISupportUnit.MDUnitId {
            get {
                return m_MDUnitId;
            }
        }

        /// <summary>
        /// Plain overwrite that returns false for an equal value. It needs no transaction and does
        /// not touch the counter.
        /// </summary>
        internal bool SetMDUnitId (int value)
        {
            if ( m_MDUnitId == value )
                return false;
            m_MDUnitId = value;
            return true;
        }


        short m_UpgradeLevel = (short)0;
        short ISupportUnit.UpgradeLevel {
            get {
                return m_UpgradeLevel;
            }
        }

        internal bool SetUpgradeLevel (short value)
        {
            if ( m_UpgradeLevel == value )
                return false;
            m_UpgradeLevel = value;
            return true;
        }


        byte m_Slot = (byte)0;
        byte ISupportUnit.Slot {
            get {
                return m_Slot;
            }
        }

        internal bool SetSlot (byte value)
        {
            if ( m_Slot == value )
                return false;
            m_Slot = value;
            return true;
        }


        byte m_LastMergeResult = (byte)0;
        byte ISupportUnit.LastMergeResult {
            get {
                return m_LastMergeResult;
            }
        }

        internal bool SetLastMergeResult (byte value)
        {
            if ( m_LastMergeResult == value )
                return false;
            m_LastMergeResult = value;
            return true;
        }


        #endregion

        #region ISync implementation

        int m_SyncCounter = 0;
        /// <summary>
        /// True while no write is pending a Sync.
        /// </summary>
        internal bool CanSync { get { return m_SyncCounter == 0; } }
        public event SyraLin.Network.Change OnChange;
        internal void FireChange( ChangeReason reason ) {
            if ( OnChange != null ) OnChange( reason );
        }
        void SyraLin.Network.ISync.FireChange(ChangeReason reason)
        {
            FireChange( reason );
        }
        /// <summary>
        /// Copies nothing unless the decremented counter is exactly zero. For example, with the
        /// local Slot 0 and the shadow's Slot 2, the method sets Slot to 2 and returns true; if all
        /// four fields match, it returns false.
        /// </summary>
        bool SyraLin.Network.ISync.Sync()
        {
            --m_SyncCounter;
            if ( m_SyncCounter != 0 ) return false;

            bool ret = false;
            if ( m_MDUnitId != ((ISupportUnit)m_ShadowObject).MDUnitId ) {
                m_MDUnitId = ((ISupportUnit)m_ShadowObject).MDUnitId;
                ret = true;
            }
            if ( m_UpgradeLevel != ((ISupportUnit)m_ShadowObject).UpgradeLevel ) {
                m_UpgradeLevel = ((ISupportUnit)m_ShadowObject).UpgradeLevel;
                ret = true;
            }
            if ( m_Slot != ((ISupportUnit)m_ShadowObject).Slot ) {
                m_Slot = ((ISupportUnit)m_ShadowObject).Slot;
                ret = true;
            }
            if ( m_LastMergeResult != ((ISupportUnit)m_ShadowObject).LastMergeResult ) {
                m_LastMergeResult = ((ISupportUnit)m_ShadowObject).LastMergeResult;
                ret = true;
            }
            return ret;
        }
        #endregion

    }
}
