using SyraLin.Network;
using System.Collections.Generic;

namespace GameState
{
    /// <summary>
    /// Interface for the list of players AchievementList server entity.
    /// </summary>
    public interface IAchievementsList
    {
        /// <summary>
        /// Returns all IPlayerAchievements.
        /// </summary>
        IEnumerable<IPlayerAchievement> AllAchievements { get; }

        /// <summary>
        /// Called when a relevant change has happened.
        /// </summary>
        event Change OnChange;

    }

    /// <summary>
    /// Client-side view of the IAchievementsList server entity; the client object syncs it from its shadow.
    /// </summary>
    public interface IAchievementsListChangeable : IAchievementsList, SyraLin.Network.ISync
    {
    }
}
