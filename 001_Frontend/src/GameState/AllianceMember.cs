/*
 * Mirrors an alliance member record held in a shadow object, exposing its values read-only through
 * IAllianceMember and letting only Role be written from outside within a transaction. Internal Set
 * methods overwrite a field directly and return true only when the value changed. The public Role
 * setter and the Changeable property both require a current Transaction. A Role write registers
 * the object with that transaction and may raise m_SyncCounter. When ISync.Sync lowers the counter
 * to zero, every field is recopied from the shadow, and the result reports whether any of them
 * differed.
 */
namespace GameState
{
    using System;
    using SyraLin.Network;

    public class AllianceMember : IAllianceMemberChangeable, IAllianceMember, SyraLin.Network.ISync
    {
        /// <summary>
        /// Source of the values Sync copies back. The field is not null-checked here, so a null
        /// shadow fails only when Sync reaches zero and reads from it.
        /// </summary>
        GameState.Shadow.AllianceMember m_ShadowObject = null;
        public GameState.Shadow.AllianceMember Shadow { get { return m_ShadowObject; } }

        public AllianceMember (GameState.Shadow.AllianceMember shadow)
        {
            m_ShadowObject = shadow;
        }

        #region IAllianceMember implementation

        long m_PlayerId = (long)0;
        long IAllianceMember.PlayerId {
            get {
                return m_PlayerId;
            }
        }

        /// <summary>
        /// Writes straight to the field without touching the transaction or the counter. Returns
        /// false for an equal value and true otherwise; the other Set methods below follow the same
        /// pattern.
        /// </summary>
        internal bool SetPlayerId (long value)
        {
            if ( m_PlayerId == value )
                return false;
            m_PlayerId = value;
            return true;
        }


        short m_PlayerLevel = (short)0;
        short IAllianceMember.PlayerLevel {
            get {
                return m_PlayerLevel;
            }
        }

        internal bool SetPlayerLevel (short value)
        {
            if ( m_PlayerLevel == value )
                return false;
            m_PlayerLevel = value;
            return true;
        }


        byte m_Role = (byte)0x00;
        /// <summary>
        /// Order matters. An equal value returns before the transaction check, so a no-op write
        /// also works outside a transaction. Otherwise a missing transaction throws before anything
        /// changes. The object is added to the transaction before the field is written, and the
        /// counter rises only when AddObject reports true.
        /// </summary>
        public byte Role {
            set {
                if ( m_Role == value ) return;
                if ( SyraLin.Network.Transaction.Current == null ) throw new Exception( "No Transaction" );
                if ( SyraLin.Network.Transaction.Current.AddObject( this ) ) ++m_SyncCounter;
                m_Role = value;
            }
        }

        byte IAllianceMember.Role {
            get {
                return m_Role;
            }
        }

        internal bool SetRole (byte value)
        {
            if ( m_Role == value )
                return false;
            m_Role = value;
            return true;
        }


        int m_Rank = 0;
        int IAllianceMember.Rank {
            get {
                return m_Rank;
            }
        }

        internal bool SetRank (int value)
        {
            if ( m_Rank == value )
                return false;
            m_Rank = value;
            return true;
        }


        long m_JoinStep = (long)0;
        long IAllianceMember.JoinStep {
            get {
                return m_JoinStep;
            }
        }

        internal bool SetJoinStep (long value)
        {
            if ( m_JoinStep == value )
                return false;
            m_JoinStep = value;
            return true;
        }


        bool m_Online = (bool)false;
        bool IAllianceMember.Online {
            get {
                return m_Online;
            }
        }

        internal bool SetOnline (bool value)
        {
            if ( m_Online == value )
                return false;
            m_Online = value;
            return true;
        }


        /// <summary>
        /// Zero ticks, which is DateTime.MinValue, until a Set call or Sync replaces it.
        /// </summary>
        DateTime m_LastSeen = new DateTime( 0 );
        DateTime IAllianceMember.LastSeen {
            get {
                return m_LastSeen;
            }
        }

        internal bool SetLastSeen (DateTime value)
        {
            if ( m_LastSeen == value )
                return false;
            m_LastSeen = value;
            return true;
        }


        int m_SupportScore = 0;
        int IAllianceMember.SupportScore {
            get {
                return m_SupportScore;
            }
        }

        internal bool SetSupportScore (int value)
        {
            if ( m_SupportScore == value )
                return false;
            m_SupportScore = value;
            return true;
        }


