/*
 * Mirrors a player's achievement held in a shadow object, exposing id, state, visible time,
 * completed time and progress through IPlayerAchievement. State and CompletedTime can also be
 * written from outside, but only within a current Transaction. Such a write registers the object
 * with the transaction and may raise m_SyncCounter. Internal Set methods bypass all of that and
 * return true only on a real change. When ISync.Sync brings the counter to zero, every field is
 * refreshed from the shadow.
 */
namespace GameState
{
    using System;
    using SyraLin.Network;

    public class PlayerAchievement : IPlayerAchievementChangeable, IPlayerAchievement, SyraLin.Network.ISync
    {
        GameState.Shadow.PlayerAchievement m_ShadowObject = null;
        public GameState.Shadow.PlayerAchievement Shadow { get { return m_ShadowObject; } }

        public PlayerAchievement (GameState.Shadow.PlayerAchievement shadow)
        {
            m_ShadowObject = shadow;
        }

        #region IPlayerAchievement implementation

        int m_AchievementId = (int)0;
        int IPlayerAchievement.AchievementId {
            get {
                return m_AchievementId;
            }
        }

        internal bool SetAchievementId (int value)
        {
            if ( m_AchievementId == value )
                return false;
            m_AchievementId = value;
            return true;
        }


        byte m_State = (byte)0;
        /// <summary>
        /// An equal value returns before the transaction check, so no transaction is needed for a
        /// no-op. A missing transaction throws before any state changes. The counter rises only
        /// when AddObject reports true.
        /// </summary>
        public byte State {
            set {
                if ( m_State == value ) return;
                if ( SyraLin.Network.Transaction.Current == null ) throw new Exception( "No Transaction" );
                if ( SyraLin.Network.Transaction.Current.AddObject( this ) ) ++m_SyncCounter;
                m_State = value;
            }
        }

        byte IPlayerAchievement.State {
            get {
                return m_State;
            }
        }

        internal bool SetState (byte value)
        {
            if ( m_State == value )
                return false;
            m_State = value;
            return true;
        }


        /// <summary>
        /// Zero ticks, which is DateTime.MinValue, until a Set call or Sync replaces it.
        /// </summary>
        DateTime m_VisibleTime = new DateTime( 0 );
        DateTime IPlayerAchievement.VisibleTime {
            get {
                return m_VisibleTime;
            }
        }

        internal bool SetVisibleTime (DateTime value)
        {
            if ( m_VisibleTime == value )
                return false;
            m_VisibleTime = value;
            return true;
        }


        DateTime m_CompletedTime = new DateTime( 0 );
        /// <summary>
        /// Same order as State: equality check first, then the transaction check, registration with
        /// the transaction, and finally the assignment.
        /// </summary>
        public DateTime CompletedTime {
            set {
                if ( m_CompletedTime == value ) return;
                if ( SyraLin.Network.Transaction.Current == null ) throw new Exception( "No Transaction" );
                if ( SyraLin.Network.Transaction.Current.AddObject( this ) ) ++m_SyncCounter;
                m_CompletedTime = value;
            }
        }

        DateTime IPlayerAchievement.CompletedTime {
            get {
                return m_CompletedTime;
            }
        }

        internal bool SetCompletedTime (DateTime value)
        {
            if ( m_CompletedTime == value )
                return false;
            m_CompletedTime = value;
            return true;
        }


        long m_Progress = (long)0;
        long IPlayerAchievement.Progress {
            get {
                return m_Progress;
            }
        }

        internal bool SetProgress (long value)
        {
            if ( m_Progress == value )
                return false;
            m_Progress = value;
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
        /// Trace: State is set to 2 and CompletedTime is set within the same transaction. If
        /// AddObject reported true once, the counter is 1, and one Sync drops it to 0. Both fields
        /// are then overwritten with the shadow's values, and the method returns true if either
        /// differed.
        /// </summary>
        bool SyraLin.Network.ISync.Sync()
        {
            --m_SyncCounter;
            if ( m_SyncCounter != 0 ) return false;

            bool ret = false;
            if ( m_AchievementId != ((IPlayerAchievement)m_ShadowObject).AchievementId ) {
                m_AchievementId = ((IPlayerAchievement)m_ShadowObject).AchievementId;
                ret = true;
            }
            if ( m_State != ((IPlayerAchievement)m_ShadowObject).State ) {
                m_State = ((IPlayerAchievement)m_ShadowObject).State;
                ret = true;
            }
            if ( m_VisibleTime != ((IPlayerAchievement)m_ShadowObject).VisibleTime ) {
                m_VisibleTime = ((IPlayerAchievement)m_ShadowObject).VisibleTime;
                ret = true;
            }
            if ( m_CompletedTime != ((IPlayerAchievement)m_ShadowObject).CompletedTime ) {
                m_CompletedTime = ((IPlayerAchievement)m_ShadowObject).CompletedTime;
                ret = true;
            }
            if ( m_Progress != ((IPlayerAchievement)m_ShadowObject).Progress ) {
                m_Progress = ((IPlayerAchievement)m_ShadowObject).Progress;
                ret = true;
            }
            return ret;
        }
        #endregion

        /// <summary>
        /// Returns this same object for writing, and throws when called outside a transaction.
        /// </summary>
        public IPlayerAchievementChangeable Changeable { get { if ( SyraLin.Network.Transaction.Current == null ) throw new Exception( "No Transaction" ); return this; } }

    }
}
