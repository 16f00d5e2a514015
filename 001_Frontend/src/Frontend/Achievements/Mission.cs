/*
 * Wraps one player mission and re-raises its OnChange as a Changed event that carries this
 * wrapper, so listeners keep a single subscription while the mission behind it is swapped.
 */
using SyraLin.Network;
using GameState;

namespace Frontend.Achievements
{
    public class Mission
    {
        IPlayerMission	m_Mission;

        public event Changed<Mission> Changed;

        public Mission()
        {
        }

        void OnMissionOnChange(ChangeReason reason)
        {
            if (Changed != null)
            {
                Changed(this);
            }
        }
        
        /// <summary>
        /// Passing the same instance does nothing, so the handler is never added twice; passing
        /// null detaches the old mission and leaves none.
        /// </summary>
        public void SetMission(IPlayerMission _mission)
        {
            if (m_Mission == _mission) return;

            if (m_Mission != null)
            {
                m_Mission.OnChange -= OnMissionOnChange;
            }

            m_Mission = _mission;
            if (m_Mission != null)
            {
                m_Mission.OnChange += OnMissionOnChange;
            }
        }
        
        public IPlayerMission PlayerMission
        {
            get { return m_Mission; }
        }
    }
}