        int m_SupportStatisticsPeriod = 0;
        int IAllianceMember.SupportStatisticsPeriod {
            get {
                return m_SupportStatisticsPeriod;
            }
        }

        internal bool SetSupportStatisticsPeriod (int value)
        {
            if ( m_SupportStatisticsPeriod == value )
                return false;
            m_SupportStatisticsPeriod = value;
            return true;
        }


        string m_PlayerName = null;
        string IAllianceMember.PlayerName {
            get {
                return m_PlayerName;
            }
        }

        internal bool SetPlayerName (string value)
        {
            // String == compares contents, so an equal but distinct string instance counts as
            // unchanged; null equals only null.
            if ( m_PlayerName == value )
                return false;
            m_PlayerName = value;
            return true;
        }


        #endregion

        #region ISync implementation

        int m_SyncCounter = 0;
        /// <summary>
        /// True when no transaction-registered write is waiting for a Sync.
        /// </summary>
        internal bool CanSync { get { return m_SyncCounter == 0; } }
        public event SyraLin.Network.Change OnChange;
        /// <summary>
        /// Invokes the handlers with the given reason; when nothing is subscribed the call does
        /// nothing.
        /// </summary>
        internal void FireChange( ChangeReason reason ) {
            if ( OnChange != null ) OnChange( reason );
        }
        void SyraLin.Network.ISync.FireChange(ChangeReason reason)
        {
            FireChange( reason );
        }
        /// <summary>
        /// Trace: Role is set to 3 while the shadow holds 1, and AddObject reports true, so the
        /// counter goes to 1. Sync lowers it to 0, sees 3 != 1, copies 1 back and returns true.
        /// While the counter stays above zero, Sync returns false and leaves the local values as
        /// they are.
        /// </summary>
        bool SyraLin.Network.ISync.Sync()
        {
            --m_SyncCounter;
            if ( m_SyncCounter != 0 ) return false;

            // Becomes true if at least one of the ten fields differed. Shadow values overwrite
            // local ones outright, so a local Role write is replaced here.
            bool ret = false;
            if ( m_PlayerId != ((IAllianceMember)m_ShadowObject).PlayerId ) {
                m_PlayerId = ((IAllianceMember)m_ShadowObject).PlayerId;
                ret = true;
            }
            if ( m_PlayerLevel != ((IAllianceMember)m_ShadowObject).PlayerLevel ) {
                m_PlayerLevel = ((IAllianceMember)m_ShadowObject).PlayerLevel;
                ret = true;
            }
            if ( m_Role != ((IAllianceMember)m_ShadowObject).Role ) {
                m_Role = ((IAllianceMember)m_ShadowObject).Role;
                ret = true;
            }
            if ( m_Rank != ((IAllianceMember)m_ShadowObject).Rank ) {
                m_Rank = ((IAllianceMember)m_ShadowObject).Rank;
                ret = true;
            }
            if ( m_JoinStep != ((IAllianceMember)m_ShadowObject).JoinStep ) {
                m_JoinStep = ((IAllianceMember)m_ShadowObject).JoinStep;
                ret = true;
            }
            if ( m_Online != ((IAllianceMember)m_ShadowObject).Online ) {
                m_Online = ((IAllianceMember)m_ShadowObject).Online;
                ret = true;
            }
            if ( m_LastSeen != ((IAllianceMember)m_ShadowObject).LastSeen ) {
                m_LastSeen = ((IAllianceMember)m_ShadowObject).LastSeen;
                ret = true;
            }
            if ( m_SupportScore != ((IAllianceMember)m_ShadowObject).SupportScore ) {
                m_SupportScore = ((IAllianceMember)m_ShadowObject).SupportScore;
                ret = true;
            }
            if ( m_SupportStatisticsPeriod != ((IAllianceMember)m_ShadowObject).SupportStatisticsPeriod ) {
                m_SupportStatisticsPeriod = ((IAllianceMember)m_ShadowObject).SupportStatisticsPeriod;
                ret = true;
            }
            if ( m_PlayerName != ((IAllianceMember)m_ShadowObject).PlayerName ) {
                m_PlayerName = ((IAllianceMember)m_ShadowObject).PlayerName;
                ret = true;
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Hands back this same object, typed for writing, but only while a transaction is current;
        /// outside one it throws.
        /// </summary>
        public IAllianceMemberChangeable Changeable { get { if ( SyraLin.Network.Transaction.Current == null ) throw new Exception( "No Transaction" ); return this; } }

    }
}
