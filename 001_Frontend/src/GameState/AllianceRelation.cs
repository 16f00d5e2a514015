/*
 * Mirrors a relation to another alliance, held in a shadow object, as two read-only values: the
 * other alliance's id and a relation byte. Internal Set methods write a field directly and return
 * true only on a real change. ISync.Sync lowers m_SyncCounter and, once it reaches zero, recopies
 * both fields from the shadow. FireChange forwards a reason to OnChange subscribers.
 */
namespace GameState
{
    using SyraLin.Network;

    public class AllianceRelation : IAllianceRelationChangeable, IAllianceRelation, SyraLin.Network.ISync
    {
        GameState.Shadow.AllianceRelation m_ShadowObject = null;
        public GameState.Shadow.AllianceRelation Shadow { get { return m_ShadowObject; } }

        public AllianceRelation (GameState.Shadow.AllianceRelation shadow)
        {
            m_ShadowObject = shadow;
        }

        #region IAllianceRelation implementation

        long m_OtherAllianceId = (long)0;
        long IAllianceRelation.OtherAllianceId {
            get {
                return m_OtherAllianceId;
            }
        }

        internal bool SetOtherAllianceId (long value)
        {
            if ( m_OtherAllianceId == value )
                return false;
            m_OtherAllianceId = value;
            return true;
        }


        byte m_Relation = (byte)0x00;
        byte IAllianceRelation.Relation {
            get {
                return m_Relation;
            }
        }

        /// <summary>
        /// Returns false when the byte is already equal, true after overwriting it; no transaction
        /// is needed.
        /// </summary>
        internal bool SetRelation (byte value)
        {
            if ( m_Relation == value )
                return false;
            m_Relation = value;
            return true;
        }


        #endregion

        #region ISync implementation

        int m_SyncCounter = 0;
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
        /// Copies only when the decrement lands exactly on zero. The result is true if either field
        /// differed from the shadow, for example OtherAllianceId 5 against a shadow value of 7.
        /// </summary>
        bool SyraLin.Network.ISync.Sync()
        {
            --m_SyncCounter;
            if ( m_SyncCounter != 0 ) return false;

            bool ret = false;
            if ( m_OtherAllianceId != ((IAllianceRelation)m_ShadowObject).OtherAllianceId ) {
                m_OtherAllianceId = ((IAllianceRelation)m_ShadowObject).OtherAllianceId;
                ret = true;
            }
            if ( m_Relation != ((IAllianceRelation)m_ShadowObject).Relation ) {
                m_Relation = ((IAllianceRelation)m_ShadowObject).Relation;
                ret = true;
            }
            return ret;
        }
        #endregion

    }
}
