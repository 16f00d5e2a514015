/*
 * Mirrors an NPC unit held in a shadow object, exposing id, MDUnitId, position, upgrade level and
 * hitpoint ratio through INPCUnit. Internal Set methods overwrite a field directly and return true
 * only when the value changed. ISync.Sync lowers m_SyncCounter and, once it reaches zero, replaces
 * all five fields with the shadow's values. It returns whether any field differed, and FireChange
 * passes a change reason on to OnChange handlers.
 */
namespace GameState
{
    using SyraLin.Network;

    public class NPCUnit : INPCUnitChangeable, INPCUnit, SyraLin.Network.ISync
    {
        GameState.Shadow.NPCUnit m_ShadowObject = null;
        public GameState.Shadow.NPCUnit Shadow { get { return m_ShadowObject; } }

        public NPCUnit (GameState.Shadow.NPCUnit shadow)
        {
            m_ShadowObject = shadow;
        }

        #region INPCUnit implementation

        long m_Id = (long)0;
        long INPCUnit.Id {
            get {
                return m_Id;
            }
        }

        /// <summary>
        /// Plain overwrite with change detection. It returns false for an equal value and involves
        /// no transaction or counter.
        /// </summary>
        internal bool SetId (long value)
        {
            if ( m_Id == value )
                return false;
            m_Id = value;
            return true;
        }


        int m_MDUnitId = (int)0;
        int INPCUnit.MDUnitId {
            get {
                return m_MDUnitId;
            }
        }

        internal bool SetMDUnitId (int value)
        {
            if ( m_MDUnitId == value )
                return false;
            m_MDUnitId = value;
            return true;
        }


        int m_Position = (int)0;
        int INPCUnit.Position {
            get {
                return m_Position;
            }
        }

        internal bool SetPosition (int value)
        {
            if ( m_Position == value )
                return false;
            m_Position = value;
            return true;
        }


        short m_UpgradeLevel = (short)0;
        short INPCUnit.UpgradeLevel {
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


        double m_HitpointRatio = (double)0;
        double INPCUnit.HitpointRatio {
            get {
                return m_HitpointRatio;
            }
        }

        /// <summary>
        /// Exact double comparison: a value that differs only in the last bit counts as a change.
        /// NaN never equals itself, so passing NaN always returns true.
        /// </summary>
        internal bool SetHitpointRatio (double value)
        {
            if ( m_HitpointRatio == value )
                return false;
            m_HitpointRatio = value;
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
        /// Returns false while the decremented counter is nonzero. At zero, each field is compared
        /// with the shadow's value and copied if different. A NaN hitpoint ratio on either side
        /// always compares unequal and so makes this return true.
        /// </summary>
        bool SyraLin.Network.ISync.Sync()
        {
            --m_SyncCounter;
            if ( m_SyncCounter != 0 ) return false;

            bool ret = false;
            if ( m_Id != ((INPCUnit)m_ShadowObject).Id ) {
                m_Id = ((INPCUnit)m_ShadowObject).Id;
                ret = true;
            }
            if ( m_MDUnitId != ((INPCUnit)m_ShadowObject).MDUnitId ) {
                m_MDUnitId = ((INPCUnit)m_ShadowObject).MDUnitId;
                ret = true;
            }
            if ( m_Position != ((INPCUnit)m_ShadowObject).Position ) {
                m_Position = ((INPCUnit)m_ShadowObject).Position;
                ret = true;
            }
            if ( m_UpgradeLevel != ((INPCUnit)m_ShadowObject).UpgradeLevel ) {
                m_UpgradeLevel = ((INPCUnit)m_ShadowObject).UpgradeLevel;
                ret = true;
            }
            if ( m_HitpointRatio != ((INPCUnit)m_ShadowObject).HitpointRatio ) {
                m_HitpointRatio = ((INPCUnit)m_ShadowObject).HitpointRatio;
                ret = true;
            }
            return ret;
        }
        #endregion

    }
}
