/*
 * Wraps one player achievement from the game state and re-raises its change notifications as its
 * own Changed event, with this wrapper as the sender.
 */
using Frontend.Achievements;

using SyraLin.Network;

namespace Frontend.Achievements
{
    public class Achievement
    {
        private GameState.IPlayerAchievement m_Achievement;

        public Achievement()
        {
        }

        private void OnAchievementOnChange(SyraLin.Network.ChangeReason reason)
        {
            if (Changed != null) Changed(this);
        }

        /// <summary>
        /// Moves the OnChange subscription from the old achievement to the new one, so only one is
        /// listened to at a time. Passing the same instance does nothing, which avoids subscribing
        /// twice, and null just detaches.
        /// </summary>
        public void SetAchievement(GameState.IPlayerAchievement _avm)
        {
            if (m_Achievement == _avm)
                return;

            if (m_Achievement != null)
            {
                m_Achievement.OnChange -= OnAchievementOnChange;
            }

            m_Achievement = _avm;

            if (m_Achievement != null)
            {
                m_Achievement.OnChange += OnAchievementOnChange;
            }
        }

        public GameState.IPlayerAchievement PlayerAchievement
        {
            get { return m_Achievement; }
        }

        public event Changed<Achievement> Changed;
    }
}
