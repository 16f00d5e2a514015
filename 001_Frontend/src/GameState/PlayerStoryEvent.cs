/*
 * Mirrors a player's story event held in a shadow object, exposing the event id, start step, a
 * name string and a POI id through IPlayerStoryEvent. Internal Set methods overwrite a field
 * directly and return true only when the value changed. ISync.Sync lowers m_SyncCounter and, once
 * it reaches zero, recopies all four fields from the shadow, reporting whether any differed.
 * Changes are announced through FireChange.
 */
namespace GameState
{
    using SyraLin.Network;

    public class PlayerStoryEvent : IPlayerStoryEventChangeable, IPlayerStoryEvent, SyraLin.Network.ISync
    {
        GameState.Shadow.PlayerStoryEvent m_ShadowObject = null;
        public GameState.Shadow.PlayerStoryEvent Shadow { get { return m_ShadowObject; } }

        public PlayerStoryEvent (GameState.Shadow.PlayerStoryEvent shadow)
        {
            m_ShadowObject = shadow;
        }

        #region IPlayerStoryEvent implementation

        int m_StoryEventMDId = (int)0;
        int IPlayerStoryEvent.StoryEventMDId {
            get {
                return m_StoryEventMDId;
            }
        }

        internal bool SetStoryEventMDId (int value)
        {
            if ( m_StoryEventMDId == value )
                return false;
            m_StoryEventMDId = value;
            return true;
        }


        long m_StartStep = (long)0;
        long IPlayerStoryEvent.StartStep {
            get {
                return m_StartStep;
            }
        }

        internal bool SetStartStep (long value)
        {
            if ( m_StartStep == value )
                return false;
            m_StartStep = value;
            return true;
        }


        string m_AllianceNamePlayer = null;
        string IPlayerStoryEvent.AllianceNamePlayer {
            get {
                return m_AllianceNamePlayer;
            }
        }

        internal bool SetAllianceNamePlayer (string value)
        {
            // String == compares contents, so an equal but distinct instance returns false. Null
            // to null also returns false, while null to any string returns true.
            if ( m_AllianceNamePlayer == value )
                return false;
            m_AllianceNamePlayer = value;
            return true;
        }


        int m_POIMDId = (int)0;
        int IPlayerStoryEvent.POIMDId {
            get {
                return m_POIMDId;
            }
        }

        internal bool SetPOIMDId (int value)
        {
            if ( m_POIMDId == value )
                return false;
            m_POIMDId = value;
            return true;
        }


        #endregion

        #region ISync implementation

        int m_SyncCounter = 0;
        internal bool CanSync { get { return m_SyncCounter == 0; } }
        /// <summary>
        /// This is a private delegate field rather than a public event, so only code inside this
        /// class can assign it. FireChange does nothing while it is null.
        /// </summary>
        SyraLin.Network.Change OnChange;
        internal void FireChange( ChangeReason reason ) {
            if ( OnChange != null ) OnChange( reason );
        }
        void SyraLin.Network.ISync.FireChange(ChangeReason reason)
        {
            FireChange( reason );
        }
        /// <summary>
        /// Returns false until the decrement reaches zero. At zero, each of the four fields is
        /// compared with the shadow and replaced when different, with the string compared by value.
        /// </summary>
        bool SyraLin.Network.ISync.Sync()
        {
            --m_SyncCounter;
            if ( m_SyncCounter != 0 ) return false;

            bool ret = false;
            if ( m_StoryEventMDId != ((IPlayerStoryEvent)m_ShadowObject).StoryEventMDId ) {
                m_StoryEventMDId = ((IPlayerStoryEvent)m_ShadowObject).StoryEventMDId;
                ret = true;
            }
            if ( m_StartStep != ((IPlayerStoryEvent)m_ShadowObject).StartStep ) {
                m_StartStep = ((IPlayerStoryEvent)m_ShadowObject).StartStep;
                ret = true;
            }
            if ( m_AllianceNamePlayer != ((IPlayerStoryEvent)m_ShadowObject).AllianceNamePlayer ) {
                m_AllianceNamePlayer = ((IPlayerStoryEvent)m_ShadowObject).AllianceNamePlayer;
                ret = true;
            }
            if ( m_POIMDId != ((IPlayerStoryEvent)m_ShadowObject).POIMDId ) {
                m_POIMDId = ((IPlayerStoryEvent)m_ShadowObject).POIMDId;
                ret = true;
            }
            return ret;
        }
        #endregion

    }
}
